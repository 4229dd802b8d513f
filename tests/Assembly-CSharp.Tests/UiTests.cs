/*
 * Runs each UI behaviour inside a scripted scene run: the JSON describes objects, prefabs, assets
 * and a timed input schedule, Start loads the first scene, and every Frames call advances the same
 * run, so later assertions see earlier state. Several tests rely on a Setup prefab that holds the
 * game configuration and the UI input manager. Some start from a boot or title scene and call
 * storage and record initialization by hand before loading a level. Checks read scene objects
 * through SceneRun.Find and Get, engine-wide state through Engine, and audio or error output
 * through the run's log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class UiTests
    {
        // J43: a UIList moves its selection (and indicator) down on the Down key; Space clicks only the selected UIButton.
        [Fact]
        public void ListNavigatesAndClicksSelectedButton()
        {
            // Menu lists Play, Options and Quit in that order, each button with a LocalEvents
            // beside it; the Setup prefab brings the UI input manager and the audio engine whose
            // log lines the asserts look for.
            SceneRun run = new SceneRun().Scene("Menu", @"{
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Menu', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': ['@Menu/Play', '@Menu/Options', '@Menu/Quit'], 'SelectionIndicator': '@Menu/Indicator' } } ],
                  'children': [
                    { 'name': 'Play', 'position': [0, 1, 0], 'components': [ { 'type': 'UIButton', 'fields': { 'SFXOnClick': 'Menu_Play' } }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'Options', 'components': [ { 'type': 'UIButton', 'fields': { 'SFXOnClick': 'Menu_Options' } }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'Quit', 'position': [0, -1, 0], 'components': [ { 'type': 'UIButton', 'fields': { 'SFXOnClick': 'Menu_Quit' } }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'Indicator' } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration',
                  'fields': { 'Services': ['Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager'] } } ],
                'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                  { 'name': 'Audio', 'components': [ { 'type': 'MelbetixAudioEngineWwise' } ] } ] } ],
              'input': [ { 'frame': 20, 'key': 'DownArrow', 'frames': 2 }, { 'frame': 60, 'key': 'Space' } ] }").Start("Menu").Frames(50);

            // Down is held for two frames, yet the selection moves only one step, from Play at
            // index 0 to Options at index 1.
            Assert.Equal(1, SceneRun.Get<UIList>("Menu").SelectionIndex);
            // Options has no position and sits at the origin; the indicator is expected within 0.1
            // of the point one unit toward negative z from it.
            Assert.True(Vector3.Distance(new Vector3(0, 0, -1), SceneRun.Find("Indicator").transform.position) < 0.1f);
            // This is checked before the Space press at frame 60, so the Options sound must not
            // come from the selection change alone.
            Assert.False(SceneRun.Logged("Menu_Options"));

            run.Frames(20);
            // The click is seen as a log line carrying PostEvent and the button's SFXOnClick name.
            Assert.True(SceneRun.Logged("PostEvent Menu_Options"));
            // Play and Quit stay silent: only the selected button reacts to Space.
            Assert.False(SceneRun.Logged("Menu_Play"));
            Assert.False(SceneRun.Logged("Menu_Quit"));
        }

        // J42: the heart display makes one heart per point of the player's maximum health once the level has run a
        // second (the heart prefab leaves its full/empty pictures unset, which the heart checks for); a spike hit empties
        // the last heart, the life hover shows the lives, and a health pickup fills it again; a toast shows its title and
        // goes after its idle time.
        [Fact]
        public void HeartDisplayFollowsPlayerHealthAndToastShowsThenGoes()
        {
            // Title starts first so the Setup prefab's services and record manager exist, and
            // Level is loaded by hand afterwards. The spike moves toward negative x at 6 units per
            // second from x 12 along a 13 unit line, so it stops at x -1 after crossing the player
            // at x 0. The stick input at frame 180 comes after the 1 + 80 + 80 = 161 frames run
            // before the last call, so it falls inside the final 100 and walks the player into the
            // health pickup at x 3.
            SceneRun run = new SceneRun().Scene("Title", @"{ 'scenes': ['Title', 'Level'], 'objects': [ { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [
                    'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager', 'Melbetix.SuperLucky.Storage.Steam.SteamStorageManager',
                    'Melbetix.SuperLucky.StatTracking.StatTracker', 'Melbetix.SuperLucky.WorldMap.WorldMapManager' ] } } ],
                'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                  { 'name': 'Records', 'components': [ { 'type': 'Melbetix.SuperLucky.Records.SuperLuckyRecordManager' } ] } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }").Scene("Level", @"{
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [60, 1, 60] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': 3, 'MaxHealth': 3, 'InvulnerableTimeAfterDamage': 0.5 } },
                    { 'type': 'Melbetix.SuperLucky.Interactions.CollisionInteractionSource' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Spike', 'position': [12, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.MoveAlongLine', 'fields': { 'Direction': [-1, 0, 0], 'Length': 13, 'Speed': 6, '_pingPong': false } },
                    { 'type': 'Melbetix.SuperLucky.Interactions.DamageInteractionSource' } ] },
                { 'name': 'HealthPickup', 'position': [3, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'WorldPickup', 'fields': { '_pickupEffect': 'AddHealth' } } ] },
                { 'name': 'Hearts', 'components': [ { 'type': 'UIHeartDisplay', 'fields': { '_heartPrefab': '@prefab:Heart', '_rotateFaceCamera': false } } ] },
                { 'name': 'Hover', 'components': [ { 'type': 'UIPlayerHover', 'fields': { 'LifeCountText': '@Lives/TMPro.TextMeshPro' } } ] },
                { 'name': 'Lives', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },
                { 'name': 'Toast', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiToast', 'fields': { '_title': '@Toast/Title/TMPro.TextMeshPro', '_animator': '@Toast/UnityEngine.Animator',
                    '_idleVisibilityTime': 2.0 } }, { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Hidden', 'behaviours': ['Reset'], 'transitions': [ { 'when': 'BeVisible', 'to': 'Showing' } ] },
                      { 'name': 'Showing', 'length': 0.25, 'behaviours': ['Next'], 'transitions': [ { 'to': 'Visible' } ] },
                      { 'name': 'Visible', 'behaviours': ['Next'], 'transitions': [ { 'when': '!BeVisible', 'to': 'Hiding' } ] },
                      { 'name': 'Hiding', 'length': 0.25, 'behaviours': ['Next'], 'transitions': [ { 'to': 'Hidden' } ] } ] } } ],
                  'children': [ { 'name': 'Title', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ] } ],
              'prefabs': [ { 'name': 'Heart', 'children': [ { 'name': 'Shown' } ], 'components': [ { 'type': 'UIHeartContainer', 'fields': { '_toShow': '@Heart/Shown', 'SetVisibleOnStart': true } },
                  { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Full', 'transitions': [ { 'when': 'Lost', 'to': 'Empty' } ] },
                    { 'name': 'Empty', 'transitions': [ { 'when': 'Gained', 'to': 'Full' } ] } ] } } ] } ],
              'assets': [ { 'name': 'Next', 'type': 'Melbetix.SuperLucky.Animators.SetIntegerOnStateEnter', 'fields': { '_property': 'State', '_value': 1, '_addValue': true } },
                { 'name': 'Reset', 'type': 'Melbetix.SuperLucky.Animators.SetIntegerOnStateEnter', 'fields': { '_property': 'State', '_value': 0 } } ],
              'input': [ { 'frame': 180, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 40 } ] }").Start("Title").Frames(1);
            // What the title screen does before any level: storage and then the records load.
            Melbetix.Unity.Config.TypeRegistry.Resolve<Melbetix.SuperLucky.Storage.IStorageManager>().Initialize();
            Melbetix.SuperLucky.Records.SuperLuckyRecordManager.Instance.Initialize();
            // Switches the running scene to Level; the run's next Frames call then drives it.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Level");
            run.Frames(80);
            // The toast is shown once the level has run; the later frame counts are timed against
            // its 0.25 s Showing, 2.0 s idle and 0.25 s Hiding.
            Melbetix.SuperLucky.Ui.UiToast.Show("prologue", Melbetix.SuperLucky.Ui.ToastContent.CreateRaw("Prologue", "Intro watched", (Sprite)null));
            Transform hearts = SceneRun.Find("Hearts").transform;
            // One heart child per point of MaxHealth 3, and LastHealthValue 3 shows the display
            // read the starting health before any damage.
            Assert.Equal(3, hearts.childCount);
            Assert.Equal(3, UIHeartDisplay.Instance.LastHealthValue);

            run.Frames(80);
            // By now the spike has passed through the player's position and cost exactly one
            // point.
            Assert.Equal(2, UIHeartDisplay.Instance.LastHealthValue);
            // Index 2 is the last heart, whose animator took the Lost transition to Empty; index 1
            // stays Full.
            Assert.True(hearts.GetChild(2).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Empty"));
            Assert.True(hearts.GetChild(1).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Full"));
            // The hover writes the lives into the Lives text, which reads 0 in this setup.
            Assert.Equal("0", SceneRun.Get<TMPro.TextMeshPro>("Lives").text);
            Assert.Equal("Prologue", SceneRun.Get<TMPro.TextMeshPro>("Title").text);
            // Eighty frames after Show, the toast has passed Showing and rests in Visible with its
            // title text set.
            Assert.True(SceneRun.Get<Animator>("Toast").GetCurrentAnimatorStateInfo(0).IsName("Visible"));

            run.Frames(100);
            // The pickup object is gone once collected, and the heal brings LastHealthValue back
            // to 3 and turns the last heart back to Full through Gained.
            Assert.Null(SceneRun.Find("HealthPickup"));
            Assert.Equal(3, UIHeartDisplay.Instance.LastHealthValue);
            Assert.True(hearts.GetChild(2).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Full"));
            // At 60 frames a second, the 180 frames since Show are 3 s, longer than the 0.25 + 2.0
            // + 0.25 s cycle, so the toast is back in Hidden.
            Assert.True(SceneRun.Get<Animator>("Toast").GetCurrentAnimatorStateInfo(0).IsName("Hidden"));
        }
        // J43: Escape in a level brings up the pause menu prefab, which holds the game's time (its UIPause has no focus
        // target, which it checks for); Escape again closes it (and does not reopen it) and time runs on.
        [Fact]
        public void PauseMenuPausesAndResumes()
        {
            // Escape is pressed at frames 90 and 150. At 60 frames a second the 60 frames between
            // the presses exceed the close component's MinimumDelay of 0.5 s, so the second press
            // is allowed to close the menu. The menu exists only as a prefab at the path
            // Prefabs/UI/UIPawsMenu, so the first press has to create it.
            SceneRun run = new SceneRun().Scene("Level", @"{
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [20, 1, 20] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager' ] } } ],
                  'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                    { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] },
                { 'name': 'UIPawsMenu', 'path': 'Prefabs/UI/UIPawsMenu', 'components': [ { 'type': 'UIPauseScreen' }, { 'type': 'UIPause', 'fields': { 'PauseWhenPlayerGetsControl': false } },
                    { 'type': 'UICloseOnButtonPress', 'fields': { 'MinimumDelay': 0.5 } } ] } ],
              'input': [ { 'frame': 90, 'key': 'Escape' }, { 'frame': 150, 'key': 'Escape' } ] }").Start("Level").Frames(120);

            // Checked at frame 120, after the first Escape: the screen's static Instance is set
            // and the game counts as paused.
            Assert.NotNull(UIPauseScreen.Instance);
            Assert.True(TimeController.IsGamePaused());
            // Exactly one live object with a UIPause, so the first press created one menu.
            Assert.Single(Engine.LiveObjects(), go => go.GetComponent<UIPause>() != null);

            run.Frames(60);
            // After the second Escape the Instance is cleared and timeScale is back to 1.
            Assert.Null(UIPauseScreen.Instance);
            Assert.Equal(1f, Time.timeScale);
            // No UIPause remains, so the closing press did not also open a fresh menu.
            Assert.DoesNotContain(Engine.LiveObjects(), go => go.GetComponent<UIPause>() != null);
        }
        /// <summary>
        /// Both runs of the options test load this same scene text, so the second run sees
        /// identical objects. Options and Resolutions start inactive, and the test switches them on
        /// at chosen frames. The one input schedule serves both lists in turn: presses up to frame
        /// 100 reach the options list and those from frame 140 on reach the resolution list. The
        /// speed slider starts at 0.5 and moves in Rounding steps of 0.25.
        /// </summary>
        private const string OptionsMenu = @"{
              'objects': [
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Options', 'active': false, 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': ['@Options/Fullscreen', '@Options/Subtitles', '@Options/Speed'] } } ],
                  'children': [
                    { 'name': 'Fullscreen', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' },
                        { 'type': 'Melbetix.SuperLucky.Ui.UIButtonToggleFullscreen', 'fields': { '_label': '@Options/Fullscreen/TMPro.TextMeshPro' } } ] },
                    { 'name': 'Subtitles', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' },
                        { 'type': 'Melbetix.SuperLucky.Ui.UIButtonToggleSubtitles', 'fields': { '_label': '@Options/Subtitles/TMPro.TextMeshPro' } } ] },
                    { 'name': 'Speed', 'components': [ { 'type': 'UISlider', 'fields': { 'Value': 0.5, 'Rounding': 0.25, 'InputCooldown': 0.5, 'MouseClickable': '@Options/Speed/Bar' } },
                        { 'type': 'Melbetix.Unity.Events.LocalEvents' }, { 'type': 'Melbetix.SuperLucky.Ui.UICameraSpeedSlider', 'fields': { 'Slider': '@Options/Speed/UISlider' } } ],
                      'children': [ { 'name': 'Bar', 'components': [ { 'type': 'UnityEngine.MeshFilter', 'fields': { 'sharedMesh': '@asset:Bar' } } ] } ] } ] },
                { 'name': 'Resolutions', 'active': false, 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UIResolutionList', 'fields': { 'ListObjects': ['@Resolutions/Picker'],
                    '_activePickerButton': '@Resolutions/Picker/Melbetix.SuperLucky.Ui.UISetResolutionOnClick', '_upArrow': '@Resolutions/Up/UnityEngine.Animator', '_downArrow': '@Resolutions/Down/UnityEngine.Animator',
                    '_visibleLabels': ['@Resolutions/L0/TMPro.TextMeshPro', '@Resolutions/L1/TMPro.TextMeshPro', '@Resolutions/Picker/TMPro.TextMeshPro', '@Resolutions/L3/TMPro.TextMeshPro', '@Resolutions/L4/TMPro.TextMeshPro'] } } ],
                  'children': [ { 'name': 'Picker', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Ui.UISetResolutionOnClick' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'L0', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] }, { 'name': 'L1', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },
                    { 'name': 'L3', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] }, { 'name': 'L4', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },
                    { 'name': 'Up', 'components': [ { 'type': 'UnityEngine.Animator' } ] }, { 'name': 'Down', 'components': [ { 'type': 'UnityEngine.Animator' } ] } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager' ] } } ],
                  'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'assets': [ { 'name': 'Bar', 'type': 'UnityEngine.Mesh', 'fields': { 'vertices': [ [-2, 0, 0], [2, 0.2, 0] ] } } ],
              'input': [ { 'frame': 20, 'key': 'Space' }, { 'frame': 40, 'key': 'DownArrow', 'frames': 2 }, { 'frame': 60, 'key': 'Space' }, { 'frame': 80, 'key': 'DownArrow', 'frames': 2 },
                { 'frame': 100, 'key': 'RightArrow' }, { 'frame': 140, 'key': 'UpArrow' }, { 'frame': 160, 'key': 'DownArrow' }, { 'frame': 180, 'key': 'Space' } ] }";

        // J43: in the options menu Space turns full screen off, Down and Space turn subtitles off and Right raises the
        // camera speed a step; closing it keeps the settings, and in the resolution list Up at the top does nothing
        // (the list's own bound), Down and Space pick and apply the next resolution. A second start reads them all back, and
        // its options menu opens on the kept camera speed.
        [Fact]
        public void OptionsChangeTheirSettingsAndKeepThem()
        {
            // Five frames let the Setup services start before the options list is switched on; the
            // first scheduled press comes at frame 20.
            SceneRun run = new SceneRun().Scene("Options", OptionsMenu).Start("Options").Frames(5);
            SceneRun.Find("Options").SetActive(true);
            // Runs to frame 120: Space at 20 toggles full screen, Down and Space at 40 and 60
            // toggle subtitles, Down at 80 reaches the slider, and Right at 100 moves it one step,
            // 0.5 + 0.25 = 0.75.
            run.Frames(115);
            var graphics = Melbetix.Unity.Utility.GraphicsSettings.Instance;
            Assert.Equal(Melbetix.Unity.Utility.GraphicsSettings.FullScreen.Off, graphics.FullScreenSetting);
            Assert.False(PersistentSettings.Instance.SubtitlesEnabled);
            Assert.Equal(0.75f, PersistentSettings.Instance.CameraGainProportion);
            // The width is still 1280 because no resolution has been applied yet.
            Assert.Equal(1280, Screen.width);

            // Swapping the lists here sends the remaining presses at 140, 160 and 180 to the
            // resolution list.
            SceneRun.Find("Options").SetActive(false);
            SceneRun.Find("Resolutions").SetActive(true);
            run.Frames(30);
            // By frame 150 the Up at 140 has been handled, and the picker still names the starting
            // 1280 x 720 entry.
            Assert.Equal("1280 x 720", SceneRun.Get<TMPro.TextMeshPro>("Picker").text);
            run.Frames(40);
            // Down at 160 moves to the next resolution and Space at 180 applies it, while full
            // screen stays off from the earlier toggle.
            Assert.Equal(1600, Screen.width);
            Assert.False(Screen.fullScreen);

            // Copying the first run's data folder onto the second run after its constructor makes
            // both runs share the same saved data, and every read-back below depends on that.
            string data = Application.DataFolder;
            SceneRun second = new SceneRun();
            Application.DataFolder = data;
            // Only one frame runs, long before the first scheduled press, so the values checked
            // next come from loading and not from input.
            second.Scene("Options", OptionsMenu).Start("Options").Frames(1);
            Assert.Equal(Melbetix.Unity.Utility.GraphicsSettings.FullScreen.Off, Melbetix.Unity.Utility.GraphicsSettings.Instance.FullScreenSetting);
            Assert.False(Screen.fullScreen);
            // The width of 1600 and windowed mode are applied again on start, not only kept in
            // settings.
            Assert.Equal(1600, Screen.width);
            Assert.False(PersistentSettings.Instance.SubtitlesEnabled);
            Assert.Equal(0.75f, PersistentSettings.Instance.CameraGainProportion);
            // Opening the options again shows the kept camera speed on its slider and leaves it as it was.
            SceneRun.Find("Options").SetActive(true);
            // Six frames in total stay below frame 20, so no scheduled key touches the slider.
            second.Frames(5);
            // The slider was declared with Value 0.5, so 0.75 here shows it took the kept setting.
            Assert.Equal(0.75f, SceneRun.Get<UISlider>("Speed").Value);
            Assert.Equal(0.75f, PersistentSettings.Instance.CameraGainProportion);
        }
        // J42: in level A1 the player runs through two shamrock trinkets and a trinket with no item id (which the
        // remembering code checks for and records nothing); the hub's shamrock display, refreshed as the hub loads,
        // shows the two collected out of the game's three.
        [Fact]
        public void CollectedShamrocksShowInTheHubDisplay()
        {
            // Template for one trinket. Plain Replace calls swap N for the object's number, X for
            // its x position and ID for its item id across the whole string, so the template must
            // not gain any other capital N, capital X or the letters ID.
            const string trinket = @"{ 'name': 'TN', 'position': [X, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.Trinket' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.RememberTrinketCollection', 'fields': { '_itemId': 'ID' } } ] }";
            // The trinkets sit at x 3, 6 and 9 on the player's path, and the second one gets an
            // empty item id. A1's meta lies under chapter_a, the first region in the list, and its
            // NumberOfShamrocksInLevel of 3 is the total the hub is expected to show.
            SceneRun run = new SceneRun().Scene("Boot", @"{ 'objects': [ { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ],
                'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ 'chapter_a', 'chapter_b', 'chapter_c', 'chapter_d', 'chapter_e' ] } },
                { 'name': 'A1', 'path': 'Prefabs/LevelMeta/chapter_a/A1', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'A1', 'IsMain': true, 'NumberOfShamrocksInLevel': 3 } } } ] }")
              .Scene("A1", @"{ 'objects': [ { 'name': 'Checkpoints', 'components': [ { 'type': 'CheckpointManager' } ] },
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }, "
                + trinket.Replace("N", "1").Replace("X", "3").Replace("ID", "shamrock1") + ", " + trinket.Replace("N", "2").Replace("X", "6").Replace("ID", "")
                + ", " + trinket.Replace("N", "3").Replace("X", "9").Replace("ID", "shamrock3") + @" ],
              'input': [ { 'frame': 10, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 100 } ] }")
              .Scene("chapter_a_hub", @"{ 'objects': [ { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Doors', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.HubDoorsManager', 'fields': { '_regionName': 'chapter_a' } } ] },
                { 'name': 'Shamrocks', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiShamrockDisplay', 'fields': { '_inHubDisplay': '@Shamrocks/Hub', '_inLevelDisplay': '@Shamrocks/Level',
                    '_collectedText': '@Shamrocks/Hub/Collected/TMPro.TextMeshPro', '_totalText': '@Shamrocks/Hub/Total/TMPro.TextMeshPro' } } ],
                  'children': [ { 'name': 'Hub', 'children': [ { 'name': 'Collected', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },
                    { 'name': 'Total', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ] }, { 'name': 'Level' } ] } ] }").Start("Boot").Frames(1);
            // Storage first, then records, the same order the title-screen test uses.
            Melbetix.Unity.Config.TypeRegistry.Resolve<Melbetix.SuperLucky.Storage.IStorageManager>().Initialize();
            Melbetix.SuperLucky.Records.SuperLuckyRecordManager.Instance.Initialize();
            // Record loading is polled: each pass advances one frame and sleeps 5 ms so that work
            // not driven by frames gets time too. The 200-pass cap ends the wait even if the state
            // never reaches Initialized.
            for (int i = 0; i < 200 && Melbetix.SuperLucky.Records.SuperLuckyRecordManager.GetState() != Melbetix.SuperLucky.Storage.InitializationState.Initialized; i++)
            {
                run.Frames(1);
                System.Threading.Thread.Sleep(5);
            }
            // A1 is loaded only once records are ready, so its trinket collections can be
            // remembered.
            UnityEngine.SceneManagement.SceneManager.LoadScene("A1");
            run.Frames(150);
            // With the stick held, 150 frames carry the player past x 9, and every trinket,
            // including the one with no id, ends up inactive.
            Assert.All(new[] { "T1", "T2", "T3" }, t => Assert.False(SceneRun.Find(t).activeSelf));

            // Loading the chapter_a hub makes the shamrock display refresh from the records.
            UnityEngine.SceneManagement.SceneManager.LoadScene("chapter_a_hub");
            run.Frames(5);
            // In a hub the hub panel is shown and the in-level panel is hidden.
            Assert.True(SceneRun.Find("Hub").activeSelf);
            Assert.False(SceneRun.Find("Level").activeSelf);
            // The two counted shamrocks are shamrock1 and shamrock3, because the empty id records
            // nothing.
            Assert.Equal("2", SceneRun.Get<TMPro.TextMeshPro>("Collected").text);
            Assert.Equal("3", SceneRun.Get<TMPro.TextMeshPro>("Total").text);
        }

        // J43: the credits count down (held Space speeds them up) and then load the next scene; the credits roll scrolls up until
        // its logo reaches the middle and shows its exit prompt (Space before that loads nothing: the code counts the presses),
        // then Space loads the gallery; the gallery makes a tile per art piece (the locked one shows the lock picture and opens
        // nothing), the first tile selected and submitted shows full screen, cancel goes back to the board and, from the locked
        // tile, again to the hub, whose exit button quits.
        [Fact]
        public void CreditsRollIntoTheGalleryWhichReturnsToTheHubWhoseExitQuits()
        {
            // Input frames count against the run's total frames, whichever scene declares them:
            // the checks after 230 and 240 frames bracket the Action1 at 235, and the Space at
            // 500, declared in Credits, is the one that reaches the hub's exit. Space held over
            // the first 30 frames speeds the two second countdown. The single presses at 100, 200
            // and 500 go to the roll before its prompt, the roll after its prompt, and the hub.
            SceneRun run = new SceneRun().Scene("Credits", @"{ 'scenes': [ 'Credits', 'Roll', 'Gallery', 'HubLuckysHouse' ], 'objects': [ { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Timer', 'components': [ { 'type': 'UICreditsSceneController', 'fields': { 'Duration': 2.0, 'AllowSpeedup': true, 'TimeRemainingText': '@Remaining/TMPro.TextMeshPro' } } ] }, { 'name': 'Remaining', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager' ] } } ],
                  'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'input': [ { 'frame': 1, 'key': 'Space', 'frames': 30 }, { 'frame': 100, 'key': 'Space' }, { 'frame': 200, 'key': 'Space' }, { 'frame': 500, 'key': 'Space' } ] }")
              .Scene("Roll", @"{ 'objects': [ { 'name': 'Roll', 'components': [ { 'type': 'CreditsScroll', 'fields': { '_velocity': 3.0, '_sceneToLoadOnExit': 'Gallery', '_exitScenePrompt': '@Prompt', '_melbetixLogo': '@Logo' } } ] }, { 'name': 'Logo', 'parent': 'Roll', 'position': [0, -3, 0] }, { 'name': 'Prompt' } ] }")
              .Scene("Gallery", @"{ 'objects': [ { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] }, { 'name': 'Checkpoints', 'components': [ { 'type': 'CheckpointManager' } ] },
                { 'name': 'Gallery', 'components': [ { 'type': 'UnityEngine.EventSystems.EventSystem' }, { 'type': 'InControl.InControlInputModule' }, { 'type': 'Melbetix.SuperLucky.Ui.UiArtGallery', 'fields': { '_lockedTexture': '@asset:Lock',
                    '_fullScreenImage': '@Full/UnityEngine.UI.RawImage', '_fullScreenImageContainer': '@Full', '_tileBoardContainer': '@Board', '_tilePrefab': '@prefab:Tile',
                    '_artPieces': [ { 'Texture': '@asset:Sketch' }, { 'Texture': '@asset:Secret', 'Locked': true } ] } } ] },
                { 'name': 'Full', 'active': false, 'components': [ { 'type': 'UnityEngine.UI.RawImage' } ] }, { 'name': 'Board' } ],
              'prefabs': [ { 'name': 'Tile', 'active': false, 'components': [ { 'type': 'UnityEngine.UI.Button', 'fields': { 'targetGraphic': '@Tile/Image/UnityEngine.UI.RawImage',
                    'onClick': { 'persistentCalls': [ { 'target': '@Tile/Melbetix.SuperLucky.Ui.UiImageTile', 'methodName': 'OnClick' } ] } } },
                  { 'type': 'Melbetix.SuperLucky.Ui.UiImageTile', 'fields': { 'ContentImage': '@Tile/Image/UnityEngine.UI.RawImage' } } ], 'children': [ { 'name': 'Image', 'components': [ { 'type': 'UnityEngine.UI.RawImage' } ] } ] },
                { 'name': 'Death', 'path': 'Prefabs/UI/UIDeathScreen', 'components': [ { 'type': 'UIDeathScreen', 'fields': { 'FadeDuration': 0.1 } } ] } ], 'assets': [ { 'name': 'Lock', 'type': 'Texture2D' }, { 'name': 'Sketch', 'type': 'Texture2D' }, { 'name': 'Secret', 'type': 'Texture2D' } ],
              'input': [ { 'frame': 235, 'press': 'Action1' }, { 'frame': 245, 'press': 'Action2' }, { 'frame': 255, 'press': 'Action1' }, { 'frame': 265, 'press': 'Action2' } ] }")
              .Scene("HubLuckysHouse", @"{ 'objects': [ { 'name': 'Menu', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': [ '@Menu/Quit' ] } } ], 'children': [ { 'name': 'Quit', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiExitGameOnClick' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] } ] } ] }").Start("Credits").Frames(40);
            // The text reads 0.3 after 40 frames only because the held Space sped the countdown
            // up; at 60 frames a second an unhurried countdown would still show about 1.3.
            Assert.Equal("0.3", SceneRun.Get<TMPro.TextMeshPro>("Remaining").text);
            run.Frames(40);
            // At frame 80 the roll is scrolling but the logo has not reached the middle, so the
            // prompt is hidden.
            Assert.False(SceneRun.Find("Prompt").activeSelf);
            run.Frames(60);
            // The logo starts at local y -3 and the roll moves at 3 units per second, so it
            // reaches y 0 after one second; by frame 140 it is there and the prompt shows, and the
            // Space at 100 came too early to load anything.
            Assert.Equal(0f, SceneRun.Find("Logo").transform.position.y, 3);
            Assert.True(SceneRun.Find("Prompt").activeSelf);
            run.Frames(90);
            // By frame 230 the Space at 200 has loaded Gallery, which made one tile per art piece
            // in order; the locked piece's tile shows the Lock texture in place of Secret.
            var tiles = SceneRun.Find("Board").GetComponentsInChildren<Melbetix.SuperLucky.Ui.UiImageTile>();
            Assert.Equal(new[] { "Sketch", "Lock" }, tiles.Select(tile => tile.ContentImage.texture.name));
            var events = SceneRun.Get<UnityEngine.EventSystems.EventSystem>("Gallery");
            // The first tile starts selected, so Action1 at 235 submits it.
            Assert.Same(tiles[0].gameObject, events.currentSelectedGameObject);
            run.Frames(10);
            // Submitting shows the sketch full screen and hides the tile board.
            Assert.True(SceneRun.Find("Full").activeSelf);
            Assert.False(SceneRun.Find("Board").activeSelf);
            Assert.Equal("Sketch", SceneRun.Get<UnityEngine.UI.RawImage>("Full").texture.name);
            run.Frames(10);
            // Action2 at 245 cancels back to the board and keeps the first tile selected.
            Assert.True(SceneRun.Find("Board").activeSelf);
            Assert.Same(tiles[0].gameObject, events.currentSelectedGameObject);
            events.SetSelectedGameObject(tiles[1].gameObject); // the tiles overlap (nothing lays them out), so no direction reaches the other
            run.Frames(10);
            // Action1 at 255 on the locked tile leaves the full-screen image hidden.
            Assert.False(SceneRun.Find("Full").activeSelf);
            run.Frames(150);
            // Action2 at 265 from the board goes back to the hub; at frame 410 its Menu exists but
            // the exit has not been pressed yet.
            Assert.NotNull(SceneRun.Find("Menu"));
            Assert.False(Engine.QuitRequested);
            run.Frames(130);
            // The Space at 500 clicks the hub list's only entry, the exit button, which asks the
            // engine to quit.
            Assert.True(Engine.QuitRequested);
            // Comparing all logged lines that contain [Exception] against the empty string makes
            // any such line appear in the failure message.
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // J43: the costume carousel, given the two costumes by the costume screen, fills a cell for each in order (plain before
        // DLC): the plain one shows its price and the locked state (not owned), the DLC one no price and undiscovered (no
        // DLC is owned); moving the selection scrolls to the DLC costume, which becomes the selected one.
        [Fact]
        public void CostumeCarouselShowsEachCostumesStateAndScrollsToTheNext()
        {
            // Only Hat sets a Price (5), while Cape instead requires Dlc1. Both costumes get
            // Resources paths under ScriptableObjectInstances/PlayerCostumes, and the test loads
            // them back from those paths to compare by reference. cellBase points at the Cell
            // child, whose state animator starts in Blank and leaves it on one of three triggers.
            SceneRun run = new SceneRun().Scene("Costumes", @"{ 'objects': [ { 'name': 'Menu', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UIScreenCostume', 'fields': { '_costumeScrollView': '@View/Melbetix.SuperLucky.Ui.Costume.CostumeScrollView' } } ] },
                { 'name': 'View', 'components': [ { 'type': 'UnityEngine.UI.Extensions.ScrollPositionController' },
                { 'type': 'Melbetix.SuperLucky.Ui.Costume.CostumeScrollView', 'fields': { 'cellBase': '@View/Cell', '_scrollPositionController': '@View/UnityEngine.UI.Extensions.ScrollPositionController' } } ],
                'children': [ { 'name': 'Cell', 'components': [ { 'type': 'UnityEngine.RectTransform' }, { 'type': 'UnityEngine.Animator' }, { 'type': 'Melbetix.SuperLucky.Ui.Costume.CostumeScrollViewCell', 'fields': {
                    '_scrollAnimator': '@View/Cell/UnityEngine.Animator', '_price': '@View/Cell/Price/TMPro.TextMeshProUGUI', '_previewImage': '@View/Cell/Image/UnityEngine.UI.RawImage',
                    '_previewImageBg': '@View/Cell/Bg/UnityEngine.UI.RawImage', '_previewImageLocked': '@View/Cell/Locked/UnityEngine.UI.RawImage', '_previewImageLockedBg': '@View/Cell/LockedBg/UnityEngine.UI.RawImage',
                    '_stateAnimator': '@View/Cell/State/UnityEngine.Animator' } } ],
                  'children': [ { 'name': 'Price', 'components': [ { 'type': 'TMPro.TextMeshProUGUI' } ] }, { 'name': 'Image', 'components': [ { 'type': 'UnityEngine.UI.RawImage' } ] },
                    { 'name': 'Bg', 'components': [ { 'type': 'UnityEngine.UI.RawImage' } ] }, { 'name': 'Locked', 'components': [ { 'type': 'UnityEngine.UI.RawImage' } ] },
                    { 'name': 'LockedBg', 'components': [ { 'type': 'UnityEngine.UI.RawImage' } ] },
                    { 'name': 'State', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Blank', 'transitions': [ { 'when': 'TriggerUndiscovered', 'to': 'Undiscovered' },
                      { 'when': 'TriggerLocked', 'to': 'Locked' }, { 'when': 'TriggerOwned', 'to': 'Owned' } ] }, { 'name': 'Undiscovered' }, { 'name': 'Locked' }, { 'name': 'Owned' } ] } } ] } ] } ] } ],
              'assets': [ { 'name': 'HatPicture', 'type': 'Texture2D' }, { 'name': 'CapePicture', 'type': 'Texture2D' },
                { 'name': 'Cape', 'path': 'ScriptableObjectInstances/PlayerCostumes/Cape', 'type': 'Melbetix.SuperLucky.Player.PlayerCostumeBody', 'fields': { 'PreviewImage': '@asset:CapePicture', 'DlcUnlockedRequirement': 'Dlc1' } },
                { 'name': 'Hat', 'path': 'ScriptableObjectInstances/PlayerCostumes/Hat', 'type': 'Melbetix.SuperLucky.Player.PlayerCostumeHead', 'fields': { 'Price': 5, 'PreviewImage': '@asset:HatPicture' } } ] }").Start("Costumes").Frames(2);
            var view = SceneRun.Get<Melbetix.SuperLucky.Ui.Costume.CostumeScrollView>("View");
            var hat = Resources.Load<Melbetix.SuperLucky.Player.PlayerCostume>("ScriptableObjectInstances/PlayerCostumes/Hat");
            var cape = Resources.Load<Melbetix.SuperLucky.Player.PlayerCostume>("ScriptableObjectInstances/PlayerCostumes/Cape");
            // Cells are gathered from every live object, kept only when DataIndex is not negative,
            // and ordered by it, so index 0 is the first costume shown.
            var cells = Engine.LiveObjects().Select(go => go.GetComponent<Melbetix.SuperLucky.Ui.Costume.CostumeScrollViewCell>()).Where(c => c != null && c.DataIndex >= 0).OrderBy(c => c.DataIndex).ToArray();
            Assert.Equal(2, cells.Length);
            // The plain hat comes first: its price 5 shows as x5, and its state is Locked because
            // it is not owned.
            Assert.Equal("x5", cells[0].transform.Find("Price").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal("HatPicture", cells[0].transform.Find("Image").GetComponent<UnityEngine.UI.RawImage>().texture.name);
            Assert.True(cells[0].transform.Find("State").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Locked"));
            // The DLC cape shows no price and, with no DLC owned, is Undiscovered.
            Assert.Equal("", cells[1].transform.Find("Price").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.True(cells[1].transform.Find("State").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Undiscovered"));
            // Setting the hat first gives MoveSelection a known start, so one step forward should
            // land on the cape after a 40-frame scroll.
            view.SelectedCostume = hat;
            Assert.Same(hat, view.SelectedCostume);
            view.MoveSelection(1);
            run.Frames(40);
            Assert.Same(cape, view.SelectedCostume);
            // As in the credits test, any logged exception fails the test and shows up in the
            // message.
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // J42: a purchase fly-off shows its amount and fades out over its fade duration once ended, while one given no text
        // label (which it checks for) says so and removes itself; a coin fly-off from the pool shows the number it is given
        // and fades out and hides after its end time; the lucky letter pop-up appears after its show delay and hides after
        // its show and scale times; the progress bar, asked for 1.5, fills once (reporting a not-yet-done wrap) and then
        // to one half (reporting done).
        [Fact]
        public void FlyoffsLetterPopupAndProgressBarShowAndGo()
        {
            // NoLabel has no _textLabel, which its flyoff checks for. CreateCoinFlyoff makes a
            // clone of the CoinFlyoff prefab, which the test finds by its clone name. That prefab
            // begins fading 0.5 s after showing and ends at 1.0 s.
            SceneRun run = new SceneRun().Scene("Hud", @"{ 'objects': [
                { 'name': 'Purchase', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Ui.UICoinFlyoff', 'fields': { '_textLabel': '@Purchase/TMPro.TextMeshPro', '_fadeDuration': 0.5 } } ] },
                { 'name': 'NoLabel', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UICoinFlyoff' } ] },
                { 'name': 'Letters', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiLuckyLetterPopupDisplay', 'fields': { '_showDelay': 0.5, '_showDuration': 1.0, '_scaleDuration': 0.25 } } ] },
                { 'name': 'Bar', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiProgressBar', 'fields': { '_fillBarTransform': '@Bar/Fill/UnityEngine.RectTransform',
                    '_text': '@Bar/Text/TMPro.TextMeshPro', '_billboardToCamera': false } } ],
                  'children': [ { 'name': 'Fill', 'components': [ { 'type': 'UnityEngine.RectTransform' } ] }, { 'name': 'Text', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ] } ],
              'prefabs': [ { 'name': 'CoinFlyoff', 'path': 'Prefabs/UI/UICoinCountFlyoff', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'UIScalingTextDisplay' },
                { 'type': 'UICoinCount', 'fields': { '_beginFadeAt': 0.5, '_endFadeAt': 1.0 } } ] } ] }").Start("Hud").Frames(2);

            // Within two frames the label check has logged its message and removed NoLabel.
            Assert.Null(SceneRun.Find("NoLabel"));
            Assert.True(SceneRun.Logged("TextLabel must be set"));
            // Letters stays hidden until Show is called and its delay has passed.
            Assert.False(SceneRun.Find("Letters").activeSelf);
            var purchase = SceneRun.Get<Melbetix.SuperLucky.Ui.UICoinFlyoff>("Purchase");
            // Collects each completion flag the progress bar passes to its callback, in order.
            var done = new System.Collections.Generic.List<bool>();
            purchase.ShowFlyoff(25);
            // Asked for 1.5 over 0.5, the bar fills once and reports false, then goes on to the
            // remaining 0.5 and reports true.
            Melbetix.SuperLucky.Ui.UiProgressBar.Instance.AnimateToPercentage(1.5f, 0.5f, done.Add);
            Melbetix.SuperLucky.Ui.UiLuckyLetterPopupDisplay.Show();
            Melbetix.SuperLucky.Gameplay.Pickups.WorldPickup.CreateCoinFlyoff(new Vector3(0, 1, 0), 7);
            // After ten frames the purchase text is set. At 60 frames a second the coin flyoff is
            // still before its 0.5 s fade start, so it is fully opaque, and the letter popup is
            // still inside its 0.5 s show delay.
            run.Frames(10);
            Assert.Equal("25", SceneRun.Get<TMPro.TextMeshPro>("Purchase").text);
            Assert.True(purchase.IsShowing);
            GameObject coin = SceneRun.Find("CoinFlyoff(Clone)");
            Assert.Equal("7", coin.GetComponent<TMPro.TextMeshPro>().text);
            Assert.Equal(1f, coin.GetComponent<TMPro.TextMeshPro>().color.a);
            Assert.False(SceneRun.Find("Letters").activeSelf);
            // Ending here starts the purchase flyoff's 0.5 s fade.
            purchase.EndFlyoff();

            run.Frames(40);
            // Fifty frames after Show, the 0.5 s delay has passed and the letters are shown.
            Assert.True(SceneRun.Find("Letters").activeSelf);
            Assert.False(purchase.IsShowing);
            // At 60 frames a second, the 40 frames since EndFlyoff exceed its 0.5 s fade, so alpha
            // is 0 and IsShowing is false.
            Assert.Equal(0f, SceneRun.Get<TMPro.TextMeshPro>("Purchase").color.a);
            // The coin flyoff is about 0.83 s old at 60 frames a second, inside its 0.5 to 1.0 s
            // fade, so its alpha is partway.
            Assert.InRange(coin.GetComponent<TMPro.TextMeshPro>().color.a, 0.01f, 0.99f);
            // Exactly two callbacks arrive, false after the full fill and true on reaching the
            // rest; Percentage keeps only that rest, 1.5 - 1 = 0.5.
            Assert.Equal(new[] { false, true }, done);
            Assert.Equal(0.5f, Melbetix.SuperLucky.Ui.UiProgressBar.Instance.Percentage, 3);

            run.Frames(70);
            // After 120 frames the coin flyoff is past its 1.0 s end and inactive, and the letter
            // popup has run its delay, show and scale times and hidden again.
            Assert.False(coin.activeSelf);
            Assert.False(SceneRun.Find("Letters").activeSelf);
        }
    }
}
