/*
 * Scripted end-to-end checks of the boot sequence, title screen, intro cinematics, loading screen
 * and level transitions, run frame by frame in the SceneRun harness. Each test describes its
 * scenes, prefabs, assets and streaming files as JSON, with key presses fixed at absolute frame
 * numbers, starts one scene and advances counted frames between assertions. Because the presses
 * are tied to frame numbers, the running total of Frames calls decides whether an assertion falls
 * before or after a press. State is read back through SceneRun.Find and Get, the log through
 * SceneRun.Logged and Engine.Log, and live objects through Engine.LiveObjects.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SuperLucky.Tests
{
    /// <summary>
    /// The frame totals noted beside the checks below are cumulative from Start, the number to
    /// compare with each scene's scripted input frames.
    /// </summary>
    public class BootTests
    {
        // The intro's two subtitle lines, in English.
        private const string IntroSubtitles = @"{ 'mLanguages': [ { 'Name': 'English', 'Code': 'en-US' } ],
              'mTerms': [ { 'Term': 'intro_1', 'Languages': [ 'Long ago...' ] }, { 'Term': 'intro_2', 'Languages': [ 'a clover fell.' ] } ] }";

        // J2/J3: UIBootScene shows its items in turn, the progress key skips the last, then the next scene in build
        // order loads; Game.EnsureSetup (called by the camera and by LevelSettings in both scenes) makes Setup once.
        [Fact]
        public void BootShowsItemsThenLoadsNextSceneWithOneSetup()
        {
            // The build order lists Boot then Level, so Level is the next scene and its Spinner
            // marks that it has loaded; Setup is the prefab EnsureSetup instantiates, and Space is
            // pressed at frame 150.
            SceneRun run = new SceneRun().Scene("Boot", @"{ 'scenes': ['Boot', 'Level'],
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Main Camera', 'tag': 'MainCamera', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': {
                    '_vrCamera': '@VR', '_flatScreenCamera': '@Flat', '_flatScreenListener': '@Listener',
                    '_flatScreenCameraMotor': '@Flat/Melbetix.SuperLucky.Camera.FramingCamera' } } ],
                  'children': [ { 'name': 'Flat', 'components': [ { 'type': 'UnityEngine.Camera' },
                      { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'enabled': false, 'fields': { 'CameraTransform': '@Flat' } } ] },
                    { 'name': 'VR' }, { 'name': 'Listener' } ] },
                { 'name': 'Boot', 'components': [ { 'type': 'UIBootScene', 'fields': { 'PressA': '@PressA/Melbetix.SuperLucky.Effects.ScaleTo',
                    '_sequenceItems': [ { 'ToEnable': '@Logo', 'SkipDelay': 1.0, 'AutoSkip': true }, { 'ToEnable': '@Title', 'SkipDelay': 0.5 } ] } } ] },
                { 'name': 'Logo' }, { 'name': 'Title' },
                { 'name': 'PressA', 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.ScaleTo' } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } } ],
                'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] } ] } ],
              'input': [ { 'frame': 150, 'key': 'Space' } ] }")
                .Scene("Level", @"{ 'objects': [ { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Spinner', 'components': [ { 'type': 'Melbetix.Unity.Effects.AutoRotate', 'fields': { '_rotationalSpeedDegrees': [0, 90, 0] } } ] } ] }")
                .Start("Boot").Frames(30);

            // Frame 30: the first item, Logo, is showing and the second is not yet enabled.
            Assert.True(SceneRun.Find("Logo").activeSelf);
            Assert.False(SceneRun.Find("Title").activeSelf);
            // Frame 130, still before the Space press: AutoSkip has moved on from Logo, and Title
            // waits as the last item with the PressA prompt active.
            run.Frames(100);
            Assert.False(SceneRun.Find("Logo").activeSelf);
            Assert.True(SceneRun.Find("Title").activeSelf);
            Assert.True(SceneRun.Find("PressA").activeSelf);
            // Level must not load while the last item is still waiting for the key.
            Assert.Null(SceneRun.Find("Spinner"));

            // Frame 430, well after the press at 150: Boot is unloaded and Level is in.
            run.Frames(300);
            Assert.Null(SceneRun.Find("Boot"));
            Assert.NotNull(SceneRun.Find("Spinner"));
            // Setup's instance is named _Setup; a single live copy after both scenes' EnsureSetup
            // calls shows that later calls reuse the first one.
            Assert.Single(Engine.LiveObjects(), go => go.name == "_Setup");
        }

        // J5: the player walks into a hub door portal; its SharedTriggerable sends the screen trigger, the pre-level
        // screen shows the level's localized name from the world map's level meta, and confirming loads that level.
        [Fact]
        public void PreLevelScreenShowsLevelNameAndConfirmLoadsIt()
        {
            // The player starts at z -3, moving along +z with gravity off, toward the portal's
            // trigger, whose 4-unit box spans z -2 to 2, so it walks in after the first few
            // frames. The Forest meta gives 'Forest Falls' as LocalizationKey, the Worlds list
            // names the Hub region under whose path that meta sits, and Space at frame 150
            // confirms.
            SceneRun run = new SceneRun().Scene("Hub", @"{ 'scenes': ['Hub', 'Forest'],
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Fade', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraFadeController' } ] },
                { 'name': 'Records', 'components': [ { 'type': 'Melbetix.SuperLucky.Records.SuperLuckyRecordManager' } ] },
                { 'name': 'PreLevel', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiPreLevelScreen', 'fields': { '_visualRoot': '@PreLevel/Visual',
                    '_fadeController': '@Fade/Melbetix.SuperLucky.Camera.CameraFadeController', '_levelNameText': '@PreLevel/Visual/Name/TMPro.TextMeshPro' } } ],
                  'children': [ { 'name': 'Visual', 'children': [ { 'name': 'Name', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ] } ] },
                { 'name': 'Doors', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.HubDoorsManager' } ] },
                { 'name': 'Portal', 'components': [ { 'type': 'BoxCollider', 'fields': { 'isTrigger': true, 'size': [4, 4, 4] } },
                    { 'type': 'LoadLevelSequence', 'enabled': false, 'fields': { 'TransitionToLevel': 'Forest' } },
                    { 'type': 'Melbetix.SuperLucky.Ui.ShowPreLevelScreen', 'fields': { '_screenTrigger': 'show_pre_level', '_doorPortalLoadLevelSequence': '@Portal/LoadLevelSequence' } },
                    { 'type': 'Melbetix.Unity.Events.SharedTriggerable', 'fields': { '_role': 'Sender', '_stimulus': 'OnPlayerEnterExit', '_sendTrigger': 'show_pre_level' } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0, -3], 'components': [ { 'type': 'CharacterController' },
                    { 'type': 'Rigidbody', 'fields': { 'useGravity': false, 'velocity': [0, 0, 1] } } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [
                    'Melbetix.SuperLucky.WorldMap.WorldMapManager', 'Melbetix.SuperLucky.StatTracking.StatTracker',
                    'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager', 'Melbetix.SuperLucky.Storage.Steam.SteamStorageManager' ] } } ],
                'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                  { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'Melbetix.SuperLucky.WorldMap.RegionList', 'fields': { '_regions': ['Hub'] } },
                { 'name': 'ForestMeta', 'path': 'Prefabs/LevelMeta/Hub/Forest', 'type': 'Melbetix.SuperLucky.WorldMap.LevelMeta',
                  'fields': { 'LevelInfo': { 'Scene': 'Forest', 'LocalizationKey': 'Forest Falls' } } } ],
              'input': [ { 'frame': 150, 'key': 'Space' } ] }")
                .Scene("Forest", @"{ 'objects': [ { 'name': 'ForestGround' } ] }").Start("Hub").Frames(140);

            // Frame 140: the player has crossed into the portal, the trigger has reached the
            // screen, and the screen shows the meta's key text as the level name.
            Assert.True(SceneRun.Find("Visual").activeInHierarchy);
            Assert.Equal("Forest Falls", SceneRun.Get<TMPro.TextMeshPro>("Name").text);
            // The door's own load sequence is still disabled while the screen waits for
            // confirmation.
            Assert.False(SceneRun.Get<LoadLevelSequence>("Portal").enabled);

            // Frame 400, after the confirm at 150: Hub and its portal are gone and Forest's marker
            // object is present.
            run.Frames(260);
            Assert.Null(SceneRun.Find("Portal"));
            Assert.NotNull(SceneRun.Find("ForestGround"));
        }

        // J4: the title screen shows the no-profile menu while no user is signed in; its profile button signs one in,
        // storage and records load, and the new-profile menu replaces it with the user's name shown (no stats manager nor
        // achievement handler is registered: the screen's own null checks skip the stats and region progress).
        [Fact]
        public void TitleScreenWaitsForSignInAndStorageThenShowsNewProfileMenu()
        {
            // _menuLists is ordered NoProfile, NewProfile, ExistingProfile, NeedController; SignIn
            // is the only entry of the NoProfile list, and Space at frame 90 is the press that
            // activates it.
            SceneRun run = new SceneRun().Scene("TitleScreen", @"{
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Records', 'components': [ { 'type': 'Melbetix.SuperLucky.Records.SuperLuckyRecordManager' } ] },
                { 'name': 'Dlc', 'components': [ { 'type': 'Melbetix.SuperLucky.DownloadableContent.DownloadableContentStateManager' } ] },
                { 'name': 'Title', 'components': [ { 'type': 'Melbetix.SuperLucky.UserManagement.TitleScreen', 'fields': {
                    '_menuLists': ['@NoProfile', '@NewProfile', '@ExistingProfile', '@NeedController'], '_userNameText': '@UserName/TMPro.TextMeshProUGUI' } } ] },
                { 'name': 'UserName', 'components': [ { 'type': 'TMPro.TextMeshProUGUI' } ] },
                { 'name': 'NoProfile', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': ['@NoProfile/SignIn'] } } ],
                  'children': [ { 'name': 'SignIn', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiShowProfileSelectorOnClick' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] } ] },
                { 'name': 'NewProfile' }, { 'name': 'ExistingProfile' }, { 'name': 'NeedController' } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [
                    'Melbetix.SuperLucky.UserManagement.Placeholder.PlaceholderUserManager', 'Melbetix.SuperLucky.Storage.Steam.SteamStorageManager',
                    'Melbetix.SuperLucky.DownloadableContent.Steam.SteamDownloadableContentManager' ] } } ],
                'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'input': [ { 'frame': 90, 'key': 'Space' } ] }").Start("TitleScreen").Frames(80);

            // Frame 80, before the press: the no-profile menu is the only one up.
            Assert.True(SceneRun.Find("NoProfile").activeSelf);
            Assert.False(SceneRun.Find("NewProfile").activeSelf);
            // The ?? treats null text as empty, since no user name has been written yet.
            Assert.Equal(string.Empty, SceneRun.Get<TMPro.TextMeshProUGUI>("UserName").text ?? string.Empty);

            // Frame 140, 50 frames after the press: sign-in, storage and records have completed
            // and the menus have switched.
            run.Frames(60);
            Assert.False(SceneRun.Find("NoProfile").activeSelf);
            Assert.True(SceneRun.Find("NewProfile").activeSelf);
            // With nothing stored for the new user, NewProfile is chosen over ExistingProfile.
            Assert.False(SceneRun.Find("ExistingProfile").activeSelf);
            // 'Profile 1' is the name the placeholder user manager gives the user it signs in.
            Assert.Equal("Profile 1", SceneRun.Get<TMPro.TextMeshProUGUI>("UserName").text);
        }

        // J6: the intro plays its clips in turn (a definition without a clip fails to prepare and is passed over) with the
        // long clip's subtitles shown at their frames, then loads the hub; pressing the progress key twice skips to it.
        [Fact]
        public void IntroVideoShowsSubtitlesThenLoadsHubWhenItEndsOrIsSkipped()
        {
            // Builds the same Intro and Hub pair with the given entries spliced into the scene's
            // input array, so one run can play untouched and another can press keys. The middle
            // definition has no VideoToShow and is the one that fails to prepare; Story, 4.0 s
            // long, shows intro_1 over frames 30 to 60 and intro_2 over frames 75 to 100, and
            // those terms resolve through IntroSubtitles.
            Func<string, SceneRun> intro = input => new SceneRun().Scene("Intro", @"{ 'scenes': ['Intro', 'Hub'],
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Video', 'components': [ { 'type': 'UnityEngine.Video.VideoPlayer', 'fields': { 'playOnAwake': false } },
                    { 'type': 'Melbetix.SuperLucky.Ui.UIIntroCinematic', 'fields': { '_subtitleText': '@Subtitle/TMPro.TextMeshPro',
                      '_subtitleLocalizeComponent': '@Subtitle/I2.Loc.Localize', '_doSequenceOnStart': true, '_loadNextLevelAfterSequence': true,
                      '_nextLevelToLoad': 'Hub', '_videosToShowWithSubtitles': [ { 'VideoToShow': '@asset:Logo', 'Subtitles': [] }, { 'Subtitles': [] },
                        { 'VideoToShow': '@asset:Story', 'AudioFileToPlay': 'Intro_Story', 'Subtitles': [ { 'StartFrame': 30, 'EndFrame': 60, 'StringToDisplay': 'intro_1' },
                          { 'StartFrame': 75, 'EndFrame': 100, 'StringToDisplay': 'intro_2' } ] } ] } } ] },
                { 'name': 'Subtitle', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'I2.Loc.Localize' } ] },
                { 'name': 'Skip', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiShowSkipButton', 'fields': { '_buttonPrompt': '@Prompt', '_levelToLoadTo': 'Hub' } } ] },
                { 'name': 'Prompt', 'active': false } ],
              'assets': [ { 'name': 'Logo', 'path': 'Video/Logo', 'type': 'UnityEngine.Video.VideoClip', 'fields': { 'length': 1.0 } },
                { 'name': 'Story', 'path': 'Video/Story', 'type': 'UnityEngine.Video.VideoClip', 'fields': { 'length': 4.0 } } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [
                    'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager' ] } } ],
                'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                  { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                  { 'name': 'Audio', 'components': [ { 'type': 'MelbetixAudioEngineWwise' } ] } ] } ],
              'input': [" + input + "] }").Scene("Hub", "{ 'objects': [ { 'name': 'HubGround' } ] }");
            // An empty string leaves the input array empty, so this run has no key presses.
            SceneRun run = intro("");
            // Registered before Start so the subtitle terms already have English text when the
            // intro begins.
            run.StreamingAsset("I2Languages.json", IntroSubtitles);
            // Frame 150: Logo's 1.0 s clip has played, the clip-less entry has been passed over
            // with a log, and Story runs with its Wwise track posted and its first subtitle
            // showing.
            run.Start("Intro").Frames(150);
            Assert.True(SceneRun.Logged("Failed to prepare video"));
            Assert.True(SceneRun.Logged("PostEvent Intro_Story"));
            Assert.Equal("Long ago...", SceneRun.Get<TMPro.TextMeshPro>("Subtitle").text);
            // Frame 230: the second subtitle has replaced the first, and Story has not ended, so
            // Hub is not loaded yet.
            run.Frames(80);
            Assert.Equal("a clover fell.", SceneRun.Get<TMPro.TextMeshPro>("Subtitle").text);
            Assert.Null(SceneRun.Find("HubGround"));
            // Frame 380: the sequence has finished, Intro is unloaded and Hub is in.
            run.Frames(150);
            Assert.Null(SceneRun.Find("Video"));
            Assert.NotNull(SceneRun.Find("HubGround"));

            // A fresh run with Space pressed at frames 20 and 40; at frame 30 only the first press
            // has happened, and it shows the skip prompt.
            run = intro("{ 'frame': 20, 'key': 'Space' }, { 'frame': 40, 'key': 'Space' }").Start("Intro").Frames(30);
            Assert.True(SceneRun.Find("Prompt").activeSelf);
            // Frame 90: the second press, at 40, has skipped straight to Hub.
            run.Frames(60);
            Assert.NotNull(SceneRun.Find("HubGround"));
        }

        // J6: PlayCinematicVideo (on start) asks CinematicVideo for the intro; no CinematicVideo is there, so the Bink
        // cinematic plays its movies in turn, shows the story's subtitles at their frames, then loads the hub. An in-world
        // BinkTriggerable screen opens its movies on enable (a missing file is logged and passed over) and shows the main one.
        [Fact]
        public void BinkIntroPlaysMoviesWithSubtitlesThenLoadsHubAndScreenSkipsMissingMovie()
        {
            // The scene has no CinematicVideo, so the intro request falls through to
            // BinkUnityCinematic. At Story's 30 fps, subtitle frames 15 to 45 are 0.5 to 1.5 s
            // into it and 60 to 80 are 2.0 to about 2.67 s. The Screen lists Gone.bk2 first, which
            // gets no streaming file, and _mainVideoIndex 1 makes Logo.bk2 the movie it shows.
            SceneRun run = new SceneRun().Scene("Intro", @"{ 'scenes': ['Intro', 'Hub'],
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Cinematic', 'components': [ { 'type': 'Melbetix.Unity.Bink.BinkUnityCinematic', 'fields': { '_videoType': 'Intro',
                    '_subtitleText': '@Subtitle/TMPro.TextMeshPro', '_subtitleTextLoc': '@Subtitle/I2.Loc.Localize', '_loadNextLevelAfterSequence': true,
                    '_nextLevelToLoad': 'Hub', '_videosToShowWithSubtitles': [ { 'VideoToShow4k': 'Logo.bk2', 'Subtitles': [] },
                      { 'VideoToShow4k': 'Story.bk2', 'WiseAudioTrack': 'Intro_Story', 'Subtitles': [ { 'StartFrame': 15, 'EndFrame': 45, 'StringToDisplay': 'intro_1' },
                        { 'StartFrame': 60, 'EndFrame': 80, 'StringToDisplay': 'intro_2' } ] } ] } } ] },
                { 'name': 'Play', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.PlayCinematicVideo', 'fields': { '_videoType': 'Intro', '_mode': 'OnStart' } } ] },
                { 'name': 'Subtitle', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'I2.Loc.Localize' } ] },
                { 'name': 'Screen', 'components': [ { 'type': 'Melbetix.Unity.Bink.BinkTriggerable', 'fields': { '_screenMaterial': '@asset:ScreenMat',
                    '_videos': [ { 'VideoToShow': 'Gone.bk2' }, { 'VideoToShow': 'Logo.bk2' } ], '_mainVideoIndex': 1 } } ] } ],
              'assets': [ { 'name': 'ScreenMat', 'path': 'Materials/Screen', 'type': 'UnityEngine.Material' } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [
                    'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager' ] } } ],
                'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                  { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                  { 'name': 'Audio', 'components': [ { 'type': 'MelbetixAudioEngineWwise' } ] } ] } ] }")
                .Scene("Hub", "{ 'objects': [ { 'name': 'HubGround' } ] }");
            // Logo.bk2 is 30 frames at 30 fps (1 s) and Story.bk2 is 90 frames (3 s).
            run.StreamingAsset("Logo.bk2", "{ 'frames': 30, 'fps': 30 }").StreamingAsset("Story.bk2", "{ 'frames': 90, 'fps': 30 }")
                .StreamingAsset("I2Languages.json", IntroSubtitles);
            run.Start("Intro").Frames(40);
            // Frame 40: the screen has logged the missing file on enable and put a RenderTexture
            // on the shared material as its main texture.
            Assert.True(SceneRun.Logged("Gone.bk2 does not exist"));
            Assert.IsType<RenderTexture>(Resources.Load<Material>("Materials/Screen").mainTexture);
            // Story's track is not posted yet at frame 40, so Logo is still taking its turn first.
            Assert.False(SceneRun.Logged("PostEvent Intro_Story"));
            // Frame 120: Story has started with its Wwise track and shows its first subtitle.
            run.Frames(80);
            Assert.True(SceneRun.Logged("PostEvent Intro_Story"));
            Assert.Equal("Long ago...", SceneRun.Get<TMPro.TextMeshPro>("Subtitle").text);
            // Frame 190: the second subtitle is up, and Hub is still not loaded.
            run.Frames(70);
            Assert.Equal("a clover fell.", SceneRun.Get<TMPro.TextMeshPro>("Subtitle").text);
            Assert.Null(SceneRun.Find("HubGround"));
            // Frame 340: both movies are done and Hub has replaced Intro.
            run.Frames(150);
            Assert.Null(SceneRun.Find("Cinematic"));
            Assert.NotNull(SceneRun.Find("HubGround"));
        }

        // J5/J3: the loading scene's LoadingSceneController loads build index 1; there a GotoGameLevel with no name loads the
        // next scene in build order (GameScenesInterface), the kept UiLoadingScreen shown meanwhile (its lucky picture, at
        // chance 1) and hidden once it is in; a GotoGameLevel naming a scene loads it through GameHook.
        [Fact]
        public void LoadingScreenShowsWhileGotoGameLevelLoadsTheNextScene()
        {
            // Object JSON spliced into Level, Next and Last so each of them has a LevelSettings
            // and a GameHook.
            string setup = @"{ 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] }";
            // The build order is Loading, Level, Next, Last: LoadingSceneController loads index 1
            // (Level), Level's unnamed GotoGameLevel goes on to Next, and Next's names Last. A
            // lucky chance of 1 makes the lucky sprite the pick every time, so the Pic check is
            // deterministic; each fade lasts 0.5 s.
            SceneRun run = new SceneRun().Scene("Loading", @"{ 'scenes': ['Loading', 'Level', 'Next', 'Last'],
              'objects': [ { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Loader', 'components': [ { 'type': 'LoadingSceneController' } ] },
                { 'name': 'LoadScreen', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiLoadingScreen', 'fields': { '_isInstance': true,
                    '_fadeOverlay': '@LoadScreen/Fade/UnityEngine.UI.Image', '_image': '@LoadScreen/Pic/UnityEngine.UI.Image',
                    '_spinningImage': '@LoadScreen/Spin/UnityEngine.UI.Image', '_introFadeDuration': 0.5, '_outroFadeDuration': 0.5,
                    '_spritesPalette': [ '@asset:Plain' ], '_randomlyLuckySprite': '@asset:Lucky', '_randomlyLuckyChance': 1 } } ],
                  'children': [ { 'name': 'Fade', 'components': [ { 'type': 'UnityEngine.UI.Image' } ] },
                    { 'name': 'Pic', 'components': [ { 'type': 'UnityEngine.UI.Image' } ] }, { 'name': 'Spin', 'components': [ { 'type': 'UnityEngine.RectTransform' }, { 'type': 'UnityEngine.UI.Image' } ] } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } } ],
                'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                  { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'assets': [ { 'name': 'Plain', 'type': 'UnityEngine.Sprite' }, { 'name': 'Lucky', 'type': 'UnityEngine.Sprite' } ] }")
                .Scene("Level", "{ 'objects': [ " + setup + @", { 'name': 'LevelGround' },
                { 'name': 'Goto', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.GotoGameLevel' } ] } ] }")
                .Scene("Next", "{ 'objects': [ " + setup + @", { 'name': 'NextGround' },
                { 'name': 'Goto', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.GotoGameLevel', 'fields': { '_nextLevelToLoad': 'Last' } } ] } ] }")
                .Scene("Last", "{ 'objects': [ " + setup + ", { 'name': 'LastGround' } ] }").Start("Loading").Frames(5);

            // Kept so the same object can be compared after two more scene changes.
            GameObject screen = SceneRun.Find("LoadScreen");
            // Frame 5: Level is already in, and its GotoGameLevel has shown the screen.
            Assert.NotNull(SceneRun.Find("LevelGround"));
            Assert.True(screen.activeSelf);
            Image fade = SceneRun.Get<Image>("Fade");
            // Frame 25: the fade overlay is partway through (alpha between 0.1 and 0.5), the
            // spinner has turned, and Next has not loaded.
            run.Frames(20);
            Assert.InRange(fade.color.a, 0.1f, 0.5f);
            Assert.NotEqual(0f, SceneRun.Find("Spin").transform.rotation.eulerAngles.z);
            Assert.Equal("Lucky", SceneRun.Get<Image>("Pic").sprite.name);
            Assert.Null(SceneRun.Find("NextGround"));
            // Frame 75: Next has replaced Level, and the screen hid once loading finished.
            run.Frames(50);
            Assert.NotNull(SceneRun.Find("NextGround"));
            Assert.Null(SceneRun.Find("LevelGround"));
            Assert.False(screen.activeSelf);
            // Frame 225: Next's GotoGameLevel named Last, which loaded through GameHook.
            run.Frames(150);
            Assert.NotNull(SceneRun.Find("LastGround"));
            // The same instance after three loads: the screen kept by _isInstance outlived every
            // scene change and no second copy replaced it.
            Assert.Same(screen, SceneRun.Find("LoadScreen"));
            // No exception was logged across the loads and the screen's shows and hides.
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J5: a designer's pair of fox holes: the player jumps at the entry hole (OnlyTriggersOnJump), is pulled into it, and
        // after the fade comes out of its partner hole; the partner, an exit only hole with no destination, is hidden
        // (logged) until then and closes once the player has left it, and is gone half a second later. UILoadLevelOnButtonPress
        // then loads its level on Action.
        [Fact]
        public void FoxHoleWarpsThePlayerToItsPartnerThenActionButtonLoadsALevel()
        {
            // The player stands at x 1.5 inside HoleA's trigger (4 units wide about the origin, so
            // x -2 to 2), but OnlyTriggersOnJump holds the hole until the Action1 press at frame
            // 10. HoleA targets HoleB at x 10, which has no target itself and so acts only as an
            // exit; LeftShift at frame 160 is the press that loads Cave.
            SceneRun run = new SceneRun().Scene("Meadow", @"{ 'scenes': ['Meadow', 'Cave'], 'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [30, 1, 30] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [1.5, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ],
                  'children': [ { 'name': 'Visual', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController' } ] } ] },
                { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam',
                    '_flatScreenListener': '@Listener', '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera' } },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ] },
                { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },
                { 'name': 'HoleA', 'components': [ { 'type': 'BoxCollider', 'fields': { 'isTrigger': true, 'size': [4, 2, 4] } }, { 'type': 'FoxHole', 'fields': { 'OnlyTriggersOnJump': true, 'TargetTransform': '@HoleB' } } ] },
                { 'name': 'HoleB', 'position': [10, 0, 0], 'components': [ { 'type': 'FoxHole' } ] },
                { 'name': 'Press', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UILoadLevelOnButtonPress', 'fields': { 'LevelToLoad': 'Cave', '_LoadType': 'Start' } } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' } ],
                'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                  { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ],
              'input': [ { 'frame': 10, 'press': 'Action1' }, { 'frame': 160, 'key': 'LeftShift' } ] }")
                .Scene("Cave", @"{ 'objects': [ { 'name': 'CaveGround' } ] }").Start("Meadow").Frames(5);
            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            FoxHole holeA = SceneRun.Get<FoxHole>("HoleA"), holeB = SceneRun.Get<FoxHole>("HoleB");
            // Frame 5: HoleB has logged its missing destination and is hidden until it is used as
            // an exit.
            Assert.True(SceneRun.Logged("Foxhole [HoleB] does not have an destination set"));
            Assert.False(holeB.gameObject.activeSelf);
            // Frame 30: the jump at frame 10 has started entry; control is off, and the player is
            // airborne above y 1 and pulled from 1.5 toward HoleA's centre.
            run.Frames(25);
            Assert.Equal(FoxHole.FoxHoleAction.Enter, holeA.CurrentAction);
            Assert.False(player.MovementEnabled || player.Input.InputEnabled);
            Assert.InRange(player.transform.position.x, 0.01f, 1.45f);
            Assert.True(player.transform.position.y > 1f);
            // Frame 90: after the fade HoleB has been shown and is running its exit, with the
            // player at its x of 10.
            run.Frames(60);
            Assert.True(holeB.gameObject.activeSelf);
            Assert.Equal(FoxHole.FoxHoleAction.Exit, holeB.CurrentAction);
            Assert.Equal(10f, player.transform.position.x, 2);
            // Frame 150: the exit is over, movement and input are back, and HoleB cannot be
            // entered.
            run.Frames(60);
            Assert.NotEqual(FoxHole.FoxHoleAction.Exit, holeB.CurrentAction);
            Assert.True(player.MovementEnabled && player.Input.InputEnabled);
            Assert.False(holeB.CanBeEntered);
            // Cave is not loaded yet, since the LeftShift press comes at frame 160.
            Assert.Null(SceneRun.Find("CaveGround"));
            // Frame 165: HoleB has closed and been destroyed.
            run.Frames(15);
            Assert.Null(SceneRun.Find("HoleB"));
            // Frame 250: the press at 160 has loaded Cave through UILoadLevelOnButtonPress.
            run.Frames(85);
            Assert.NotNull(SceneRun.Find("CaveGround"));
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
