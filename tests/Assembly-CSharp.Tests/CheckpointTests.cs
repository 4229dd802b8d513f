/*
 * Three xunit tests that each build scenes from JSON-like descriptions through SceneRun, start
 * one, advance a set number of frames, and then assert on what the frames produced. Each
 * description lists the objects to place, the prefabs and assets to provide, and optionally
 * scripted input keyed by frame number. Results are read back through SceneRun.Get/Find and
 * through static or singleton state (CheckpointManager, SuperLuckyRecordManager.Instance,
 * TypeRegistry). That state persists between calls, so each assert depends on how many frames ran
 * before it.
 */
using System.Threading;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Storage;
using Melbetix.Unity.Config;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    /// <summary>
    /// Every test builds its own SceneRun, and all timing is expressed as frame counts passed to
    /// Frames.
    /// </summary>
    public class CheckpointTests
    {
        // J13: on the title the profile button signs in and the records load; the player walks into the door, and the
        // game hook (kept in the Setup) loads the level, marking the checkpoint half a second in, where the walking player
        // is by then, and the drifting crate's place. The player walks on into thorns and dies: how it died is recorded,
        // the death screen shows the defeat, and the level reloads as a life lost, the player at the checkpoint (between
        // its start and the thorns), the crate back where the checkpoint saw it.
        [Fact]
        public void DeathAfterCheckpointReloadsTheLevelAsALifeLostWithPlayerAndResettablesAtTheCheckpoint()
        {
            // The player fragment ends in a comma so it can be spliced ahead of further objects,
            // and both Title and Level1 include it. Ground is 1 high centred at y -0.5, so its top
            // is at y 0. The capsule has height 1 and centre 0.5, so its bottom sits 0.05 above
            // that ground.
            const string player = " { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },"
                + " { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },"
                + "   { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } }, { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' },"
                + "   { 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': 3, 'MaxHealth': 3 } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },";
            // Title script: Space at frame 90 signs in, then LeftStickX at 1.0 for 200 frames from
            // frame 200 walks the player into the Door trigger at x 2, which loads Level1.
            // Level1's crate has no gravity and a z velocity of 1, so it drifts about one unit per
            // second. The Thorns trigger sits at x 8, ahead of the walking player. The Rig,
            // FlatCam, VrCam and Listener objects fill the CameraManager fields.
            var run = new SceneRun().Scene("Title", "{ 'scenes': ['Title', 'Level1'], 'objects': [" + player
                + " { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },"
                + " { 'name': 'Dlc', 'components': [ { 'type': 'Melbetix.SuperLucky.DownloadableContent.DownloadableContentStateManager' } ] },"
                + " { 'name': 'Title', 'components': [ { 'type': 'Melbetix.SuperLucky.UserManagement.TitleScreen', 'fields': { '_menuLists': ['@NoProfile', '@NewProfile'] } } ] },"
                + " { 'name': 'NoProfile', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': ['@NoProfile/SignIn'] } } ],"
                + "   'children': [ { 'name': 'SignIn', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiShowProfileSelectorOnClick' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] } ] },"
                + " { 'name': 'NewProfile' }, { 'name': 'Door', 'position': [2, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },"
                + "   { 'type': 'TriggerLoadLevel', 'fields': { 'LoadLevelNamed': 'Level1' } } ] } ],"
                + " 'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.UserManagement.Placeholder.PlaceholderUserManager',"
                + "   'Melbetix.SuperLucky.Storage.Steam.SteamStorageManager', 'Melbetix.SuperLucky.WorldMap.WorldMapManager', 'Melbetix.SuperLucky.StatTracking.StatTracker' ] } },"
                + "   { 'type': 'SuperLuckyRecordManager' }, { 'type': 'GameHook' } ], 'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] },"
                + " { 'name': 'Death', 'path': 'Prefabs/UI/UIDeathScreen', 'components': [ { 'type': 'UIDeathScreen', 'fields': { 'OldLifeText': '@Death/Old/TMPro.TextMeshPro',"
                + "   'NewLifeText': '@Death/New/TMPro.TextMeshPro', 'DefeatText': '@Death/Defeat', 'FadeDuration': 0.1 } } ],"
                + "   'children': [ { 'name': 'Old', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] }, { 'name': 'New', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] }, { 'name': 'Defeat' } ] } ],"
                + " 'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ],"
                + " 'input': [ { 'frame': 90, 'key': 'Space' }, { 'frame': 200, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 200 } ] }")
                .Scene("Level1", "{ 'objects': [" + player + " { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },"
                + " { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam', '_flatScreenListener': '@Listener',"
                + "   '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera', 'DefaultFlatScreenCameraSettings': '@asset:Wide' } },"
                + "   { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ] },"
                + " { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },"
                + " { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },"
                + " { 'name': 'Crate', 'position': [-3, 0.5, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [0, 0, 1] } },"
                + "   { 'type': 'ResettablePositionAndRotation' } ] },"
                + " { 'name': 'Thorns', 'position': [8, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [0.5, 1, 4] } },"
                + "   { 'type': 'KillPlayerOnHit', 'fields': { 'DamageType': 'Squished', 'DeathType': 'Fall' } } ] } ],"
                + " 'assets': [ { 'name': 'Wide', 'type': 'Melbetix.SuperLucky.Camera.FlatScreenCameraSettings', 'fields': { 'OffsetFromCharacter': 10 } } ] }")
                .Start("Title").Frames(480);

            // After 480 frames the walk has carried the player into the thorns.
            var died = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            Assert.True(died.IsDead);
            // The two recorded values must match the Thorns' KillPlayerOnHit fields, Squished and
            // Fall.
            Assert.Equal(Melbetix.SuperLucky.Interactions.DamageType.Squished, CheckpointManager.LastDamageType);
            Assert.Equal(Melbetix.SuperLucky.Interactions.DeathType.Fall, CheckpointManager.LastDeathType);
            Assert.Equal(DeathScreenState.ShowingDefeat, SceneRun.Get<UIDeathScreen>("Death(Clone)").State);
            // A z above 3 shows the crate has drifted for more than three seconds, well past where
            // the checkpoint saw it.
            Assert.True(SceneRun.Find("Crate").transform.position.z > 3f);
            // These further frames give the death screen and the level reload time to run.
            run.Frames(160);
            // The Player is looked up again because the reload replaces the scene's objects.
            var back = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            Assert.False(back.IsDead);
            // Exact equality: the player is placed on the stored checkpoint position, not merely
            // near it.
            Assert.Equal(CheckpointManager.CheckpointPosition, back.transform.position);
            Assert.InRange(back.transform.position.x, 2f, 5f);
            // The checkpoint is marked half a second in, when the crate's z is about 0.5; this
            // range brackets that value.
            Assert.InRange(SceneRun.Find("Crate").transform.position.z, 0.3f, 1.2f);
            // Checked across the whole run, both scene loads included.
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J13: the kill plane (SetYToDeathY) goes to the level's death height once the scenes are loaded; the death screen
        // (UIDeathScreen, hidden on its Awake) shows the lives from the profile stats, then on a life lost shows the old
        // count and after its delay the new one; hidden again, it fades and goes inactive.
        [Fact]
        public void KillPlaneGoesToDeathHeightAndDeathScreenCountsALifeLostThenHides()
        {
            // Only the Setup prefab and a LevelSettings with _deathY -20 are needed; the KillPlane
            // starts at (4, 0, 2).
            const string scene = "{ 'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ] } ],"
                + " 'objects': [ { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings', 'fields': { '_deathY': -20 } } ] },"
                + " { 'name': 'KillPlane', 'position': [4, 0, 2], 'components': [ { 'type': 'Melbetix.SuperLucky.Startup.SetYToDeathY' } ] },"
                + " { 'name': 'Death', 'components': [ { 'type': 'UIDeathScreen', 'fields': { 'OldLifeText': '@Death/Old/TMPro.TextMeshPro',"
                + "   'NewLifeText': '@Death/New/TMPro.TextMeshPro', 'DefeatText': '@Death/Defeat', 'LivesAnimatorTriggerDelay': 0.2, 'FadeDuration': 0.1 } } ],"
                + "   'children': [ { 'name': 'Old', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] }, { 'name': 'New', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },"
                + "   { 'name': 'Defeat' } ] } ],"
                + " 'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }";
            var run = new SceneRun().Scene("Level1", scene).Start("Level1").Frames(2);
            // Only y changes to the death height; x 4 and z 2 are kept.
            Assert.Equal(new Vector3(4, -20, 2), SceneRun.Find("KillPlane").transform.position);
            // The storage manager is initialized before the record manager.
            TypeRegistry.Resolve<IStorageManager>().Initialize();
            SuperLuckyRecordManager.Instance.Initialize();
            // Waits for asynchronous initialization for at most 200 frames and stops as soon as
            // the state leaves Initializing. Success is not asserted here.
            for (int i = 0; i < 200 && SuperLuckyRecordManager.GetState() == InitializationState.Initializing; i++)
            {
                run.Frames(1);
                // The sleep gives background work wall-clock time between frames.
                Thread.Sleep(5);
            }
            var death = SceneRun.Get<UIDeathScreen>("Death");
            // UIDeathScreen hides its object on Awake, before any state is set.
            Assert.False(death.gameObject.activeSelf);
            // Lives are set before the state change so ShowingLives displays 3.
            SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.SetValue(3);
            death.SetState(DeathScreenState.ShowingLives);
            run.Frames(2);
            Assert.True(death.gameObject.activeSelf);
            Assert.Equal("3", SceneRun.Get<TMPro.TextMeshPro>("Old").text);

            // Lowering lives to 2 before ShowingLivesLost lets the screen show the old 3 first and
            // the new 2 after.
            SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.SetValue(2);
            death.SetState(DeathScreenState.ShowingLivesLost);
            run.Frames(2);
            Assert.Equal("3", SceneRun.Get<TMPro.TextMeshPro>("Old").text);
            // New stays empty until LivesAnimatorTriggerDelay (0.2) has passed.
            Assert.Equal("", SceneRun.Get<TMPro.TextMeshPro>("New").text);
            // The test relies on these 20 frames covering the 0.2 delay.
            run.Frames(20);
            Assert.Equal("2", SceneRun.Get<TMPro.TextMeshPro>("New").text);
            // A life lost shows counts only; Defeat stays off.
            Assert.False(SceneRun.Find("Defeat").activeSelf);

            // Hiding fades over FadeDuration 0.1 and then deactivates the object.
            death.SetState(DeathScreenState.Hidden);
            run.Frames(20);
            Assert.False(death.gameObject.activeSelf);
        }

        // J13: a player that walks off a ledge, double jumps and falls into the hole, then presses jump again with no
        // ground below, is taken out of play by TeleportPlayerToSafety (input and movement off) and after a second
        // warped back to its last ground contact, in play again.
        [Fact]
        public void PlayerFallingIntoAHoleAfterADoubleJumpIsTeleportedBackToSafety()
        {
            // The ledge is 4 wide and centred on the origin, so its edge is at x 2. The stick
            // pushes right for frames 5 to 24, Action1 at frame 10 jumps, and at 25 the airborne
            // press is the double jump. The press at 130 comes with no ground below, and the run
            // stops at frame 133, just after it.
            var run = new SceneRun().Scene("Hole", "{ 'objects': ["
                + " { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },"
                + " { 'name': 'Ledge', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 1, 4] } } ] },"
                + " { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },"
                + "   { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },"
                + "   { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ],"
                + "   'children': [ { 'name': 'Visual', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController' } ] } ] },"
                + " { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam',"
                + "   '_flatScreenListener': '@Listener', '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera', 'DefaultFlatScreenCameraSettings': '@asset:Wide' } },"
                + "   { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ] },"
                + " { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },"
                + " { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },"
                + " { 'name': 'Safety', 'components': [ { 'type': 'TeleportPlayerToSafety' } ] } ],"
                + " 'assets': [ { 'name': 'Wide', 'type': 'Melbetix.SuperLucky.Camera.FlatScreenCameraSettings', 'fields': { 'OffsetFromCharacter': 10 } },"
                + "   { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ],"
                + " 'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 20 }, { 'frame': 10, 'press': 'Action1' },"
                + "   { 'frame': 25, 'press': 'Action1' }, { 'frame': 130, 'press': 'Action1' } ] }").Start("Hole").Frames(133);
            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            Assert.True(player.DoubleJumpUsed);
            // Saved now so it can be compared with the warp target once the second has passed.
            Vector3 ground = player.LastGroundContactPosition;
            Assert.True(player.transform.position.y < ground.y - 1f);
            // Both must be off while TeleportPlayerToSafety holds the player out of play.
            Assert.False(player.MovementEnabled || player.Input.InputEnabled);
            // These 62 frames cover the one-second wait before the warp.
            run.Frames(62);
            // Exact equality: the warp lands on the stored contact point itself.
            Assert.Equal(ground, player.transform.position);
            Assert.True(player.MovementEnabled && player.Input.InputEnabled);
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
