/*
 * Builds one scene with a player, a marker that tracks the player and a disabled pickup spawner,
 * then checks the spawned coins and the tracking at two points in time. A starter object switches
 * the spawner on, and its pickup data asks for three small-reward coin swooshes. The receiver on
 * the player turns the resulting event into clones of the Coin prefab. Both Frames calls advance
 * the same run, so the second checks see the state the first one left.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class SharedClassesTests
    {
        // The player moves with scheduled input; a first-commit reader of PlayerController.Instance follows it; a pickup
        // spawner sends a SpawnCoinEvent to the player, and the first-commit Element SpawnCoinReceiver on it spawns the coins.
        [Fact]
        public void ElementReceivesEventAndReaderFollowsPlayer()
        {
            // Spawner starts inactive so that its on-enable spawn happens only when Starter
            // enables it; the stick input starts at frame 10 and lasts 60 frames, so it is still
            // held during both Frames calls.
            SceneRun run = new SceneRun().Scene("Coins", @"{
              'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [
                    'Melbetix.SuperLucky.Global.EntityManager', 'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager' ] } } ] },
                { 'name': 'Level', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [100, 1, 100] } } ] },
                { 'name': 'Lucky', 'tag': 'Player', 'components': [
                    { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'center': [0, 1, 0] } },
                    { 'type': 'PlayerInputManager' },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' },
                    { 'type': 'SpawnCoinReceiver', 'fields': { '_smallReward': '@prefab:Coin' } } ] },
                { 'name': 'Marker', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Context.SetPositionToPlayer' } ] },
                { 'name': 'Spawner', 'position': [3, 0, 0], 'active': false, 'components': [
                    { 'type': 'SuperLucky.Gameplay.Pickups.SpawnPickupOnEnable', 'fields': { '_pickupSpawnData': '@asset:Swoosh' } } ] },
                { 'name': 'Starter', 'components': [ { 'type': 'EnableOnStart', 'fields': { '_targetObject': '@Spawner' } } ] } ],
              'prefabs': [ { 'name': 'Coin' } ],
              'assets': [ { 'name': 'Swoosh', 'type': 'Melbetix.SuperLucky.Gameplay.Pickups.PickupSpawnData',
                            'fields': { '_spawnType': 'CoinSwoosh', '_coinSwooshRewardType': 'Small', '_spawnCount': 3 } } ],
              'input': [ { 'frame': 10, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 60 } ] }").Start("Coins").Frames(40);

            // Three clones at the spawner's x of 3 match the asset's spawn count of 3; only
            // objects named Coin(Clone) at that x are counted.
            Assert.Equal(3, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Coin(Clone)" && t.position.x == 3f));
            float x = SceneRun.Find("Lucky").transform.position.x;
            Assert.True(x > 1f);
            // Marker must equal the player's x to three decimals, so it has caught up with the
            // player by the end of the run.
            Assert.Equal(x, SceneRun.Find("Marker").transform.position.x, 3);

            run.Frames(50);
            // Fifty more frames with the stick still held must add more than 2 units, so the
            // player keeps moving after the first check.
            Assert.True(SceneRun.Find("Lucky").transform.position.x > x + 2f);
            Assert.Equal(SceneRun.Find("Lucky").transform.position.x, SceneRun.Find("Marker").transform.position.x, 3);
        }
    }
}
