using System.Linq;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class PuzzleTests
    {
        const string Box = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [1, 1, 1] } }";

        // The game's configuration and level settings, and the player on a floor: body, capsule, input manager and controller (Action3 is its tail swipe).
        const string Player = @"{ 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
            { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
            { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }";

        // J36: the player's tail swipe turns the rotating cube by its degrees and sets the spinner spinning; a second swipe
        // beyond the spinner's maximum triggers only bounces it; a ball hitting a spawner breaks it into its prefabs and
        // primes the socket it rolls through until it leaves.
        [Fact]
        public void SwipesAndBallsTurnSpinAndBreakThings()
        {
            SceneRun run = new SceneRun().Scene("Swipe", @"{ 'objects': [ " + Player + @",
                { 'name': 'Cube', 'position': [1, 0.5, 0], 'components': [ " + Box + @", { 'type': 'RotateOnTailSwipe', 'fields': { 'DegreesToRotate': 90 } } ] },
                { 'name': 'Spinner', 'position': [-1, 0.5, 0], 'components': [ " + Box + @", { 'type': 'SpinOnTailSwipe', 'fields': { 'MaximumTriggers': 1, 'SpinSpeed': 360, 'SpinSpeedReductionPerSecond': 720, 'SpinSpeedReductionDelay': 0.25 } } ] },
                { 'name': 'Ball', 'position': [10, 0.5, 0], 'components': [ { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [0, 0, 6] } }, { 'type': 'BallEventEmitter', 'fields': { 'AllowCollectablePickups': false } } ] },
                { 'name': 'Socket', 'position': [10, 0.5, 6], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, { 'type': 'PrimeOnBallHitEvent' } ] },
                { 'name': 'Pot', 'position': [10, 0.5, 3], 'components': [ " + Box + @",
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Spawners.SpawnPrefabsOnTrigger', 'fields': { 'ToSpawnPrefab': '@prefab:Gem', 'PrefabSpawnCount': 3, 'DisappearEffect': '' } } ] } ],
              'prefabs': [ { 'name': 'Gem', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } } ] } ],
              'input': [ { 'frame': 5, 'press': 'Action3' }, { 'frame': 60, 'press': 'Action3' } ] }").Start("Swipe").Frames(30);

            Assert.Equal(90f, SceneRun.Find("Cube").transform.eulerAngles.y, 1);
            float spun = SceneRun.Find("Spinner").transform.eulerAngles.y;
            Assert.InRange(spun, 100f, 170f);
            Assert.Null(SceneRun.Find("Pot"));
            Assert.Equal(3, Engine.LiveObjects().Count(go => go.name.StartsWith("Gem")));
            run.Frames(25);
            spun = SceneRun.Find("Spinner").transform.eulerAngles.y;
            Assert.InRange(spun, 170f, 185f);
            Assert.True(SceneRun.Get<PrimeOnBallHitEvent>("Socket").Primed);
            run.Frames(35);
            Assert.Equal(180f, SceneRun.Find("Cube").transform.eulerAngles.y, 1);
            Assert.Equal(spun, SceneRun.Find("Spinner").transform.eulerAngles.y, 0);
            Assert.False(SceneRun.Get<PrimeOnBallHitEvent>("Socket").Primed);
        }
    }
}
