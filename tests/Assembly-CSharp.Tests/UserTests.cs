using System.Linq;
using System.Threading;
using Melbetix.Events;
using Melbetix.PlatformLifecycle;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Ui;
using Melbetix.SuperLucky.DownloadableContent;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.SuperLucky.Storage;
using Melbetix.Unity.Config;
using Melbetix.Unity.Events;
using Microsoft.Xbox.Telemetry.UnityClient;
using Steamworks;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.SuperLucky.UserManagement.Simulated;
using Melbetix.SuperLucky.UnlockTracking;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class UserTests
    {
        // J58: the simulated primary user signs in and out, each change sent to the game as a
        // PrimaryUserStateChangedEvent; the standalone lifecycle manager turns the window losing and regaining focus
        // into suspend and resume (a focus message that changes nothing sends nothing).
        [Fact]
        public void PrimaryUserSignsInAndOutAndFocusLossSuspendsThenResumes()
        {
            // Starts a minimal scene and runs one frame so the engine is running before the user
            // and lifecycle managers are made.
            new SceneRun().Scene("Users", "{ 'objects': [ { 'name': 'Ground', 'components': [ ] } ] }").Start("Users").Frames(1);
            var users = new SimulatedUserManager();
            var seen = new System.Collections.Generic.List<UserState>();
            ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>(e => seen.Add(e.User.GetState()));
            var user = (SimulatedUser)users.GetPrimaryUser();
            Assert.Equal(UserState.LoggedOut, user.GetState());
            user.SetState(UserState.LoggedIn);
            // The repeated LoggedIn is not a change, so only two events are expected: one for
            // signing in and one for signing out.
            user.SetState(UserState.LoggedIn);
            user.SetState(UserState.LoggedOut);
            Assert.Equal(new[] { UserState.LoggedIn, UserState.LoggedOut }, seen);

            var lifecycle = new StandaloneLifecycleManager();
            int suspends = 0, resumes = 0;
            lifecycle.OnSuspend += (s, e) => suspends++;
            lifecycle.OnResume += (s, e) => resumes++;
            // Focus(true) while already in focus must not count as a resume, and the second
            // Focus(false) must not count as a second suspend. That is how both counts end at 1.
            Engine.Focus(true);
            Engine.Focus(false);
            Assert.True(lifecycle.IsSuspended());
            Engine.Focus(false);
            Engine.Focus(true);
            Assert.Equal(1, suspends);
            Assert.Equal(1, resumes);
            Assert.False(lifecycle.InBackground());
        }

        // The setup with the record manager and the game hook, a brute whose defeat is a shared trigger, a lucky letter whose
        // pickup and the level's end post stat events, as the level's TriggerStatEvents do; region chapter_a holds Clover1
        // with its two shamrock trinkets (inactive until the records are up).
        private const string StatScene = @"{ 'objects': [ { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ] },
            { 'name': 'Hook', 'components': [ { 'type': 'GameHook' }, { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
            { 'name': 'Brute', 'components': [ { 'type': 'TriggerStatEvent', 'fields': { '_triggerType': 'SharedTrigger', '_triggerListener': 'brute_down', '_statEventScriptableObject': '@asset:BruteDown' } } ] },
            { 'name': 'LevelEnd', 'components': [ { 'type': 'TriggerStatEvent', 'fields': { '_triggerType': 'SharedTrigger', '_triggerListener': 'level_done', '_statEventScriptableObject': '@asset:LevelDone' } } ] },
            { 'name': 'Shamrock1', 'active': false, 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.Trinket' }, { 'type': 'RememberTrinketCollection', 'fields': { '_itemId': 'shamrock1' } } ] },
            { 'name': 'Shamrock2', 'active': false, 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.Trinket' }, { 'type': 'RememberTrinketCollection', 'fields': { '_itemId': 'shamrock2' } } ] },
            { 'name': 'LetterL', 'components': [ { 'type': 'TriggerStatEvent', 'fields': { '_triggerType': 'CollectableCollected', '_statEventScriptableObject': '@asset:LuckyL' } } ] },
            { 'name': 'LetterU', 'components': [ { 'type': 'TriggerStatEvent', 'fields': { '_triggerType': 'CollectableCollected', '_statEventScriptableObject': '@asset:LuckyU' } } ] } ],
          'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ 'chapter_a' ] } },
            { 'name': 'Clover1Meta', 'path': 'Prefabs/LevelMeta/chapter_a/Clover1', 'type': 'LevelMeta', 'fields': { 'LevelInfo': { 'Scene': 'Clover1', 'NumberOfShamrocksInLevel': 2, 'IsMain': true } } },
            { 'name': 'LevelDone', 'type': 'LevelCompleteStatEventAsset' },
            { 'name': 'BruteDown', 'type': 'EnemyDefeatedStatEventAsset', 'fields': { 'StatEvent': { 'EnemyName': 'Brute', 'Count': 1 } } },
            { 'name': 'LuckyL', 'type': 'SequencedCollectibleStatEventAsset', 'fields': { 'SequencedStatEvent': { 'Type': 'Lucky', 'SequenceIdx': 0, 'Count': 1 } } },
            { 'name': 'LuckyU', 'type': 'SequencedCollectibleStatEventAsset', 'fields': { 'SequencedStatEvent': { 'Type': 'Lucky', 'SequenceIdx': 1, 'Count': 1 } } } ] }";

        private static SuperLuckyRecordManager StartRecords(SceneRun run, string scene = StatScene)
        {
            run.Scene("Stats", scene).Start("Stats").Frames(1);
            TypeRegistry.Resolve<IStorageManager>().Initialize();
            SuperLuckyRecordManager.Instance.Initialize();
            // Polls for at most 200 frames with 5 ms sleeps while the record manager is still
            // initializing. If it is still initializing at the limit, the loop gives up quietly
            // and the later stat assertions fail instead.
            for (int i = 0; i < 200 && SuperLuckyRecordManager.GetState() == InitializationState.Initializing; i++)
            {
                run.Frames(1);
                Thread.Sleep(5);
            }
            SuperLuckyRecordManager.Instance.SetActiveLevelContainer("Level1");
            return SuperLuckyRecordManager.Instance;
        }

        // J56: an imp killed by spikes (switched on after a moment) and a puzzle piece destroyed with its object score 100 and
        // 25, each shown in a fly-off where it was; the two scores and two defeats of the brute (its shared trigger) wait as
        // merged stat events until the checkpoint, then go into the level, region and global stats; a score posted before a
        // lost life is dropped with it.
        [Fact]
        public void StatEventsReachLevelRegionAndGlobalStatsAtTheCheckpoint()
        {
            SceneRun scene = new SceneRun();
            // Replace only inserts the extra objects if this text matches StatScene exactly. If
            // the Brute entry's wording changes, the scene loads without them.
            SuperLuckyRecordManager records = StartRecords(scene, StatScene.Replace("{ 'name': 'Brute'", @"{ 'name': 'Level', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Imp', 'position': [4, 0, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'UnityEngine.CapsuleCollider' }, { 'type': 'NPCElement' } ] },
                { 'name': 'Spikes', 'position': [4, 0, 0], 'active': false, 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [2, 2, 2] } },
                    { 'type': 'KillPlayerOnHit', 'fields': { 'DamageNPC': true } } ] },
                { 'name': 'Switch', 'components': [ { 'type': 'Melbetix.SuperLucky.Startup.ActivateObjectAfterDelay', 'fields': { 'ToSetActive': '@Spikes', 'DelayTime': 2 } } ] },
                { 'name': 'Puzzle', 'components': [ { 'type': 'PuzzleElement', 'fields': { '_id': 'gate', '_requiredPieces': [ 'a' ] } } ] },
                { 'name': 'Piece', 'position': [-4, 0, 0], 'components': [ { 'type': 'PuzzlePiece', 'fields': { 'PuzzleID': 'gate', 'ID': 'a', 'CollectScore': 25 } },
                    { 'type': 'DestroyAfterSeconds', 'fields': { 'Lifetime': 2 } } ] }, { 'name': 'Brute'").Replace("'assets': [ ", @"'prefabs': [ { 'name': 'Flyoff', 'path': 'Prefabs/UI/UIScoreFlyoff', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ],
              'assets': [ "));
            // RunStats belong to the current level's run and DiskStats to the profile. Score is
            // checked on disk and enemy defeats on the run.
            RecordStatManager.StatStorage run = records.CurrentLevelStatManager.RunStats, disk = records.ProfileStatManager.DiskStats;
            // These frames must outlast the Switch's DelayTime of 2 and the piece's Lifetime of 2,
            // so the imp is killed and the piece destroyed before the checks.
            scene.Frames(150);
            Assert.Null(SceneRun.Find("Imp"));
            // The texts are sorted ordinally, so "100 …" comes before "25 …" because '1' sorts
            // before '2'. The check therefore holds whichever fly-off spawned first.
            Assert.Equal(new[] { "100 (4.0, 0.0, 0.0)", "25 (-4.0, 0.0, 0.0)" }, Engine.LiveObjects().Where(go => go.name == "Flyoff(Clone)")
                .Select(go => go.GetComponent<TMPro.TextMeshPro>().text + " " + go.transform.position).OrderBy(text => text));
            SharedTrigger.Send("brute_down", null);
            SharedTrigger.Send("brute_down", null);
            // Both defeats are still held as pending stat events, so the run stat reads 0 until
            // the checkpoint.
            Assert.Equal(0f, run.GetStat("EnemyDefeated"));
            records.SaveCheckpoint();
            // 100 from the imp plus 25 from the puzzle piece gives 125.
            Assert.Equal(125, Score.CurrentScore);
            Assert.Equal(125f, disk.GetStat("Score.NoLevel.CurrentScore"));
            Assert.Equal(125f, disk.GetStat("Score.NoLevel.HighScore"));
            // The two defeats are counted under every key: level, region, enemy and the plain
            // total.
            Assert.Equal(2f, run.GetStat("EnemyDefeated.NoLevel.Brute"));
            Assert.Equal(2f, run.GetStat("EnemyDefeated.NoRegion.Brute"));
            Assert.Equal(2f, run.GetStat("EnemyDefeated.Brute"));
            Assert.Equal(2f, run.GetStat("EnemyDefeated"));

            // The 10 posted here is dropped with the lost life, so the disk score stays 125 rather
            // than 135.
            Score.IncrementScore(10);
            TypeRegistry.Resolve<IStatTracker>().OnLifeLost();
            records.SaveCheckpoint();
            Assert.Equal(125f, disk.GetStat("Score.NoLevel.CurrentScore"));
        }

        // J57: picking up a lucky letter posts its stat, which at the checkpoint fires an ItemCollected telemetry event
        // (logged with its values; two letters count one each); the Steam achievement handler made by GameConfiguration reports progress below 100
        // without unlocking, and unlocks at 100 and on a direct unlock (the unlock logged).
        [Fact]
        public void CollectedLetterFiresTelemetryAndAchievementsUnlockThroughTheHandler()
        {
            SceneRun run = new SceneRun();
            SuperLuckyRecordManager records = StartRecords(run);
            // FiredEvents keeps earlier events, so only those after this count belong to this
            // test.
            int fired = TelemetryClientManager.GetClientManager().FiredEvents.Count;
            foreach (string letter in new[] { "LetterL", "LetterU" })
            {
                SceneRun.Find(letter).transform.SendEvent(new Melbetix.SuperLucky.Gameplay.Pickups.FairyCollectable.FairyPickupCollectedEvent(default(Melbetix.SuperLucky.Gameplay.Pickups.PickupEffect)));
            }
            records.SaveCheckpoint();
            Assert.Equal(1f, records.ProfileStatManager.DiskStats.GetStat("SequencedCollectible.NoLevel.Lucky.0"));
            Assert.Equal(1f, records.ProfileStatManager.DiskStats.GetStat("SequencedCollectible.NoLevel.Lucky.1"));
            // One ItemCollected event per letter, two in all.
            Assert.Equal(2, System.Linq.Enumerable.Count(System.Linq.Enumerable.Skip(TelemetryClientManager.GetClientManager().FiredEvents, fired)));
            // The first new event comes from LetterL, whose SequenceIdx 0 is the "Lucky.0" item
            // type in the log check.
            var item = Assert.IsType<Melbetix.SuperLucky.Telemetry.TelemetryClientWrapper.ItemCollectedEvent>(System.Linq.Enumerable.ElementAt(TelemetryClientManager.GetClientManager().FiredEvents, fired));
            Assert.True(SceneRun.Logged("[Telemetry] ItemCollectedEvent"));
            Assert.True(SceneRun.Logged("\"_levelId\":\"Stats\",") && SceneRun.Logged("\"_itemType\":\"Lucky.0\""));

            IAchievementHandler achievements = TypeRegistry.Resolve<IAchievementHandler>();
            achievements.UpdateAchievementProgress("ACH_PRICERIGHT", 50);
            achievements.UpdateAchievementProgress("ACH_LUCKY", 100);
            achievements.UnlockAchievement("Foxhole");
            bool achieved;
            // GetAchievement returns true for a known id. Progress of 50 must leave it not
            // achieved.
            Assert.True(SteamUserStats.GetAchievement("ACH_PRICERIGHT", out achieved) && !achieved);
            Assert.True(SteamUserStats.GetAchievement("ACH_LUCKY", out achieved) && achieved);
            Assert.True(SteamUserStats.GetAchievement("Foxhole", out achieved) && achieved);

            // In Clover1, its shamrocks, collected one by one, bring chapter_a's clover achievement (the check the hub door runs)
            // from progress (one short of the region's two) to unlocked.
            records.SetActiveLevelContainer("Clover1");
            // Steam keys achievements by string, so the enum value goes through the table.
            string clovers = AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_CLOVERS_SKYWORLD);
            foreach (string shamrock in new[] { "Shamrock1", "Shamrock2" })
            {
                // The shamrocks start inactive and are switched on only now that the records are
                // up. The frame lets the activated object run before it is collected.
                SceneRun.Find(shamrock).SetActive(true);
                run.Frames(1);
                SceneRun.Get<Melbetix.SuperLucky.Gameplay.Trinkets.Trinket>(shamrock).TriggerCollect();
                HubDoorsManager.CheckForShamrockRegionAchievementComplete("chapter_a");
                Assert.True(SteamUserStats.GetAchievement(clovers, out achieved));
                // One shamrock is one short of the region's two, so only the second collection
                // unlocks.
                Assert.Equal(shamrock == "Shamrock2", achieved);
            }
            Assert.True(SceneRun.Logged("[Steam] SetAchievement " + clovers));

            // The level's end posts its stat; the save at the end of the level (as the ending coin makes) writes its time
            // into the level's stat, the level complete into its record and the profile's count of completed levels.
            float time = GameHook.Instance.CurrentTime;
            SharedTrigger.Send("level_done", null);
            records.SaveEndOfLevel();
            Assert.Equal(time, records.ProfileStatManager.DiskStats.GetStat("LevelComplete.NoLevel.LastTime"));
            // Only the presence of BestTime is checked, not its value.
            Assert.True(records.ProfileStatManager.DiskStats.Stats.ContainsKey("LevelComplete.NoLevel.BestTime"));
            Assert.True(records.GetLevelStats("Clover1").WasLevelComplete());
            Assert.Equal(1, records.ProfileStats.TotalLevelsCompleted.GetIntValue());
            Assert.DoesNotContain(Engine.Log, line => line.Contains("[Exception]"));
        }

        // J59: the DLC state manager on the setup finds the two Steam DLCs, reports them unlicensed as the store answers,
        // and licensed once Steam says one is installed; an app id the game does not know is logged; on the restricted
        // SKU the objects marked DestroyIfRestrictedSku go.
        [Fact]
        public void DlcPackagesAreFoundUnlicensedUntilInstalledAndRestrictedObjectsGo()
        {
            SceneRun scene = new SceneRun().Scene("Dlc", @"{ 'objects': [ { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration', 'fields': { 'IsRestrictedSKU': true } },
                { 'type': 'DownloadableContentStateManager' }, { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
              { 'name': 'StoreSign', 'components': [ { 'type': 'DestroyIfRestrictedSku' } ] }, { 'name': 'DlcDoor', 'components': [ { 'type': 'DestroyIfRestrictedSku' } ] },
              { 'name': 'Ground', 'components': [ ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }").Start("Dlc").Frames(2);
            // Two frames are enough for the restricted SKU to remove the marked objects while
            // unmarked ones stay.
            Assert.Null(SceneRun.Find("StoreSign"));
            Assert.Null(SceneRun.Find("DlcDoor"));
            Assert.NotNull(SceneRun.Find("Ground"));

            DownloadableContentStateManager dlc = DownloadableContentStateManager.Instance;
            int changes = 0;
            // Assigning, not adding, replaces any handler left by an earlier test, so changes
            // counts only this test's notifications.
            DownloadableContentStateManager.OnEntitlementsChanged = () => changes++;
            dlc.Initialize();
            dlc.RefreshEntitlements();
            // Steam has reported no DLC yet, so a refresh changes nothing.
            Assert.Equal(0, changes);
            SteamApps.SetDlcInstalled(new AppId_t(849930), false);
            SteamApps.SetDlcInstalled(new AppId_t(849931), false);
            // 123 matches no package, so it is only logged and does not add to changes.
            SteamApps.SetDlcInstalled(new AppId_t(123), false);
            dlc.RefreshEntitlements();
            // The two known DLCs each bring one change, even though both are reported not
            // installed.
            Assert.Equal(2, changes);
            Assert.False(dlc.IsUserEntitledToDlc(DownloadableContentStateManager.DlcPackageId.Dlc1));
            Assert.False(dlc.IsUserEntitledToDlc(DownloadableContentStateManager.DlcPackageId.Dlc2));
            Assert.True(SceneRun.Logged("Could not match package identifier for AppId: 123"));

            SteamApps.SetDlcInstalled(new AppId_t(849931), true);
            // No RefreshEntitlements call is made here. The frames alone must pick up the install
            // of 849931 as Dlc2, and changes still stays at 2.
            scene.Frames(2);
            Assert.False(dlc.IsUserEntitledToDlc(DownloadableContentStateManager.DlcPackageId.Dlc1));
            Assert.True(dlc.IsUserEntitledToDlc(DownloadableContentStateManager.DlcPackageId.Dlc2));
            Assert.Equal(2, changes);
        }

        // J57: picking up the carryable gem and bonking the crate (a bonk it has already sent is not sent again) fire
        // ObjectInteraction events naming their objects (the gem now held by the hands); the level's end fires a LevelEnd event with its exit status,
        // whether the game was paused in the level, and the lucky letters collected in it.
        [Fact]
        public void InteractionsAndTheLevelEndFireTheirTelemetryEvents()
        {
            SceneRun run = new SceneRun();
            SuperLuckyRecordManager records = StartRecords(run, StatScene.Replace("'objects': [ ", @"'objects': [
                { 'name': 'Hands', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Pickups.PickupController' } ] },
                { 'name': 'Gem', 'components': [ { 'type': 'LuckySharedTriggerable', 'fields': { '_role': 'Sender', '_stimulus': 'ProjectSpecific', 'LuckyStimulus': 'OnPickupCarryable' } } ] },
                { 'name': 'Crate', 'components': [ { 'type': 'LuckySharedTriggerable', 'fields': { '_role': 'Sender', '_stimulus': 'ProjectSpecific', 'LuckyStimulus': 'OnBonkInteraction' } } ] }, "));
            System.Collections.Generic.IList<object> fired = TelemetryClientManager.GetClientManager().FiredEvents;
            int before = fired.Count;
            SceneRun.Get<Melbetix.SuperLucky.Gameplay.Pickups.PickupController>("Hands").Pickup(SceneRun.Find("Gem").transform);
            var bonk = new Melbetix.SuperLucky.Interactions.BonkInteractionEvent(SceneRun.Find("Hands").transform);
            SceneRun.Find("Crate").transform.SendEvent(bonk);
            // The same bonk object sent a second time fires no second event, so three events are
            // expected in all.
            SceneRun.Find("Crate").transform.SendEvent(bonk);
            // One frame at time scale 0 is what marks a pause in the level. The scale is restored
            // so later frames advance.
            Time.timeScale = 0f;
            run.Frames(1);
            Time.timeScale = 1f;
            records.LevelStats.CollectItem("lucky_letter_u");
            GameConfiguration.Instance.SendLevelEnd("FoxHole Exit");

            object[] events = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(fired, before));
            // The pickup, the single bonk and the level end make three events.
            Assert.Equal(3, events.Length);
            Assert.Equal("Carryable Picked Up Interaction: ", Field(events[0], "_interactionType"));
            Assert.Equal("GO: Gem Parent GO: Hands", Field(events[0], "_objectID"));
            Assert.Equal("Bonk Interaction: ", Field(events[1], "_interactionType"));
            Assert.StartsWith("GO: Crate", (string)Field(events[1], "_objectID"));
            Assert.IsType<Melbetix.SuperLucky.Telemetry.TelemetryClientWrapper.LevelEndEvent>(events[2]);
            Assert.Equal("FoxHole Exit", Field(events[2], "_exitStatus"));
            Assert.Equal(true, Field(events[2], "_pauseHappened"));
            // Only the U slot is filled, from "lucky_letter_u"; the other slots stay underscores.
            Assert.Equal(" _ U _  _  _ ", Field(events[2], "_luckyLetters"));
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J59: on the full SKU the objects marked DestroyIfRestrictedSku stay; the store list marks the DLC tile it selects as
        // highlighted (UIStoreHighlightChanged) and not the other; asking for the store page to unlock the pirate costume
        // (Dlc2, which Steam lists but the user does not own) opens Steam's store overlay on Dlc2's app, while a costume with no DLC requirement (which it
        // checks for) opens nothing.
        [Fact]
        public void StorePageOpensOnTheOverlayForTheCostumesDlcAndRestrictedObjectsStayOnTheFullSku()
        {
            new SceneRun().Scene("Store", @"{ 'objects': [ { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'DownloadableContentStateManager' }, { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
              { 'name': 'StoreSign', 'components': [ { 'type': 'DestroyIfRestrictedSku' } ] },
              { 'name': 'StoreList', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': [ '@StoreList/Dlc1Tile', '@StoreList/Dlc2Tile' ] } } ],
                'children': [ { 'name': 'Dlc1Tile', 'components': [ { 'type': 'UIStoreHighlightChanged' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                  { 'name': 'Dlc2Tile', 'components': [ { 'type': 'UIStoreHighlightChanged' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } },
                { 'name': 'Pirate', 'path': 'Costumes/Pirate', 'type': 'Melbetix.SuperLucky.Player.PlayerCostume', 'fields': { 'DlcUnlockedRequirement': 'Dlc2' } },
                { 'name': 'Plain', 'path': 'Costumes/Plain', 'type': 'Melbetix.SuperLucky.Player.PlayerCostume' } ] }").Start("Store").Frames(2);
            Assert.NotNull(SceneRun.Find("StoreSign"));

            // Index 1 is Dlc2Tile, the second of ListObjects. The step lets the highlight change
            // apply before it is checked.
            SceneRun.Get<UIList>("StoreList").SetSelection(1);
            Engine.Step();

            Assert.True(UIStoreHighlightChanged.IsObjectHighlighted(SceneRun.Find("Dlc2Tile")));
            Assert.False(UIStoreHighlightChanged.IsObjectHighlighted(SceneRun.Find("Dlc1Tile")));

            DownloadableContentStateManager dlc = DownloadableContentStateManager.Instance;
            dlc.Initialize();
            SteamApps.SetDlcInstalled(new AppId_t(849931), false);
            dlc.RefreshEntitlements();
            // Earlier overlay requests stay in the list, so only those after this count.
            int requests = SteamFriends.StoreOverlayRequests.Count;
            // Plain goes first and has no DLC requirement. It must add no overlay request, only
            // the log line checked below, so Assert.Single sees Pirate's request alone.
            UnlockableContentManager.Instance.ShowStorePageToUnlock(Resources.Load<Melbetix.SuperLucky.Player.PlayerCostume>("Costumes/Plain"));
            UnlockableContentManager.Instance.ShowStorePageToUnlock(Resources.Load<Melbetix.SuperLucky.Player.PlayerCostume>("Costumes/Pirate"));
            // 849931 is the app id the DLC test marks installed to make Dlc2 licensed, so exactly
            // one overlay request, on that id, must come from the two calls.
            Assert.Equal(new AppId_t(849931), Assert.Single(System.Linq.Enumerable.Skip(SteamFriends.StoreOverlayRequests, requests)));
            Assert.True(SceneRun.Logged("Unable to resolve costume or invalid DLC requirement, returning"));
            // The DLC was reported not installed, so opening the store page leaves the user
            // unlicensed.
            Assert.False(dlc.IsUserEntitledToDlc(DownloadableContentStateManager.DlcPackageId.Dlc2));
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        /// <summary>
        /// GetField with Instance and NonPublic does not return private fields declared on a base
        /// type, so each type up the hierarchy is searched in turn. A name that no type declares
        /// gives null, and the assertion comparing against it then fails.
        /// </summary>
        private static object Field(object o, string name)
        {
            for (System.Type t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (f != null) return f.GetValue(o);
            }
            return null;
        }
    }
}
