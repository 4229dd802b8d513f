using System.Threading;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Storage;
using Melbetix.Unity.Config;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class CheckpointTests
    {
        // J13: with the records started (the Setup prefab) a checkpoint is marked; a resettable crate then moves and a
        // second resettable is broken; the level is loaded again, as after a death: the crate is back where the
        // checkpoint saw it, the broken one (whole at the checkpoint) is back, and the checkpoint position is kept.
        // (GameHook's own reload needs the boot's scene list and UI input, not wired here.)
        [Fact]
        public void DeathAfterCheckpointReloadsTheLevelWithResettablesAsAtTheCheckpoint()
        {
            const string scene = "{ 'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ] } ],"
                + " 'objects': ["
                + " { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam', '_flatScreenListener': '@Listener',"
                + "   '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera', 'DefaultFlatScreenCameraSettings': '@asset:Wide' } },"
                + "   { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ] },"
                + " { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },"
                + " { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },"
                + " { 'name': 'Crate', 'position': [3, 0, 0], 'components': [ { 'type': 'ResettablePositionAndRotation' } ] },"
                + " { 'name': 'Pot', 'position': [5, 0, 0], 'components': [ { 'type': 'Melbetix.SuperLucky._Old.Checkpoint.Resettable' } ] } ],"
                + " 'assets': [ { 'name': 'Wide', 'type': 'Melbetix.SuperLucky.Camera.FlatScreenCameraSettings', 'fields': { 'OffsetFromCharacter': 10 } },"
                + " { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }";
            var run = new SceneRun().Scene("Level1", scene).Start("Level1");
            TypeRegistry.Resolve<IStorageManager>().Initialize();
            SuperLuckyRecordManager.Instance.Initialize();
            for (int i = 0; i < 200 && SuperLuckyRecordManager.GetState() == InitializationState.Initializing; i++)
            {
                run.Frames(1);
                Thread.Sleep(5);
            }
            run.Frames(2);
            CheckpointManager.MarkCheckpoint(new Vector3(1, 0, 0));
            SceneRun.Find("Crate").transform.position = new Vector3(9, 0, 0);
            Object.Destroy(SceneRun.Find("Pot"));
            run.Frames(2);
            Assert.Null(SceneRun.Find("Pot"));

            UnityEngine.SceneManagement.SceneManager.LoadScene("Level1");
            run.Frames(3);
            Assert.Equal(new Vector3(3, 0, 0), SceneRun.Find("Crate").transform.position);
            Assert.NotNull(SceneRun.Find("Pot"));
            Assert.True(CheckpointManager.HasCheckpoint);
            Assert.Equal(new Vector3(1, 0, 0), CheckpointManager.CheckpointPosition);
        }

        // J13: the kill plane (SetYToDeathY) goes to the level's death height once the scenes are loaded; the death screen
        // (UIDeathScreen, hidden on its Awake) shows the lives from the profile stats, then on a life lost shows the old
        // count and after its delay the new one; hidden again, it fades and goes inactive.
        [Fact]
        public void KillPlaneGoesToDeathHeightAndDeathScreenCountsALifeLostThenHides()
        {
            const string scene = "{ 'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ] } ],"
                + " 'objects': [ { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings', 'fields': { '_deathY': -20 } } ] },"
                + " { 'name': 'KillPlane', 'position': [4, 0, 2], 'components': [ { 'type': 'Melbetix.SuperLucky.Startup.SetYToDeathY' } ] },"
                + " { 'name': 'Death', 'components': [ { 'type': 'UIDeathScreen', 'fields': { 'OldLifeText': '@Death/Old/TMPro.TextMeshPro',"
                + "   'NewLifeText': '@Death/New/TMPro.TextMeshPro', 'DefeatText': '@Death/Defeat', 'LivesAnimatorTriggerDelay': 0.2, 'FadeDuration': 0.1 } } ],"
                + "   'children': [ { 'name': 'Old', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] }, { 'name': 'New', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },"
                + "   { 'name': 'Defeat' } ] } ],"
                + " 'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }";
            var run = new SceneRun().Scene("Level1", scene).Start("Level1").Frames(2);
            Assert.Equal(new Vector3(4, -20, 2), SceneRun.Find("KillPlane").transform.position);
            TypeRegistry.Resolve<IStorageManager>().Initialize();
            SuperLuckyRecordManager.Instance.Initialize();
            for (int i = 0; i < 200 && SuperLuckyRecordManager.GetState() == InitializationState.Initializing; i++)
            {
                run.Frames(1);
                Thread.Sleep(5);
            }
            var death = SceneRun.Get<UIDeathScreen>("Death");
            Assert.False(death.gameObject.activeSelf);
            SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.SetValue(3);
            death.SetState(DeathScreenState.ShowingLives);
            run.Frames(2);
            Assert.True(death.gameObject.activeSelf);
            Assert.Equal("3", SceneRun.Get<TMPro.TextMeshPro>("Old").text);

            SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.SetValue(2);
            death.SetState(DeathScreenState.ShowingLivesLost);
            run.Frames(2);
            Assert.Equal("3", SceneRun.Get<TMPro.TextMeshPro>("Old").text);
            Assert.Equal("", SceneRun.Get<TMPro.TextMeshPro>("New").text);
            run.Frames(20);
            Assert.Equal("2", SceneRun.Get<TMPro.TextMeshPro>("New").text);
            Assert.False(SceneRun.Find("Defeat").activeSelf);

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
            Vector3 ground = player.LastGroundContactPosition;
            Assert.True(player.transform.position.y < ground.y - 1f);
            Assert.False(player.MovementEnabled || player.Input.InputEnabled);
            run.Frames(62);
            Assert.Equal(ground, player.transform.position);
            Assert.True(player.MovementEnabled && player.Input.InputEnabled);
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
