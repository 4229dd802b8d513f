/*
 * Builds small scenes from JSON through SceneRun, steps them a set number of frames and then
 * checks animator parameters, layers and states, object positions, the hierarchy and the engine
 * log. Each test chains Scene, Start and Frames to register a named scene, load it and advance it;
 * the returned run is kept so that later calls to Frames continue the same play. SceneRun.Find,
 * Get and Logged read the live result by object name or log text. Field values starting with '@'
 * point at objects, components or prefabs declared in the same JSON, so the checks hold only while
 * those names match.
 */
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class AnimationTests
    {
        // J50: a timed trigger moves the animator into a state whose behaviours set a bool, a random idle variation in
        // its range and turn a layer off; a behaviour left without its property name sets nothing; a periodic trigger
        // blinks the eyes' layer after its longest delay first.
        [Fact]
        public void StateBehavioursActWhenTheirStateIsEntered()
        {
            // The two 'layer': 1 states make up the Blink layer, and the rest sit on the base
            // layer. Wave's behaviour list names entries from 'assets' and one type,
            // TurnOffLayerOnStateEnter, directly. RandomDelay has equal MinValue and MaxValue, so
            // the Go trigger fires after exactly 0.5 s.
            SceneRun run = new SceneRun().Scene("Anim", @"{
              'objects': [
                { 'name': 'Frog', 'components': [
                  { 'type': 'UnityEngine.Animator', 'fields': { 'layers': ['Base Layer', 'Blink'], 'states': [
                    { 'name': 'Idle', 'transitions': [ { 'when': 'Go', 'to': 'Wave' } ] },
                    { 'name': 'Wave', 'behaviours': [ 'SetWaving', 'SetNothing', 'Vary', 'TurnOffLayerOnStateEnter' ] },
                    { 'name': 'Open', 'layer': 1, 'transitions': [ { 'when': 'Blink', 'to': 'Blinking' } ] }, { 'name': 'Blinking', 'layer': 1 } ] } },
                  { 'type': 'PeriodicAnimationTrigger', 'fields': { '_animator': '@Frog/UnityEngine.Animator', '_animationTrigger': 'Blink', '_minDelay': 0.3, '_maxDelay': 0.6, '_doubleBlinkChance': 0 } },
                  { 'type': 'Melbetix.Unity.Animator.DelayedAnimationTrigger',
                    'fields': { 'AnimationTrigger': 'Go', 'AnimationIntName': 'Mood', 'AnimationInt': 3, 'RandomDelay': { 'MinValue': 0.5, 'MaxValue': 0.5 } } } ] } ],
              'assets': [
                { 'name': 'SetWaving', 'type': 'Melbetix.SuperLucky.Animators.SetBoolOnStateEnter', 'fields': { '_property': 'Waving', '_value': true } },
                { 'name': 'Vary', 'type': 'Melbetix.Unity.Animation.RandomIdleVariation', 'fields': { 'min': 0.2, 'max': 0.4 } },
                { 'name': 'SetNothing', 'type': 'Melbetix.SuperLucky.Animators.SetBoolOnStateEnter', 'fields': { '_value': true } } ] }").Start("Anim").Frames(20);

            Animator animator = SceneRun.Get<Animator>("Frog");
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
            // Before Wave is entered, the Blink layer still has full weight; the check at 153
            // shows the weight dropping to 0 once TurnOffLayerOnStateEnter has run.
            Assert.Equal(1f, animator.GetLayerWeight(1));
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Open"));

            // The fixed 0.5 s delay has to end between frame 20 and frame 50, because Idle is
            // checked before this step and Wave after it.
            run.Frames(30);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
            // The delayed trigger sets the Mood integer from AnimationIntName and AnimationInt at
            // the same time as it fires Go.
            Assert.Equal(3, animator.GetInteger("Mood"));
            Assert.True(animator.GetBool("Waving"));
            // SetNothing sets _value but no _property, so it must not have set a bool under the
            // empty name.
            Assert.False(animator.GetBool(""));
            Assert.Equal(0f, animator.GetLayerWeight(1));
            // Vary's min 0.2 and max 0.4 bound the IdleVariation float it writes on entering Wave.
            Assert.InRange(animator.GetFloat("IdleVariation"), 0.2f, 0.4f);
            // The Blink layer has moved to Blinking although its weight is now 0, so layer weight
            // does not hold back that layer's transitions here.
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Blinking"));
        }
        // J51: the player walks into a perched bird, which flies up before the camera, hovers and settles on a free perch;
        // fish, a butterfly and a flock move about where they were put; a spawner keeps two flying bugs that take waypoints
        // around its anchor (one with no prefab, which it checks for, spawns none); an egg dropped from its nest breaks
        // on the ground, releases its chick and is gone once its shell fragments are.
        [Fact]
        public void AmbientLifeMovesAndAnEggReleasesItsBird()
        {
            // Ground's box is centred at y -0.5 with height 1, so its top is at y 0 and the player
            // starts just above it. LeftStickX at 1.0 from frame 5 for 30 frames walks the player
            // along +x toward the bird's 1-radius trigger at x 3. EmptyHive sets no Prefab, which
            // the check at 228 relies on.
            SceneRun run = new SceneRun().Scene("Ambient", @"{
              'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam',
                    '_flatScreenListener': '@Listener', '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera' } },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ],
                  'children': [ { 'name': 'FlatCam', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'VrCam' }, { 'name': 'Listener' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [60, 1, 60] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Bird', 'position': [3, 0.5, 0], 'components': [ { 'type': 'UnityEngine.SphereCollider', 'fields': { 'isTrigger': true, 'radius': 1.0 } },
                    { 'type': 'UnityEngine.Animator' }, { 'type': 'AmbientBird', 'fields': { 'MaxSpeed': 10, 'ClosingSpeed': 4, 'HoverDuration': 0.5 } } ] },
                { 'name': 'Fence', 'position': [-4, 2, 0], 'components': [ { 'type': 'UnlinkedBirdPerchPosition' } ] },
                { 'name': 'Fish', 'position': [10, 1, 10], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } }, { 'type': 'FishController' } ] },
                { 'name': 'Butterfly', 'position': [-10, 1, 10], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'ButterflyController' } ] },
                { 'name': 'Finch1', 'position': [20, 5, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'FlockingController' } ] },
                { 'name': 'Finch2', 'position': [22, 5, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'FlockingController' } ] },
                { 'name': 'Anchor', 'position': [0, 3, 15] },
                { 'name': 'Hive', 'position': [0, 3, 10], 'components': [ { 'type': 'FlyingBugSpawner', 'fields': { 'Prefab': '@prefab:Bug', 'MaximumToSpawn': 2,
                    'SpawnDelay': { 'MinValue': 0.1, 'MaxValue': 0.1 }, 'TargetAnchor': '@Anchor' } } ] },
                { 'name': 'EmptyHive', 'position': [5, 3, 10], 'components': [ { 'type': 'FlyingBugSpawner', 'fields': { 'SpawnDelay': { 'MinValue': 0.1, 'MaxValue': 0.1 } } } ] },
                { 'name': 'Nest', 'position': [-6, 3, -3], 'children': [ { 'name': 'Egg', 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.2 } },
                    { 'type': 'BreakableEgg', 'fields': { '_birdPrefab': '@prefab:Chick', '_brokenEggPrefab': '@prefab:Shell', '_solidEggToDestroy': '@Nest/Egg/Solid' } },
                    { 'type': 'OrphanMe' } ], 'children': [ { 'name': 'Solid' } ] } ] } ],
              'prefabs': [
                { 'name': 'Bug', 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'FlyingBugController', 'fields': { 'TargetSpeed': { 'MinValue': 3, 'MaxValue': 3 } } },
                    { 'type': 'FlyingBugSphericalWaypointController', 'fields': { 'WanderDistance': 2.0 } } ] },
                { 'name': 'Chick' }, { 'name': 'Shell', 'children': [ { 'name': 'Shard1', 'position': [0.1, 0, 0] }, { 'name': 'Shard2', 'position': [-0.1, 0, 0] } ] } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 30 } ] }").Start("Ambient").Frames(60);

            // By frame 60 the bird has left its start height of 0.5 and is still flying, since
            // IsMoving is true.
            Transform bird = SceneRun.Find("Bird").transform;
            Assert.True(bird.position.y > 1f);
            Assert.True(SceneRun.Get<Animator>("Bird").GetBool("IsMoving"));
            // Instantiated prefabs get the "(Clone)" suffix. The chick keeps the nest's x and z,
            // so the egg fell straight down to the ground before breaking.
            Assert.InRange(Vector3.Distance(SceneRun.Find("Chick(Clone)").transform.position, new Vector3(-6f, 0.45f, -3f)), 0f, 0.2f);
            // The shell stays active while its shards exist, and the egg's Solid child, named by
            // _solidEggToDestroy, has already been removed.
            Assert.True(SceneRun.Find("Shell(Clone)").activeSelf);
            Assert.Null(SceneRun.Find("Solid"));

            Transform fish = SceneRun.Find("Fish").transform, butterfly = SceneRun.Find("Butterfly").transform;
            Transform finch1 = SceneRun.Find("Finch1").transform, finch2 = SceneRun.Find("Finch2").transform;
            // These positions are taken before the further 240 frames so the NotEqual checks below
            // show that each creature moved.
            Vector3[] was = { fish.position, butterfly.position, finch1.position, finch2.position };
            run.Frames(240);
            // After 300 frames in all, the bird rests within 0.15 of the Fence perch at (-4, 2, 0)
            // and has stopped moving.
            Assert.InRange(Vector3.Distance(bird.position, new Vector3(-4f, 2f, 0f)), 0f, 0.15f);
            Assert.False(SceneRun.Get<Animator>("Bird").GetBool("IsMoving"));
            // The egg is gone only after its shell shards are, as the Shard1 check confirms.
            Assert.Null(SceneRun.Find("Egg"));
            Assert.Null(SceneRun.Find("Shard1"));

            Assert.NotEqual(was[0], fish.position);
            // The fish has moved yet stays within 1.8 of its start, and the butterfly stays within
            // 3.5 of its start.
            Assert.InRange(Vector3.Distance(fish.position, new Vector3(10, 1, 10)), 0f, 1.8f);
            Assert.NotEqual(was[1], butterfly.position);
            Assert.InRange(Vector3.Distance(butterfly.position, new Vector3(-10, 1, 10)), 0f, 3.5f);
            Assert.NotEqual(was[2], finch1.position);
            Assert.NotEqual(was[3], finch2.position);

            Transform hive = SceneRun.Find("Hive").transform;
            // Spawned bugs are parented to the Hive, and MaximumToSpawn caps them at 2.
            Assert.Equal(2, hive.childCount);
            foreach (Transform bug in hive)
            {
                Vector3 origin = bug.GetComponent<FlyingBugSphericalWaypointController>().OriginPosition;
                // Each bug's origin lies within 4.2 of the Anchor at (0, 3, 15). Its current
                // waypoint is within WanderDistance (2) of that origin, and the bug itself is
                // within 2.6 of it.
                Assert.InRange(Vector3.Distance(origin, new Vector3(0, 3, 15)), 0f, 4.2f);
                Assert.InRange(Vector3.Distance(bug.GetComponent<FlyingBugController>().CurrentWaypoint, origin), 0f, 2f);
                Assert.InRange(Vector3.Distance(bug.position, origin), 0f, 2.6f);
            }
            Assert.Equal(0, SceneRun.Find("EmptyHive").transform.childCount);
            // No exception was logged, which covers the spawner without a prefab as well as the
            // other components.
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
