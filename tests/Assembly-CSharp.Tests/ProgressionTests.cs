using System.Linq;
using System.Threading;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Storage;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class ProgressionTests
    {
        // The level's player: the level settings, a floor, and the player with its body, capsule, input manager and controller.
        private const string LevelPlayer = @"
            { 'name': 'LevelConfig', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
            { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
            { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }";

        // J39: the game's setup holds the normal, red coin and time trial modes (they register themselves). Loading the
        // level in red coin mode drops what DestroyIfMode/DestroyIfNotMode filter out (one DestroyIfMode lists no modes,
        // which it checks for, and stays) and shows the red coin intro; switching to time trial and loading again shows its
        // intro and puts a start line at the player; leaving the start line starts the timer; the first flag is current
        // and the level may not be left before the flags are collected.
        [Fact]
        public void GameModesSwitchFilterObjectsAndTimeTheTrialFromItsStartLine()
        {
            var run = new SceneRun().Scene("Title", @"{ 'objects': [ { 'name': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' } ], 'children': [
                { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                { 'name': 'RedCoin', 'components': [ { 'type': 'RedCoinModeController', 'fields': { '_id': 'redcoin', 'IntroUI': '@prefab:RedCoinIntro' } } ] },
                { 'name': 'TimeTrial', 'components': [ { 'type': 'TimeTrialModeController', 'fields': { '_id': 'timetrial', 'IntroUI': '@prefab:TrialIntro', 'SceneStartPrefab': '@prefab:StartLine' } } ] } ] } ],
              'prefabs': [ { 'name': 'RedCoinIntro' }, { 'name': 'TrialIntro' },
                { 'name': 'StartLine', 'components': [ { 'type': 'UnityEngine.SphereCollider', 'fields': { 'isTrigger': true } }, { 'type': 'TimeTrialStart', 'fields': { 'Radius': 2.0 } } ] },
                { 'name': 'Flyoff', 'path': 'Prefabs/UI/UIScoreFlyoff', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }")
                .Scene("Level", @"{ 'objects': [ " + LevelPlayer + @",
                { 'name': 'NotInRedCoin', 'components': [ { 'type': 'DestroyIfMode', 'fields': { 'ModeNames': [ 'redcoin' ] } } ] },
                { 'name': 'NoModesListed', 'components': [ { 'type': 'DestroyIfMode' } ] },
                { 'name': 'OnlyNormal', 'components': [ { 'type': 'DestroyIfNotMode', 'fields': { 'RequiredMode': 'normal' } } ] },
                { 'name': 'OnlyRedCoin', 'components': [ { 'type': 'DestroyIfNotMode', 'fields': { 'RequiredMode': 'redcoin' } } ] },
                { 'name': 'Flag1', 'position': [10, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'TimeTrialFlag', 'fields': { 'Next': '@Flag2/TimeTrialFlag', 'Visual': '@Flag1Visual' } } ] },
                { 'name': 'Flag1Visual', 'parent': 'Flag1' },
                { 'name': 'Flag2', 'position': [20, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'TimeTrialFlag', 'fields': { 'Previous': '@Flag1/TimeTrialFlag' } } ] } ] }")
                .Start("Title").Frames(2);

            Game.Instance.SetActiveMode("redcoin");
            Game.LoadLevel("Level");
            run.Frames(30);
            Assert.Null(SceneRun.Find("NotInRedCoin"));
            Assert.Null(SceneRun.Find("OnlyNormal"));
            Assert.NotNull(SceneRun.Find("OnlyRedCoin"));
            Assert.NotNull(SceneRun.Find("NoModesListed"));
            Assert.NotNull(SceneRun.Find("RedCoinIntro(Clone)"));
            Assert.False(SceneRun.Find("Flag1Visual").activeSelf);

            Game.Instance.SetActiveMode("timetrial");
            Game.LoadLevel("Level");
            run.Frames(30);
            Assert.Same(SceneRun.Get<TimeTrialModeController>("TimeTrial"), Game.ActiveMode);
            Assert.NotNull(SceneRun.Find("TrialIntro(Clone)"));
            Assert.NotNull(SceneRun.Find("NotInRedCoin"));
            Assert.Null(SceneRun.Find("OnlyRedCoin"));
            Assert.NotNull(SceneRun.Find("StartLine(Clone)"));
            Assert.Equal(0f, TimeTrialModeController.CurrentTime);

            SceneRun.Find("Player").transform.position = new Vector3(5, 0.05f, 0);
            run.Frames(61);
            Assert.Null(SceneRun.Find("StartLine(Clone)"));
            Assert.Equal(1f, TimeTrialModeController.CurrentTime, 1);
            Assert.True(SceneRun.Find("Flag1Visual").activeSelf);
            Assert.Same(SceneRun.Get<TimeTrialFlag>("Flag1"), TimeTrialFlag.Current);
            Assert.False(Game.ActiveMode.CanContinueToNextLevel());
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // J39/J38: in time trial the player leaves the start line and runs into a CompleteLevelOnPlayerEnter volume, which
        // completes the level through the game hook: the mode writes its time into the level's saved record and the score
        // screen scene loads; from it the level is loaded again, and a slower second run is kept as the last time while the first stays the best.
        [Fact]
        public void TimeTrialCompletedByAFinishVolumeKeepsItsBestTime()
        {
            var run = new SceneRun().Scene("Title", @"{ 'objects': [ { 'name': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.WorldMap.WorldMapManager' ] } } ],
                'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                  { 'name': 'TimeTrial', 'components': [ { 'type': 'TimeTrialModeController', 'fields': { '_id': 'timetrial', 'SceneStartPrefab': '@prefab:StartLine' } } ] } ] } ],
              'prefabs': [ { 'name': 'StartLine', 'components': [ { 'type': 'UnityEngine.SphereCollider', 'fields': { 'isTrigger': true } }, { 'type': 'TimeTrialStart', 'fields': { 'Radius': 2.0 } } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ],
              'input': [ { 'frame': 40, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 80 }, { 'frame': 260, 'axis': 'LeftStickX', 'value': -1.0, 'frames': 30 }, { 'frame': 290, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 150 } ] }")
                .Scene("Level", @"{ 'objects': [ " + LevelPlayer + @", { 'name': 'Checkpoints', 'components': [ { 'type': 'CheckpointManager' } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Finish', 'position': [8, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [1, 2, 4] } }, { 'type': 'CompleteLevelOnPlayerEnter' } ] } ] }")
                .Scene(GameHook.ScoreScreenLevel, "{ 'objects': [ ] }").Start("Title").Frames(2);
            Game.Instance.SetActiveMode("timetrial");
            Game.LoadLevel("Level");
            UntilFrame(run, 250);
            LevelProgressionRecord first = GameDB.LoadJSONRecord<SaveFile>("Profile_1").GetOrCreateLevelInfo("Level");
            float best = first.GetValue(TimeTrialModeController.BestTimeKey, 0f);
            Assert.InRange(best, 0.5f, 1.5f);
            Assert.Equal(best, first.GetValue(TimeTrialModeController.LastTimeKey, 0f));
            Assert.Equal(GameHook.ScoreScreenLevel, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Game.LoadLevel("Level");
            UntilFrame(run, 480);
            LevelProgressionRecord second = GameDB.LoadJSONRecord<SaveFile>("Profile_1").GetOrCreateLevelInfo("Level");
            Assert.Equal(best, second.GetValue(TimeTrialModeController.BestTimeKey, 0f));
            Assert.True(second.GetValue(TimeTrialModeController.LastTimeKey, 0f) > best + 0.3f);
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // J39: a demo timer, at its time, spawns its object at the player and takes the player's input, then after its fade
        // and exit delays quits the game.
        [Fact]
        public void DemoTimerSpawnsItsObjectAndQuits()
        {
            SceneRun run = new SceneRun().Scene("Demo", @"{ 'objects': [ { 'name': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration',
                  'fields': { 'Services': [ 'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager' ] } } ] }, " + LevelPlayer + @",
                { 'name': 'Visual', 'parent': 'Player', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController' } ] },
                { 'name': 'Demo', 'components': [ { 'type': 'DemoTimer', 'fields': { 'SpawnOnTimeUp': '@prefab:ThanksForPlaying', 'DemoTimeInSeconds': 1,
                  'FadeDelayInSeconds': 0.5, 'ExitDelayInSeconds': 0.5, 'OnlyFadeOut': false } } ] } ],
              'prefabs': [ { 'name': 'ThanksForPlaying' } ] }").Start("Demo").Frames(55);

            Assert.Null(SceneRun.Find("ThanksForPlaying(Clone)"));
            run.Frames(10);
            Assert.Equal(SceneRun.Find("Player").transform.position, SceneRun.Find("ThanksForPlaying(Clone)").transform.position);
            Assert.False(SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player").Input.InputEnabled);
            run.Frames(50);
            Assert.False(Engine.QuitRequested);
            run.Frames(10);
            Assert.True(Engine.QuitRequested);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // The boot: the game's setup (configuration, records, UI input) and the world map's data: two regions, the first
        // with two main levels (the second a boss) and its hub (a boss door), the second with one main level.
        private const string Boot = @"{ 'objects': [ { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ],
                'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ 'chapter_a', 'chapter_b' ] } },
                { 'name': 'A1', 'path': 'Prefabs/LevelMeta/chapter_a/A1', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'A1', 'IsMain': true, 'NumberOfShamrocksInLevel': 3 } } },
                { 'name': 'A2', 'path': 'Prefabs/LevelMeta/chapter_a/A2', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'A2', 'IsMain': true, 'IsBoss': true, 'NumberOfShamrocksInLevel': 2 } } },
                { 'name': 'AHub', 'path': 'Prefabs/LevelMeta/chapter_a/AHub', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'chapter_a_hub', 'IsBoss': true, 'NumberOfShamrocksInLevel': 9 } } },
                { 'name': 'B1', 'path': 'Prefabs/LevelMeta/chapter_b/B1', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'B1', 'IsMain': true, 'NumberOfShamrocksInLevel': 4 } } } ] }";

        // Starts the boot as the title screen does: the storage manager, then the record manager reading the save.
        private static SceneRun StartRecords(SceneRun run)
        {
            run.Scene("Boot", Boot).Start("Boot").Frames(1);
            TypeRegistry.Resolve<IStorageManager>().Initialize();
            SuperLuckyRecordManager.Instance.Initialize();
            for (int i = 0; i < 200 && SuperLuckyRecordManager.GetState() == InitializationState.Initializing; i++)
            {
                run.Frames(1);
                Thread.Sleep(5);
            }
            Assert.Equal(InitializationState.Initialized, SuperLuckyRecordManager.GetState());
            return run;
        }

        private static void UntilFrame(SceneRun run, int frame)
        {
            run.Frames(frame - Time.frameCount);
        }

        // The world-select book, opened on its region (Sky World) as the scene starts: its two region buttons, and its level
        // layout (with the shamrock manager and the region's counter) holding A1's level-select button.
        private const string Book = @"{ 'objects': [
                { 'name': 'Book', 'components': [ { 'type': 'WorldSwapping', 'fields': { '_regionButtons': [ '@SkyButton', '@VeggieButton' ], '_regionButtonGroup': '@Buttons',
                    '_regionText': '@RegionText/TMPro.TextMeshPro', '_startSequenceListener': 'OpenBook', '_levelLayout': '@Levels/Melbetix.SuperLucky.Ui.UiOrganizeLevelButtons' } } ] },
                { 'name': 'RegionText', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },
                { 'name': 'Buttons', 'children': [
                  { 'name': 'SkyButton', 'components': [ { 'type': 'UnityEngine.Animator' }, { 'type': 'RegionSelectButton', 'fields': { '_regionName': 'Sky World', '_regionHubScene': 'SkyHub' } } ] },
                  { 'name': 'VeggieButton', 'components': [ { 'type': 'UnityEngine.Animator' }, { 'type': 'RegionSelectButton', 'fields': { '_regionName': 'Veggie Village', '_regionHubScene': 'VeggieHub' } } ] } ] },
                { 'name': 'Levels', 'components': [ { 'type': 'UnityEngine.Animator' }, { 'type': 'Melbetix.SuperLucky.Ui.ShamrockCollectionManager' },
                    { 'type': 'Melbetix.SuperLucky.Ui.UiRegionShamrockCounter', 'fields': { '_regionShamrockCount': '@Levels/Count/TMPro.TextMeshProUGUI' } },
                    { 'type': 'Melbetix.SuperLucky.Ui.UiOrganizeLevelButtons', 'fields': { 'HideShowAnimator': '@Levels/UnityEngine.Animator', '_pivot': '@Levels/Pivot', '_levelButtons': [ '@Levels/Pivot/A1Button' ],
                      '_levelNameText': '@Levels/Text/TMPro.TextMeshPro', '_levelDescriptionText': '@Levels/Text/TMPro.TextMeshPro', '_playButton': '@Levels/Play', '_detailButton': '@Levels/Play' } } ],
                  'children': [ { 'name': 'Text', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] }, { 'name': 'Count', 'components': [ { 'type': 'TMPro.TextMeshProUGUI' } ] }, { 'name': 'Play' },
                    { 'name': 'Pivot', 'children': [ { 'name': 'A1Button', 'components': [ { 'type': 'UnityEngine.Animator' }, { 'type': 'Melbetix.SuperLucky.Ui.LevelSelectButton', 'fields': {
                      'ShamrockDisplay': '@A1Button/Display', '_cloverMeshes': [ '@asset:Clover1', '@asset:Clover2', '@asset:Clover3' ], '_borders': [ '@A1Button/Border' ], '_lockAndKey': '@A1Button/Lock/UnityEngine.Animator' } } ],
                      'children': [ { 'name': 'CloverUIBorder04', 'components': [ { 'type': 'UnityEngine.MeshFilter' } ] }, { 'name': 'Border' }, { 'name': 'Lock', 'components': [ { 'type': 'UnityEngine.Animator' } ] },
                        { 'name': 'Display', 'children': [ { 'name': 'S0' }, { 'name': 'S1' }, { 'name': 'S2' }, { 'name': 'S3' } ] } ] } ] } ] },
                { 'name': 'Opener', 'components': [ { 'type': 'Melbetix.Unity.Events.SharedTriggerable', 'fields': { '_role': 'Sender', '_stimulus': 'OnEnable', '_sendTrigger': 'OpenBook' } } ] } ],
              'assets': [ { 'name': 'Clover1', 'type': 'UnityEngine.Mesh' }, { 'name': 'Clover2', 'type': 'UnityEngine.Mesh' }, { 'name': 'Clover3', 'type': 'UnityEngine.Mesh' } ]";

        // J40: the world map manager lists the regions and their levels (main levels' shamrocks, its hub);
        // the book lays out a button per region; opened as the scene starts, its counter shows the one shamrock of A1 in the save out of Sky World's
        // five (and the shamrock manager holds that count for the level buttons); Right turns to Veggie Village, where Space loads nothing (it is
        // still locked in the records: the code checks); Left turns back to Sky World (open from the start): Space loads its hub.
        [Fact]
        public void WorldMapListsRegionsAndLoadsTheChosenUnlockedRegion()
        {
            var run = StartRecords(new SceneRun().Scene("WorldMap", Book + @",
              'input': [ { 'frame': 300, 'key': 'RightArrow' }, { 'frame': 320, 'key': 'Space' }, { 'frame': 340, 'key': 'LeftArrow' }, { 'frame': 360, 'key': 'Space' } ] }")
                .Scene("SkyHub", "{ 'objects': [ { 'name': 'SkyHubGround' } ] }").Scene("VeggieHub", "{ 'objects': [ { 'name': 'VeggieHubGround' } ] }"));
            var worldMap = TypeRegistry.Resolve<IWorldMapManager>();
            Assert.Equal(new[] { "chapter_a", "chapter_b" }, worldMap.GetAllRegionInfos().Keys);
            Assert.Equal(5, worldMap.GetRegionTotalShamrockCount("chapter_a"));
            Assert.Equal(4, worldMap.GetRegionTotalShamrockCount("chapter_b"));
            Assert.Equal(3, worldMap.GetAllRegionInfos()["chapter_a"].LevelInfoCount);
            Assert.Equal("chapter_a_hub", worldMap.GetAllRegionInfos()["chapter_a"].GetRegionHubLevel().Scene);
            SuperLuckyRecordManager.Instance.GetLevelStats("A1").CollectItem("shamrock1");

            UnityEngine.SceneManagement.SceneManager.LoadScene("WorldMap");
            run.Frames(2);
            Assert.Equal("chapter_b", SceneRun.Get<Melbetix.SuperLucky.Ui.RegionSelectButton>("VeggieButton").RegionId);
            Assert.Equal("Sky World", SceneRun.Get<TMPro.TextMeshPro>("RegionText").text);
            Assert.Equal("1 / 5 Clovers", SceneRun.Get<TMPro.TextMeshProUGUI>("Count").text);
            Assert.Equal(1f, SceneRun.Get<Melbetix.SuperLucky.Ui.ShamrockCollectionManager>("Levels")._currentRegionShamrockCount);
            UntilFrame(run, 335);
            Assert.Equal("Veggie Village", SceneRun.Get<TMPro.TextMeshPro>("RegionText").text);
            Assert.NotNull(SceneRun.Find("Book"));
            UntilFrame(run, 355);
            Assert.Equal("Sky World", SceneRun.Get<TMPro.TextMeshPro>("RegionText").text);
            UntilFrame(run, 380);
            Assert.Null(SceneRun.Find("Book"));
            Assert.NotNull(SceneRun.Find("SkyHubGround"));
            Assert.Null(SceneRun.Find("VeggieHubGround"));
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // Hub doors of region chapter_a (levels A1, A2, hub), each with a lock, an unlock pad and an opening sequence.
        private static string Door(int n, int shamrocks)
        {
            return $@"{{ 'name': 'Door{n}', 'components': [ {{ 'type': 'DoorInfo', 'fields': {{ '_unlockByShamrockCount': {(shamrocks > 0 ? "true" : "false")}, '_numShamrocksRequired': {shamrocks},
                '_unlockTrigger': 'OpenDoor{n}', '_unlockTriggerer': '@Pad{n}', '_shamrockUnlockSequence': '@Opening{n}', '_lockedContent': '@Lock{n}' }} }} ] }},
                {{ 'name': 'Pad{n}', 'active': false }}, {{ 'name': 'Opening{n}', 'active': false }}, {{ 'name': 'Lock{n}' }}, ";
        }

        // J41: with two shamrocks of A1 in the save, the hub's first door opens; the boss door needing 2 shows its unlock
        // pad and opens on its trigger, the one needing 5 stays shut on its trigger (the count is checked); the unlock
        // tracker unlocks the costume whose blackboard requirement is met when a quest update tells it progress changed
        // (not the one still unmet) and shows it; UnlockNextRegion opens Veggie Village on its trigger; a destruction
        // quest is satisfied only when both of its crates are broken.
        [Fact]
        public void UnlocksHubDoorsAndQuestsFollowProgress()
        {
            var run = StartRecords(new SceneRun().Scene("Hub", @"{ 'objects': [ { 'name': 'Checkpoints', 'components': [ { 'type': 'CheckpointManager' } ] }, " + LevelPlayer + ", " + Door(1, 0) + Door(2, 2) + Door(3, 5) + @"
                { 'name': 'Doors', 'components': [ { 'type': 'HubDoorsManager', 'fields': { 'Doors': [ '@Door1', '@Door2', '@Door3' ], '_regionName': 'chapter_a' } } ] },
                { 'name': 'Unlocks', 'components': [ { 'type': 'UnlockTracker' } ] },
                { 'name': 'QuestGiver', 'components': [ { 'type': 'SharedTriggerable', 'fields': { '_role': 'Receiver', '_receiveTrigger': 'QuestDone',
                    '_reaction': 'UpdateQuest', '_questToUpdate': '@asset:MoleQuest', '_questProgressToUpdate': 'Completed' } } ] },
                { 'name': 'VeggieGate', 'components': [ { 'type': 'UnlockNextRegion', 'fields': { 'regionToUnlock': 'VeggieVillage', '_startType': 'Trigger', '_triggerToListenFor': 'OpenVeggie' } } ] },
                { 'name': 'Crates', 'components': [ { 'type': 'RecordRootComponent', 'fields': { '_objectTypeID': 'crates' } }, { 'type': 'DestructionQuestTracker', 'fields': { '_quest': '@asset:CrateQuest' } } ],
                  'children': [ { 'name': 'Crate1', 'components': [ { 'type': 'DestructionQuestTrackerItem' } ] }, { 'name': 'Crate2', 'components': [ { 'type': 'DestructionQuestTrackerItem' } ] } ] } ],
              'prefabs': [ { 'name': 'Flyoff', 'path': 'Prefabs/UI/UIScoreFlyoffLong', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ],
              'assets': [ { 'name': 'Mole', 'path': 'UnlockableData/Mole', 'type': 'Unlockable', 'fields': { 'UnlockString': 'Mole costume', 'UnlockRequirements': [ { 'RequiredBlackboardString': 'met_mole' } ] } },
                { 'name': 'Crown', 'path': 'UnlockableData/Crown', 'type': 'Unlockable', 'fields': { 'UnlockString': 'Crown', 'UnlockRequirements': [ { 'RequiredBlackboardString': 'beat_boss' } ] } },
                { 'name': 'MoleQuest', 'type': 'Quest' }, { 'name': 'CrateQuest', 'type': 'Quest' } ] }"));
            var records = SuperLuckyRecordManager.Instance;
            records.GetLevelStats("A1").CollectItem("shamrock1");
            records.GetLevelStats("A1").CollectItem("shamrock2");
            UnityEngine.SceneManagement.SceneManager.LoadScene("Hub");
            run.Frames(5);
            Assert.False(SceneRun.Find("Lock1").activeSelf);
            Assert.True(SceneRun.Find("Pad2").activeSelf);
            Assert.False(SceneRun.Find("Pad3").activeSelf);
            Melbetix.Unity.Events.SharedTrigger.Send("OpenDoor2", (GameObject)null);
            Melbetix.Unity.Events.SharedTrigger.Send("OpenDoor3", (GameObject)null);
            run.Frames(2);
            Assert.True(SceneRun.Find("Opening2").activeSelf);
            Assert.True(records.GetLevelStats("A2").IsLevelUnlocked());
            Assert.False(SceneRun.Find("Opening3").activeSelf);
            Assert.False(records.GetLevelStats("chapter_a_hub").IsLevelUnlocked());

            records.GlobalBlackboard.SetBool("met_mole", true, null);
            Melbetix.Unity.Events.SharedTrigger.Send("QuestDone", (GameObject)null);
            Melbetix.Unity.Events.SharedTrigger.Send("OpenVeggie", (GameObject)null);
            run.Frames(3);
            var tracker = SceneRun.Get<Melbetix.SuperLucky.UnlockTracking.UnlockTracker>("Unlocks");
            Assert.True(tracker.IsItemUnlocked(Resources.Load<Melbetix.SuperLucky.UnlockTracking.Unlockable>("UnlockableData/Mole")));
            Assert.False(tracker.IsItemUnlocked(Resources.Load<Melbetix.SuperLucky.UnlockTracking.Unlockable>("UnlockableData/Crown")));
            Assert.Equal("Mole costume", SceneRun.Get<TMPro.TextMeshPro>("Flyoff(Clone)").text);
            Assert.Equal(Melbetix.SuperLucky.QuestSystem.QuestInfo.QuestProgressInfo.Completed, Melbetix.SuperLucky.QuestSystem.QuestManager.Instance.GetQuest("MoleQuest").Progress);
            Assert.Equal(1, records.ProfileStats.VeggieVillageUnlocked.GetIntValue());

            Object.Destroy(SceneRun.Find("Crate1"));
            run.Frames(1);
            Assert.Equal(Melbetix.SuperLucky.QuestSystem.QuestInfo.QuestProgressInfo.NotStarted, Melbetix.SuperLucky.QuestSystem.QuestManager.Instance.GetQuest("CrateQuest").Progress);
            Object.Destroy(SceneRun.Find("Crate2"));
            run.Frames(1);
            Assert.Equal(Melbetix.SuperLucky.QuestSystem.QuestInfo.QuestProgressInfo.Satisfied, Melbetix.SuperLucky.QuestSystem.QuestManager.Instance.GetQuest("CrateQuest").Progress);
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // The title: its setup (storage, stats and world map services, records, UI input, normal mode), the game hook, the
        // user state manager and the title screen, whose new-profile menu has a Play button loading Level1 as a Start load.
        private const string Title = @"{ 'objects': [ { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'UserState', 'components': [ { 'type': 'Melbetix.SuperLucky.UserManagement.UserStateManager' } ] },
                { 'name': 'Dlc', 'components': [ { 'type': 'Melbetix.SuperLucky.DownloadableContent.DownloadableContentStateManager' } ] },
                { 'name': 'Title', 'components': [ { 'type': 'Melbetix.SuperLucky.UserManagement.TitleScreen', 'fields': { '_menuLists': [ '@NoProfile', '@NewProfile', '@ExistingProfile', '@NeedController' ] } } ] },
                { 'name': 'NoProfile' }, { 'name': 'ExistingProfile' }, { 'name': 'NeedController' },
                { 'name': 'NewProfile', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': [ '@NewProfile/Play' ] } } ], 'children': [ { 'name': 'Play', 'components': [
                  { 'type': 'Melbetix.Unity.Events.LocalEvents' }, { 'type': 'Melbetix.SuperLucky.Ui.UILoadLevelOnClick', 'fields': { '_levelName': 'Level1', '_loadType': 'Start' } } ] } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager',
                  'Melbetix.SuperLucky.Storage.Steam.SteamStorageManager', 'Melbetix.SuperLucky.StatTracking.StatTracker', 'Melbetix.SuperLucky.WorldMap.WorldMapManager' ] } },
                  { 'type': 'SuperLuckyRecordManager' } ], 'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                  { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] } ] },
                { 'name': 'GsfuData', 'path': 'Prefabs/GsfuData', 'components': [ { 'type': 'GsfuDataSerializer' } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ],
              'input': [ { 'frame': 120, 'key': 'Space' }, { 'frame': 330, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 90 } ] }";

        // J38: Play on the title loads Level1 as a Start load, whose objects start with the level's own records: on a fresh
        // profile the end coin shows gold; the player runs through two remembered trinkets and a score gem (300) into it and
        // is held facing the camera under the coin, its XP goes to the profile (the leveling chart is empty, which the
        // sequence checks for), the level is saved once as complete with the normal mode's high score (the run's score), and
        // the score screen load names Level2 and loads the score screen scene. A second program run on the same save starts with the
        // trinkets hidden and the coin silver; its end (a 100 gem) adds the smaller XP, one more completion, and keeps the
        // higher score as the high score.
        [Fact]
        public void LevelEndCoinCompletesTheLevelUpdatesTheRecordsAndLoadsOn()
        {
            string level = @"{ 'objects': [ " + LevelPlayer.Replace("PlayerController' } ]",
                "PlayerController' }, { 'type': 'UnityEngine.Animator' }, { 'type': 'PlayerVisualController' }, { 'type': 'PlayerHeadLookController' } ]") + @",
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@Cam', '_flatScreenListener': '@Listener',
                    '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera', 'DefaultFlatScreenCameraSettings': '@asset:Wide' } },
                  { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@Cam' } } ] },
                { 'name': 'Cam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },
                { 'name': 'Trinket1', 'position': [2, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                  { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.Trinket' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.RememberTrinketCollection', 'fields': { '_itemId': 'trinket_a' } } ] },
                { 'name': 'Trinket2', 'position': [4, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                  { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.Trinket' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.RememberTrinketCollection', 'fields': { '_itemId': 'trinket_b' } } ] },
                { 'name': 'EndCoin', 'position': [7, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [2, 4, 2] } },
                  { 'type': 'Melbetix.SuperLucky.Gameplay.Triggerable.LevelEndingCoin', 'fields': { '_levelToTransitionTo': 'Level2', '_coinHeightAboveLucky': 2.0,
                    '_coins': [ { 'Coin': '@GoldCoin', 'XpReward': 50 }, { 'Coin': '@SilverCoin', 'XpReward': 10 } ] } } ] },
                { 'name': 'Gem', 'position': [5, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                  { 'type': 'WorldPickup', 'fields': { '_pickupEffect': 'AddScore', '_effectValue': SCORE } } ] },
                { 'name': 'GoldCoin', 'parent': 'EndCoin' }, { 'name': 'SilverCoin', 'parent': 'EndCoin' } ],
              'assets': [ { 'name': 'Wide', 'type': 'Melbetix.SuperLucky.Camera.FlatScreenCameraSettings', 'fields': { 'OffsetFromCharacter': 10 } } ] }";
            string data = null;
            for (int pass = 0; pass < 2; pass++)
            {
                var run = new SceneRun();
                data = data ?? Application.DataFolder;
                Application.DataFolder = data;
                run.Scene("TitleScreen", Title).Scene("Level1", level.Replace("SCORE", pass == 0 ? "300" : "100")).Scene(GameHook.ScoreScreenLevel, "{ 'objects': [ ] }").Start("TitleScreen").Frames(320);
                Assert.Equal(pass == 0, SceneRun.Find("GoldCoin").activeSelf);
                Assert.Equal(pass == 1, SceneRun.Find("SilverCoin").activeSelf);
                Assert.Equal(pass == 0, SceneRun.Find("Trinket1").activeSelf);
                Assert.Equal(pass == 0, SceneRun.Find("Trinket2").activeSelf);
                UntilFrame(run, 400);
                var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
                Assert.False(player.MovementEnabled);
                Assert.True(Vector3.Distance(player.transform.position + Vector3.up * 2, SceneRun.Find(pass == 0 ? "GoldCoin" : "SilverCoin").transform.position) < 0.1f);
                UntilFrame(run, 520);
                var records = SuperLuckyRecordManager.Instance;
                Assert.Equal(pass == 0 ? 50 : 60, records.ProfileStatManager.SetupStat("LuckyXp", records.ProfileStatManager.DiskStats).GetIntValue());
                Assert.Equal(pass + 1, records.GetLevelStats("Level1").LevelCompletion.GetIntValue());
                Assert.Equal("Level2", StaticData.Get<ScoreScreenData>().LevelAfterScoreScreen);
                LevelProgressionRecord saved = GameDB.LoadJSONRecord<SaveFile>("Profile_1").GetOrCreateLevelInfo("Level1");
                Assert.Equal(300, saved.HighScore);
                Assert.Equal(pass == 0 ? 300 : 100, saved.GetValue<int>(NormalModeController.LastScoreKey));
                UntilFrame(run, 620);
                Assert.Equal(GameHook.ScoreScreenLevel, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                for (int i = 0; i < 20; i++)
                {
                    run.Frames(1);
                    Thread.Sleep(5);
                }
                Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
            }
        }

        // A level's checkpoints, game hook and player with its health (which a progress load out of the level stores); a plate
        // whose trigger starts a shamrock transition sequence (SEQUENCE: its reward, transition and scene to load).
        private static readonly string HookedLevel = @"{ 'objects': [ { 'name': 'Checkpoints', 'components': [ { 'type': 'CheckpointManager' } ] }, " + LevelPlayer.Replace(
                "{ 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }", "{ 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': 3, 'MaxHealth': 3 } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }") + @",
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] }, ";
        private static readonly string ShamrockLevel = HookedLevel + @"
                { 'name': 'Plate', 'position': [3, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, { 'type': 'SendTriggerOnPlayerTrigger', 'fields': { 'TriggerToSend': 'found_it' } } ] },
                { 'name': 'Sequence', 'components': [ { 'type': 'Melbetix.SuperLucky.Sequences.ShamrockTransitionSequence', 'fields': { '_doSequenceListener': 'found_it', SEQUENCE, '_sequenceDelay': 0.5 } } ] } ],
              'assets': [ { 'name': 'Reward', 'type': 'LevelCompleteStatEventAsset' } ],
              'input': [ { 'frame': 300, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 40 } ] }";

        // J38/J23: the book opens on Sky World, Space takes the player to its hub, whose door leads into A1; there (a level
        // holds no shamrock collection manager: the book's level layout does) the player steps on the plate of the level-complete
        // shamrock's transition sequence: the shamrock (shamrock1) is recorded in the level and announced as new, and the select
        // scene loads again, where the book bloops its level buttons: A1's shows shamrock 1 as new, on its first marker (the
        // one its record lights).
        [Fact]
        public void ShamrockFromATransitionShowsAsNewOnItsLevelSelectButton()
        {
            var run = StartRecords(new SceneRun().Scene("A1", ShamrockLevel.Replace("SEQUENCE", "'_completionRewardStat': '@asset:Reward', '_transitionType': 'CompleteLevel', '_sceneToLoad': 'Select'"))
                .Scene("SkyHub", HookedLevel + @"{ 'name': 'Door', 'position': [3, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'TriggerLoadLevel', 'fields': { 'LoadLevelNamed': 'A1' } } ] } ], 'input': [ { 'frame': 150, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 40 } ] }")
                .Scene("Select", Book + ", 'input': [ { 'frame': 100, 'key': 'Space' } ] }"));
            UnityEngine.SceneManagement.SceneManager.LoadScene("Select");
            UntilFrame(run, 290);
            Assert.NotNull(SceneRun.Find("Plate"));
            UntilFrame(run, 600);
            Assert.NotNull(SceneRun.Find("A1Button"));
            Assert.True(SuperLuckyRecordManager.Instance.GetLevelStats("A1").HasCollectedItem("shamrock1"));
            Assert.Equal(new[] { true, false, false, false }, new[] { "S0", "S1", "S2", "S3" }.Select(s => SceneRun.Find(s).activeSelf));
            Assert.True(SceneRun.Logged("PLAYED EFFECT NEW HSAMROCK WOOO"));
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // J38: in a level reached with no book opened in the run (no shamrock collection manager was ever loaded) the player
        // steps on the plate of a hidden shamrock's transition sequence: shamrock2 is recorded in the level and its den loads.
        [Fact]
        public void HiddenShamrockTransitionLoadsItsSceneWithNoBookLoaded()
        {
            var run = StartRecords(new SceneRun().Scene("A1", ShamrockLevel.Replace("SEQUENCE", "'_hiddenRewardStat': '@asset:Reward', '_transitionType': 'LoadNewScene', '_sceneToLoad': 'Den'"))
                .Scene("Den", "{ 'objects': [ { 'name': 'DenGround' } ] }"));
            UnityEngine.SceneManagement.SceneManager.LoadScene("A1");
            UntilFrame(run, 450);
            Assert.NotNull(SceneRun.Find("DenGround"));
            Assert.True(SuperLuckyRecordManager.Instance.GetLevelStats("A1").HasCollectedItem("shamrock2"));
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // J40: on the world map the balloon drifts the way the stick pushes (seen from the camera), facing its way with its
        // front tilted down; the world select's buttons set the world previewer as they are selected (its animator's swap calls
        // ChangePreview): Sky World shows its picture unlocked; Down shows Veggie Village's picture with the lock (the
        // records keep it locked), where Space loads nothing (the code checks the unlock); Up and Space on Sky World load
        // the intro cinematic instead of its hub, as the intro is not finished yet.
        [Fact]
        public void WorldSelectPreviewsTheSelectedWorldAndLoadsOnlyAnUnlockedOne()
        {
            const string button = @"{ 'name': 'NAME', 'components': [ { 'type': 'Melbetix.Unity.Events.LocalEvents' }, { 'type': 'Melbetix.SuperLucky.Ui.UILoadLevelOnClick', 'fields': { '_levelName': 'LEVEL',
                '_worldLevelMeta': '@asset:NAMEMeta', '_rightPreviewGameObjectReference': '@Preview/Melbetix.SuperLucky.Ui.UIWorldPreviewer', '_loadType': 'HubTransition' } } ] }";
            var run = StartRecords(new SceneRun().Scene("WorldSelect", @"{ 'objects': [ { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Menu', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': [ '@Menu/Sky', '@Menu/Veggie' ] } } ], 'children': [ "
                + button.Replace("NAME", "Sky").Replace("LEVEL", "Chapter01_Hub_Skyworld") + ", " + button.Replace("NAME", "Veggie").Replace("LEVEL", "Chapter02_Hub_VeggieVillage") + @" ] },
                { 'name': 'Preview', 'components': [ { 'type': 'UnityEngine.MeshRenderer' }, { 'type': 'Melbetix.SuperLucky.Ui.UIWorldPreviewer', 'fields': { '_previewMesh': '@Preview/UnityEngine.MeshRenderer',
                    '_worldLockedObject': '@Locked', '_animator': '@Preview/UnityEngine.Animator', '_animatorAction': 'Swap' } },
                  { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'transitions': [ { 'when': 'Swap', 'to': 'Swapping' } ] },
                    { 'name': 'Swapping', 'length': 0.2, 'events': [ { 'time': 0.1, 'function': 'ChangePreview' } ], 'transitions': [ { 'to': 'Idle' } ] } ] } } ] },
                { 'name': 'Locked' }, { 'name': 'Cam', 'tag': 'MainCamera', 'position': [0, 0, -10], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Balloon', 'components': [ { 'type': 'MetamapBalloonController' } ] } ],
              'assets': [ { 'name': 'SkyPicture', 'type': 'UnityEngine.Material' }, { 'name': 'VeggiePicture', 'type': 'UnityEngine.Material' },
                { 'name': 'SkyMeta', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'Chapter01_Hub_Skyworld', 'MenuPreviewMaterial': '@asset:SkyPicture' } } },
                { 'name': 'VeggieMeta', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'Chapter02_Hub_VeggieVillage', 'MenuPreviewMaterial': '@asset:VeggiePicture' } } } ],
              'input': [ { 'frame': 200, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 60 }, { 'frame': 300, 'key': 'DownArrow', 'frames': 2 }, { 'frame': 340, 'key': 'Space' }, { 'frame': 360, 'key': 'UpArrow', 'frames': 2 }, { 'frame': 400, 'key': 'Space' } ] }")
                .Scene("Chapter02_Hub_VeggieVillage", "{ 'objects': [ { 'name': 'VeggieHubGround' } ] }").Scene("LW_Intro_Cinematic", "{ 'objects': [ { 'name': 'IntroGround' } ] }"));
            UnityEngine.SceneManagement.SceneManager.LoadScene("WorldSelect");
            UntilFrame(run, 290);
            var preview = SceneRun.Get<MeshRenderer>("Preview");
            Assert.Equal("SkyPicture", preview.sharedMaterial.name);
            Assert.False(SceneRun.Find("Locked").activeSelf);
            Transform balloon = SceneRun.Find("Balloon").transform;
            Assert.InRange(balloon.position.x, 1.5f, 2f);
            Assert.InRange(balloon.position.z, -0.2f, 0f);
            Assert.True(balloon.forward.x > 0.9f && balloon.forward.y < 0f);
            UntilFrame(run, 335);
            Assert.Equal("VeggiePicture", preview.sharedMaterial.name);
            Assert.True(SceneRun.Find("Locked").activeSelf);
            UntilFrame(run, 395);
            Assert.Null(SceneRun.Find("VeggieHubGround"));
            Assert.NotNull(SceneRun.Find("Menu"));
            Assert.Equal("SkyPicture", preview.sharedMaterial.name);
            Assert.False(SceneRun.Find("Locked").activeSelf);
            UntilFrame(run, 600);
            Assert.NotNull(SceneRun.Find("IntroGround"));
            Assert.Null(SceneRun.Find("VeggieHubGround"));
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // J40: from level A1 (its metadata names no art) the level book opens in a scene that sets no skybox, on A1's page
        // with a mode button per mode (normal, red coin), each built from a prefab with its own LocalEvents; Down selects
        // red coin and Space starts it: A1 loads again in red coin mode, its intro showing.
        [Fact]
        public void LevelBookStartsTheSelectedModeOfItsLevel()
        {
            var run = new SceneRun().Scene("A1", @"{ 'scenes': [ 'A1', 'Book' ], 'objects': [
                { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'GameHook' } ], 'children': [
                  { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                  { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                  { 'name': 'RedCoin', 'components': [ { 'type': 'RedCoinModeController', 'fields': { '_id': 'redcoin', 'IntroUI': '@prefab:RedCoinIntro' } } ] } ] },
                { 'name': 'Checkpoints', 'components': [ { 'type': 'CheckpointManager' } ] },
                { 'name': 'ToBook', 'active': false, 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.GotoGameLevel' } ] },
                { 'name': 'Starter', 'components': [ { 'type': 'EnableOnStart', 'fields': { '_targetObject': '@ToBook' } } ] } ],
              'prefabs': [ { 'name': 'RedCoinIntro' } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ 'chapter_a' ] } },
                { 'name': 'A1Meta', 'path': 'Prefabs/LevelMeta/chapter_a/A1', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'A1', 'IsMain': true }, 'Modes': [ 'redcoin' ] } } ] }")
                .Scene("Book", @"{ 'objects': [
                { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@Cam', '_flatScreenListener': '@Listener',
                    '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera', 'DefaultFlatScreenCameraSettings': '@asset:Wide' } },
                  { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@Cam' } } ] },
                { 'name': 'Cam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },
                { 'name': 'ScoreScreen', 'components': [ { 'type': 'UIScoreScreen', 'fields': { 'BookUI': '@Book', 'ClosedBook': '@Closed', 'OpenBook': '@Open',
                    'ShimmerTally': '@Shimmers/UICountingText', 'ScoreTally': '@Score/UICountingText', 'BigFairies': [ '@Key/UISpecialCollectable', '@Keys/UISpecialCollectable' ] } } ], 'children': [
                  { 'name': 'Closed' }, { 'name': 'Open', 'active': false }, { 'name': 'Shimmers', 'components': [ { 'type': 'UICountingText' } ] },
                  { 'name': 'Score', 'components': [ { 'type': 'UICountingText' } ] }, { 'name': 'Key', 'components': [ { 'type': 'UISpecialCollectable' } ] },
                  { 'name': 'Keys', 'components': [ { 'type': 'UISpecialCollectable' } ] },
                  { 'name': 'Book', 'components': [ { 'type': 'UIBook', 'fields': { 'Animator': '@BookAnim/UnityEngine.Animator', 'PageAnimator': '@Pages/UnityEngine.Animator',
                      'LeftPage': '@asset:Page', 'RightPage': '@asset:Page', 'TopPage': '@asset:Page', 'BottomPage': '@asset:Page', 'RightArrow': '@RightArrow', 'LeftArrow': '@LeftArrow',
                      'RightArrowPulse': '@RightArrow/PulseColor', 'NewText': '@NewText/ScaleTo', 'LeftContent': '@LeftContent', 'LockedLeftContent': '@LockedLeftContent',
                      'PlayButton': '@PlayButton', 'ModeButton': '@ModeButton', 'UIModeList': '@Modes/UIList', 'ButtonPrefab': '@prefab:ModeButton' } } ], 'children': [
                    { 'name': 'BookAnim', 'components': [ { 'type': 'UnityEngine.Animator' } ] }, { 'name': 'Pages', 'components': [ { 'type': 'UnityEngine.Animator' } ] },
                    { 'name': 'RightArrow', 'components': [ { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Arrow' } }, { 'type': 'ScaleTo' }, { 'type': 'PulseColor' } ] },
                    { 'name': 'LeftArrow', 'components': [ { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Arrow' } }, { 'type': 'ScaleTo' } ] },
                    { 'name': 'NewText', 'components': [ { 'type': 'ScaleTo' } ] }, { 'name': 'LeftContent' }, { 'name': 'LockedLeftContent' }, { 'name': 'PlayButton' }, { 'name': 'ModeButton' },
                    { 'name': 'Modes', 'components': [ { 'type': 'UIList' } ] } ] } ] } ],
              'prefabs': [ { 'name': 'ModeButton', 'components': [ { 'type': 'Melbetix.Unity.Events.LocalEvents' }, { 'type': 'UIGameModeButton' } ] } ],
              'assets': [ { 'name': 'Wide', 'type': 'Melbetix.SuperLucky.Camera.FlatScreenCameraSettings', 'fields': { 'OffsetFromCharacter': 10 } },
                { 'name': 'Page', 'type': 'UnityEngine.Material' }, { 'name': 'Arrow', 'type': 'UnityEngine.Material' } ],
              'input': [ { 'frame': 200, 'key': 'DownArrow', 'frames': 2 }, { 'frame': 230, 'key': 'Space' } ] }")
                .StreamingAsset("shimmertally.json", "{ 'ShimmerCountByLevel': { 'A1': 12 } }").Start("A1");
            UntilFrame(run, 225);
            Assert.Equal(UIBook.ContentState.Level, SceneRun.Get<UIBook>("Book").DisplayState);
            Assert.Equal(2, SceneRun.Find("Modes").transform.childCount);
            Assert.Null(SceneRun.Find("RedCoinIntro(Clone)"));
            UntilFrame(run, 420);
            Assert.True(SceneRun.Get<RedCoinModeController>("RedCoin").IsActiveMode);
            Assert.NotNull(SceneRun.Find("RedCoinIntro(Clone)"));
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }

        // J41: with two shamrocks in the save, the hub's stand needing 2 is ready (its ready object on, its count shown) and
        // unlocks on its trigger; the one needing 5 shows its count and stays locked on its trigger (the code checks readiness).
        // Once the tracker has unlocked the mole costume, its display shows ready to open (the crown's stays locked), opens on OpenUnlock, and its inspect event plays its sequence.
        [Fact]
        public void UnlockableStandsAndDisplaysFollowTheUnlocks()
        {
            const string stand = @"{ 'name': 'StandN', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.UnlockTracking.UnlockableStand', 'fields': { '_shamrockCountRequirement': COUNT,
                '_shamrockCountText': [ '@Stands/StandN/TMPro.TextMeshPro' ], '_unlockTrigger': 'BuyStandN', '_objectToActivateWhileLocked': '@Stands/StandN/Locked',
                '_objectToActiveWhileUnlocked': '@Stands/StandN/Unlocked', '_objectToActivateWhileUnlockable': '@Stands/StandN/Ready' } } ], 'children': [ { 'name': 'Locked' }, { 'name': 'Unlocked' }, { 'name': 'Ready' } ] }";
            const string display = @"{ 'name': 'NAMEDisplay', 'active': false, 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'transitions': [ { 'when': 'InspectUnlockStart', 'to': 'Inspecting' } ] }, { 'name': 'Inspecting' } ] } },
                { 'type': 'Melbetix.SuperLucky.UnlockTracking.UnlockableAttachment', 'fields': { 'Unlockable': '@asset:NAME', 'UnlockedVisuals': '@NAMEDisplay/Open', 'LockedVisuals': '@NAMEDisplay/Shut',
                'ReadyToUnlockVisuals': '@NAMEDisplay/New', 'CinematicSequenceAnimator': '@NAMEDisplay/UnityEngine.Animator' } } ], 'children': [ { 'name': 'Open' }, { 'name': 'Shut' }, { 'name': 'New' } ] }";
            var run = StartRecords(new SceneRun().Scene("Hub", @"{ 'objects': [ { 'name': 'Checkpoints', 'components': [ { 'type': 'CheckpointManager' } ] }, " + LevelPlayer + @", { 'name': 'Doors', 'components': [ { 'type': 'HubDoorsManager' } ] },
                { 'name': 'Unlocks', 'components': [ { 'type': 'UnlockTracker' } ] }, " + display.Replace("NAME", "Mole") + ", " + display.Replace("NAME", "Crown") + @",
                { 'name': 'Stands', 'components': [ { 'type': 'RecordRootComponent', 'fields': { '_objectTypeID': 'stands' } } ], 'children': [ "
                + stand.Replace("N'", "1'").Replace("N/", "1/").Replace("COUNT", "2") + ", " + stand.Replace("N'", "2'").Replace("N/", "2/").Replace("COUNT", "5") + @" ] } ],
              'prefabs': [ { 'name': 'Flyoff', 'path': 'Prefabs/UI/UIScoreFlyoffLong', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ],
              'assets': [ { 'name': 'Mole', 'path': 'UnlockableData/Mole', 'type': 'Unlockable', 'fields': { 'UnlockRequirements': [ { 'RequiredBlackboardString': 'met_mole' } ] } },
                { 'name': 'Crown', 'path': 'UnlockableData/Crown', 'type': 'Unlockable', 'fields': { 'UnlockRequirements': [ { 'RequiredBlackboardString': 'beat_boss' } ] } } ] }"));
            var records = SuperLuckyRecordManager.Instance;
            records.GetLevelStats("A1").CollectItem("shamrock1");
            records.GetLevelStats("A1").CollectItem("shamrock2");
            UnityEngine.SceneManagement.SceneManager.LoadScene("Hub");
            run.Frames(3);
            Assert.True(SceneRun.Find("Stand1").transform.Find("Ready").gameObject.activeSelf);
            Assert.False(SceneRun.Find("Stand2").transform.Find("Ready").gameObject.activeSelf);
            Assert.Equal("5", SceneRun.Get<TMPro.TextMeshPro>("Stand2").text);
            Melbetix.Unity.Events.SharedTrigger.Send("BuyStand1", (GameObject)null);
            Melbetix.Unity.Events.SharedTrigger.Send("BuyStand2", (GameObject)null);
            run.Frames(2);
            Assert.True(SceneRun.Find("Stand1").transform.Find("Unlocked").gameObject.activeSelf);
            Assert.False(SceneRun.Find("Stand1").transform.Find("Locked").gameObject.activeSelf);
            Assert.True(SceneRun.Find("Stand2").transform.Find("Locked").gameObject.activeSelf);

            records.GlobalBlackboard.SetBool("met_mole", true, null);
            Melbetix.Unity.Events.GlobalEvents.Node.SendEvent(new Melbetix.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.GameProgressChangedEvent());
            SceneRun.Find("MoleDisplay").SetActive(true);
            SceneRun.Find("CrownDisplay").SetActive(true);
            run.Frames(2);
            Assert.True(SceneRun.Find("MoleDisplay").transform.Find("New").gameObject.activeSelf);
            Assert.False(SceneRun.Find("MoleDisplay").transform.Find("Shut").gameObject.activeSelf);
            Assert.True(SceneRun.Find("CrownDisplay").transform.Find("Shut").gameObject.activeSelf);
            var mole = SceneRun.Get<Melbetix.SuperLucky.UnlockTracking.UnlockableAttachment>("MoleDisplay");
            mole.OpenUnlock();
            Melbetix.Events.LocalEventsComponentExtensions.SendEvent(mole, new Melbetix.SuperLucky.Events.InspectUnlockEvent(true));
            run.Frames(2);
            Assert.True(mole.UnlockedVisuals.activeSelf && !mole.ReadyToUnlockVisuals.activeSelf);
            Assert.True(SceneRun.Get<Animator>("MoleDisplay").GetCurrentAnimatorStateInfo(0).IsName("Inspecting"));
            Assert.Equal("", string.Join("\n", Engine.Log.Where(line => line.Contains("[Exception]"))));
        }
    }
}
