using System;
using System.Linq;
using System.Threading;
using Melbetix.Core.Pool;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Triggerable;
using Melbetix.SuperLucky.Utilities;
using Melbetix.Unity.Config;
using Melbetix.Unity.Events;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class CoreTests
    {
        // J16: a named trigger reaches every listener through GlobalEvents; a local_ trigger only the LocalEvents that
        // the sender's RelaySharedTrigger points at; a nameless one nothing; an application event sent from another
        // thread arrives on the main thread at the next frame.
        [Fact]
        public void EventsAndSharedTriggersReachTheirHandlers()
        {
            SceneRun run = new SceneRun().Scene("Events", @"{
              'objects': [
                { 'name': 'CrateA', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'smash' } } ] },
                { 'name': 'CrateB', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'smash' } } ] },
                { 'name': 'Box', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'local_pop' } } ] },
                { 'name': 'Other', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'local_pop' } } ] },
                { 'name': 'Lever', 'components': [ { 'type': 'RelaySharedTrigger', 'fields': { 'Target': '@Box' } },
                                                   { 'type': 'SendTrigger', 'fields': { 'TriggerToSend': 'local_pop' } } ] } ] }")
                .Start("Events").Frames(2);

            SharedTrigger.Send("", null);
            SceneRun.Get<SendTrigger>("Lever").SendTheTrigger();
            run.Frames(1);
            Assert.NotNull(SceneRun.Find("CrateA"));
            Assert.Null(SceneRun.Find("Box"));
            Assert.NotNull(SceneRun.Find("Other"));

            SharedTrigger.Send("smash", null);
            string received = null;
            ApplicationEvents.Node.RegisterEventHandler<string>(s => received = s + "@" + Thread.CurrentThread.ManagedThreadId);
            var worker = new Thread(() => ApplicationEvents.SendEventThreadSafe("saved"));
            worker.Start();
            worker.Join();
            Assert.Null(received);
            run.Frames(1);
            Assert.Null(SceneRun.Find("CrateA"));
            Assert.Null(SceneRun.Find("CrateB"));
            Assert.Equal("saved@" + Thread.CurrentThread.ManagedThreadId, received);
        }

        // J16: what is sent on an object's LocalEvents reaches its handler: the hands picking up the gem send a
        // PickupInteractionEvent on the gem's LocalEvents, whose LuckySharedTriggerable sends 'gem_taken' (the door goes);
        // the boss marker sends a BossNextStageEvent on GlobalEvents as it is destroyed.
        [Fact]
        public void LocalAndGlobalEventsReachTheirHandlers()
        {
            SceneRun run = new SceneRun().Scene("Sent", @"{
              'objects': [
                { 'name': 'Hands', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Pickups.PickupController' } ] },
                { 'name': 'Gem', 'components': [ { 'type': 'LuckySharedTriggerable', 'fields': { '_role': 'Sender', '_stimulus': 'ProjectSpecific',
                    'LuckyStimulus': 'OnPickupCarryable', '_sendTrigger': 'gem_taken' } } ] },
                { 'name': 'Door', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'gem_taken' } } ] },
                { 'name': 'Marker', 'components': [ { 'type': 'EmitBossNextStageEventOnDestroy', 'fields': { 'BossName': 'Swamp' } } ] } ] }")
                .Start("Sent").Frames(2);

            BossNextStageEvent stage = null;
            GlobalEvents.Node.RegisterEventHandler<BossNextStageEvent>(e => stage = e);
            SceneRun.Get<Melbetix.SuperLucky.Gameplay.Pickups.PickupController>("Hands").Pickup(SceneRun.Find("Gem").transform);
            UnityEngine.Object.Destroy(SceneRun.Find("Marker"));
            run.Frames(2);
            Assert.Null(SceneRun.Find("Door"));
            Assert.True(stage != null && stage.Is("swamp"));
        }

        // J17: a trigger runs down a chain: the crate destroyed by 'smash' sends 'crate_gone' as it goes, which destroys the
        // plank, whose 'plank_gone' destroys the beam in the same pass; a relay turns 'crate_gone' into 'relay_out', and the
        // gate opens the door only once it has both 'relay_out' and 'bell'; a receiver of 'open' logs its string.
        [Fact]
        public void TriggerChainCarriesToItsEnd()
        {
            SceneRun run = new SceneRun().Scene("Chain", @"{
              'objects': [
                { 'name': 'Crate', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'smash' } },
                                                   { 'type': 'SendSharedTriggerOnDestroy', 'fields': { '_trigger': 'crate_gone' } } ] },
                { 'name': 'Plank', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'crate_gone' } },
                                                   { 'type': 'SendSharedTriggerOnDestroy', 'fields': { '_trigger': 'plank_gone' } } ] },
                { 'name': 'Beam', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'plank_gone' } } ] },
                { 'name': 'Relay', 'components': [ { 'type': 'ReceiveTriggerSendTrigger', 'fields': { '_receiveTriggers': ['crate_gone'], '_sendTrigger': 'relay_out' } } ] },
                { 'name': 'Gate', 'components': [ { 'type': 'SendTriggerOnAllTriggersReceived',
                                                    'fields': { '_triggerToSend': 'open', '_allSharedTriggersReceived': ['relay_out', 'bell'] } } ] },
                { 'name': 'Door', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'open' } } ] },
                { 'name': 'Log', 'components': [ { 'type': 'Melbetix.Unity.Events.SharedTriggerable',
                                                   'fields': { '_role': 'Receiver', '_receiveTrigger': 'open', '_reaction': 'LogString', '_debugStringToLog': 'gate is open' } } ] } ] }")
                .Start("Chain").Frames(2);

            SharedTrigger.Send("smash", null);
            run.Frames(2);
            Assert.Null(SceneRun.Find("Crate"));
            Assert.Null(SceneRun.Find("Plank"));
            Assert.Null(SceneRun.Find("Beam"));
            Assert.NotNull(SceneRun.Find("Door"));

            SharedTrigger.Send("bell", null);
            run.Frames(1);
            Assert.Null(SceneRun.Find("Door"));
            Assert.True(SceneRun.Logged("gate is open"));
        }

        // J17: the player stepping into trigger volumes sets them off: the lamp is lit while the player is inside, the
        // plate sends 'smash' to the crate; a crab (not the player) on the plate sets off nothing. Two clockwork
        // platforms tick on a 0.5 s clock, one turning on every tick, one on every second; one naming a clock nobody placed gets one made, ticking
        // every second (the default).
        [Fact]
        public void PlayerTriggersAndClockworkTicks()
        {
            const string box = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [1, 1, 1], 'isTrigger': true } }";
            const string body = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [1, 1, 1] } }, { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }";
            const string platform = "'type': 'ClockworkPlatform', 'fields': { 'RotationPerMajorTick': 90, 'RotationDuration': 0.2, 'RotationAxis': [0, 1, 0], ";
            SceneRun run = new SceneRun().Scene("Walk", @"{
              'objects': [
                { 'name': 'Lamp' },
                { 'name': 'Zone', 'position': [2, 0, 0], 'components': [ " + box + @", { 'type': 'ToggleOnPlayerPresence', 'fields': { 'ToActivate': '@Lamp' } } ] },
                { 'name': 'Plate', 'position': [6, 0, 0], 'components': [ " + box + @", { 'type': 'SendTriggerOnPlayerTrigger', 'fields': { 'TriggerToSend': 'smash' } } ] },
                { 'name': 'Crate', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'smash' } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [-5, 0, 0], 'components': [ " + body + @", { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Crab', 'tag': 'Enemy', 'position': [-9, 0, 0], 'components': [ " + body + @" ] },
                { 'name': 'Clock', 'components': [ { 'type': 'ClockworkTimeController', 'fields': { 'ClockName': 'gears', 'TickInterval': 0.5 } } ] },
                { 'name': 'Fast', 'components': [ { " + platform + @"'ClockName': 'gears' } } ] },
                { 'name': 'Slow', 'components': [ { " + platform + @"'ClockName': 'gears', 'ActionInterval': 2 } } ] },
                { 'name': 'Other', 'components': [ { " + platform + @"'ClockName': 'springs' } } ] } ] }")
                .Start("Walk").Frames(20);

            Assert.False(SceneRun.Find("Lamp").activeSelf);
            SceneRun.Find("Crab").transform.position = new Vector3(6, 0, 0);
            SceneRun.Find("Player").transform.position = new Vector3(2, 0, 0);
            run.Frames(2);
            Assert.True(SceneRun.Find("Lamp").activeSelf);
            Assert.NotNull(SceneRun.Find("Crate"));
            SceneRun.Find("Player").transform.position = new Vector3(6, 0, 0);
            run.Frames(23);
            Assert.False(SceneRun.Find("Lamp").activeSelf);
            Assert.Null(SceneRun.Find("Crate"));
            Assert.Equal(90f, SceneRun.Find("Fast").transform.eulerAngles.y, 0);
            Assert.Equal(0f, SceneRun.Find("Other").transform.eulerAngles.y, 0);
            run.Frames(30);
            Assert.Equal(180f, SceneRun.Find("Fast").transform.eulerAngles.y, 0);
            Assert.Equal(90f, SceneRun.Find("Slow").transform.eulerAngles.y, 0);
            Assert.Equal(90f, SceneRun.Find("Other").transform.eulerAngles.y, 0);
        }

        // J19: a tween, a delayed action, a static coroutine and a single piece of delayed work all finish on time;
        // a tween whose component is gone stops without calling back.
        [Fact]
        public void TweensAndDelayedWorkFinishOnTime()
        {
            SceneRun run = new SceneRun().Scene("Timed", @"{
              'objects': [ { 'name': 'Ball' }, { 'name': 'Ghost', 'components': [ { 'type': 'UnityEngine.BoxCollider' } ] }, { 'name': 'Timer', 'components': [ { 'type': 'ToggleOnPlayerPresence' } ] } ] }")
                .Start("Timed").Frames(1);

            Transform ball = SceneRun.Find("Ball").transform;
            bool tweened = false, delayed = false, coroutine = false, worked = false, ghostCalled = false;
            GenericTween.MoveTo(ball, new Vector3(4, 0, 0), 0.5f).OnComplete = () => tweened = true;
            GenericTween.Create(SceneRun.Get<BoxCollider>("Ghost"), r => ghostCalled = true, 0.5f);
            UnityEngine.Object.DestroyImmediate(SceneRun.Get<BoxCollider>("Ghost"));
            SceneRun.Get<ToggleOnPlayerPresence>("Timer").DelayAction(() => delayed = true, 0.5f);
            StaticCoroutine.Do(() => coroutine = true, 0.5f);
            DelayedWork.AddSingle(new DelayedWorkAction(ball, () => worked = true));
            run.Frames(1);
            Assert.True(worked);
            Assert.False(ghostCalled);
            run.Frames(25);
            Assert.False(tweened || delayed || coroutine);
            Assert.InRange(ball.position.x, 1f, 3.9f);
            run.Frames(10);
            Assert.True(tweened && delayed && coroutine);
            Assert.Equal(4f, ball.position.x, 3);
        }

        // J20: resolving a service with no setup yet instantiates the Setup prefab, whose GameConfiguration creates the
        // services it names and registers them under their interfaces; a name of no class is reported and skipped.
        [Fact]
        public void TypeRegistryResolvesConfiguredServices()
        {
            SceneRun run = new SceneRun().Scene("Services", @"{ 'objects': [ ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration',
                'fields': { 'Services': [ 'Melbetix.SuperLucky.Nowhere.NoManager', 'Melbetix.SuperLucky.StatTracking.StatTracker', 'Melbetix.SuperLucky.Global.EntityManager' ] } } ] } ] }")
                .Start("Services").Frames(1);

            Assert.IsType<Melbetix.SuperLucky.StatTracking.StatTracker>(TypeRegistry.Resolve<Melbetix.SuperLucky.StatTracking.IStatTracker>());
            Assert.NotNull(SceneRun.Find("_Setup"));
            Assert.IsType<Melbetix.SuperLucky.Global.EntityManager>(TypeRegistry.Resolve<Melbetix.Unity.Entities.IEntityManager>());
            Assert.True(SceneRun.Logged("no service class Melbetix.SuperLucky.Nowhere.NoManager"));
        }

        // J18: scene utilities enable, spawn, attach, follow and orient as their fields say; a follower whose
        // target is gone removes itself.
        [Fact]
        public void SceneUtilitiesDoWhatTheirFieldsSay()
        {
            SceneRun run = new SceneRun().Scene("Utils", @"{
              'objects': [
                { 'name': 'Hidden', 'active': false },
                { 'name': 'Enabler', 'components': [ { 'type': 'EnableOnStart', 'fields': { '_targetObject': '@Hidden' } } ] },
                { 'name': 'Line', 'position': [0, 0, 0], 'components': [ { 'type': 'SpawnLineOfThings',
                    'fields': { 'Prefab': '@prefab:Post', 'MinSpacing': 1, 'MaxSpacing': 1, 'MinRange': 0, 'MaxRange': 3.5 } } ] },
                { 'name': 'Mast', 'position': [5, 0, 0], 'rotation': [0, 90, 0] },
                { 'name': 'Flag', 'components': [ { 'type': 'AttachToTargetOnStart', 'fields': { 'TargetParent': '@Mast', 'LocalOffset': [0, 2, 0] } } ] },
                { 'name': 'Dog', 'components': [ { 'type': 'FollowTarget', 'fields': { 'Target': '@Mast' } },
                                                 { 'type': 'MatchOrientation', 'fields': { '_targetTransform': '@Mast', '_ratio': 0.5 } } ] },
                { 'name': 'Stray', 'components': [ { 'type': 'FollowTarget', 'fields': { 'DiesWhenTargetIsNull': true } } ] } ],
              'prefabs': [ { 'name': 'Post' } ] }").Start("Utils").Frames(3);

            Assert.True(SceneRun.Find("Hidden").activeSelf);
            Transform line = SceneRun.Find("Line").transform;
            Assert.Equal(3, line.childCount);
            Assert.Equal(3f, line.GetChild(2).position.z, 3);
            Transform flag = SceneRun.Find("Flag").transform;
            Assert.Same(SceneRun.Find("Mast").transform, flag.parent);
            Assert.Equal(new Vector3(5, 2, 0), flag.position);
            SceneRun.Find("Mast").transform.position = new Vector3(7, 0, 0);
            run.Frames(1);
            Assert.Equal(7f, SceneRun.Find("Dog").transform.position.x, 3);
            Assert.Equal(45f, SceneRun.Find("Dog").transform.eulerAngles.y, 1);
            Assert.Null(SceneRun.Find("Stray"));
        }

        // J20: a limited pool hands out new objects up to its cap, then recycles the oldest; handed-back (inactive)
        // objects are reused first; the tracked pool hides what a pass did not grab; a pool that cannot grow refuses.
        [Fact]
        public void PoolsHandOutAndRecycle()
        {
            SceneRun run = new SceneRun().Scene("Pools", @"{
              'objects': [ { 'name': 'Spawner', 'components': [ { 'type': 'RandomPrefabPool',
                  'fields': { '_prefabPool': [ { '_prefab': '@prefab:Coin', '_weight': 1 } ] } } ] } ],
              'prefabs': [ { 'name': 'Coin' } ] }").Start("Pools").Frames(2);

            GameObject prefab = SceneRun.Get<RandomPrefabPool>("Spawner").GetPrefab();
            GameObject a = LimitedPrefabPool.GetPooledObject(prefab, Vector3.zero, Quaternion.identity, true, 2);
            GameObject b = LimitedPrefabPool.GetPooledObject(prefab, Vector3.one, Quaternion.identity, true, 2);
            Assert.NotSame(a, b);
            Assert.Same(a, LimitedPrefabPool.GetPooledObject(prefab, Vector3.up, Quaternion.identity, true, 2));
            Assert.Equal(Vector3.up, a.transform.position);
            b.SetActive(false);
            Assert.Same(b, LimitedPrefabPool.GetPooledObject(prefab, Vector3.zero, Quaternion.identity, true, 2));

            var tracked = new TrackedPrefabPool(prefab);
            tracked.Begin();
            GameObject first = tracked.GrabObject();
            GameObject second = tracked.GrabObject();
            tracked.End();
            tracked.Begin();
            Assert.Same(first, tracked.GrabObject());
            tracked.End();
            Assert.True(first.activeSelf);
            Assert.False(second.activeSelf);

            Assert.Throws<ArgumentOutOfRangeException>(() => new ObjectPool<GameObject>(() => null, null, 1, 0));
        }

        // J20: a config file's values are read by type (int, float, bool, string); a missing file leaves it unread.
        [Fact]
        public void ConfigFileValuesAreRead()
        {
            new SceneRun().StreamingAsset("Config/core-test.cfg.json", "{ 'lives': '3', 'gravity': '9.5', 'cheats': 'false', 'hub': 'Meadow' }");

            var config = new BasicConfigData("core-test.cfg.json");
            Assert.True(config.Init());
            int lives = 0;
            float gravity = 0f;
            string hub = null;
            Assert.True(config.GetValue("LIVES", ref lives));
            Assert.True(config.GetValue("gravity", ref gravity));
            Assert.True(config.GetValue("hub", ref hub));
            Assert.Equal(3, lives);
            Assert.Equal(9.5f, gravity);
            Assert.Equal("Meadow", hub);
            Assert.False(config.BoolConfigs["cheats"]);
            Assert.False(new BasicConfigData("missing.cfg.json").Init());
        }

        // J21: a two-joint arm, tip 2.2 away, bends its tip onto the target its MoveJointToTransform names by unique tag; an arm
        // whose tag names nothing stays as it is.
        [Fact]
        public void JointChainReachesItsTarget()
        {
            SceneRun run = new SceneRun().Scene("Arm", @"{
              'objects': [
                { 'name': 'Goal', 'position': [1.2, 1.2, 0], 'components': [ { 'type': 'UniqueTag', 'fields': { 'Tag': 'goal' } } ] },
                { 'name': 'Shoulder', 'components': [ { 'type': 'KinematicJoint', 'fields': { 'BoneEnd': '@Elbow' } } ] },
                { 'name': 'Elbow', 'parent': 'Shoulder', 'position': [0, 1, 0],
                  'components': [ { 'type': 'KinematicJoint', 'fields': { 'BoneEnd': '@Hand', 'Parent': '@Shoulder/KinematicJoint' } },
                                  { 'type': 'MoveJointToTransform', 'fields': { 'Joint': '@Elbow/KinematicJoint', 'Target': { 'Tag': 'goal' } } } ] },
                { 'name': 'Hand', 'parent': 'Elbow', 'position': [0, 2, 0] },
                { 'name': 'Lost', 'position': [5, 0, 0], 'components': [ { 'type': 'KinematicJoint', 'fields': { 'BoneEnd': '@LostEnd' } },
                                  { 'type': 'MoveJointToTransform', 'fields': { 'Joint': '@Lost/KinematicJoint', 'Target': { 'Tag': 'nowhere' } } } ] },
                { 'name': 'LostEnd', 'parent': 'Lost', 'position': [0, 1, 0] } ] }").Start("Arm").Frames(120);

            // The solver stops once the tip is within its closing distance (a squared distance of 0.1).
            float miss = (SceneRun.Find("Hand").transform.position - new Vector3(1.2f, 1.2f, 0)).magnitude;
            Assert.True(miss < Mathf.Sqrt(KinematicJoint.ClosingDistance) + 0.05f, "tip misses by " + miss);
            Assert.Equal(new Vector3(5, 1, 0), SceneRun.Find("LostEnd").transform.position);
        }

        // J21: the rigidbody helpers act on a body as their fields say: speed is capped at 5, extra gravity pulls a
        // weightless body down, the animation-event helpers freeze X and add a push on the next step; a PhysicsImpulse not
        // set to fire on enable rests while its trigger is not sent.
        [Fact]
        public void RigidbodyHelpersActOnTheirBody()
        {
            const string body = "{ 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }";
            SceneRun run = new SceneRun().Scene("Bodies", @"{
              'objects': [
                { 'name': 'Fast', 'components': [ " + body + @", { 'type': 'Melbetix.SuperLucky.Gameplay.Physics.ClampVelocity', 'fields': { '_maximumSpeed': 5 } } ] },
                { 'name': 'Heavy', 'position': [10, 0, 0], 'components': [ " + body + @", { 'type': 'GravityModifier', 'fields': { '_modifier': 1 } } ] },
                { 'name': 'Crate', 'position': [20, 0, 0], 'components': [ " + body + @",
                    { 'type': 'FreezeRigidBody', 'fields': { 'rb': '@Crate/UnityEngine.Rigidbody', 'px': true } },
                    { 'type': 'RigidBodyPeriodicForce', 'fields': { 'rb': '@Crate/UnityEngine.Rigidbody', 'force': [0, 0, 50] } } ] },
                { 'name': 'Cork', 'position': [30, 0, 0], 'components': [ " + body + @",
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Physics.PhysicsImpulse', 'fields': { 'ImpulseTrigger': 'pop' } } ] } ] }")
                .Start("Bodies").Frames(1);

            SceneRun.Get<Rigidbody>("Fast").velocity = new Vector3(30, 40, 0);
            SceneRun.Find("Crate").SendMessage("ToggleRigidBodyParams");
            SceneRun.Find("Crate").SendMessage("DoForce");
            run.Frames(3);
            Assert.Equal(5f, SceneRun.Get<Rigidbody>("Fast").velocity.magnitude, 2);
            Assert.True(SceneRun.Get<Rigidbody>("Heavy").velocity.y < 0);
            Rigidbody crate = SceneRun.Get<Rigidbody>("Crate");
            Assert.Equal(RigidbodyConstraints.FreezePositionX, crate.constraints);
            Assert.Equal(1f, crate.velocity.z, 2);
            Assert.Equal(new Vector3(30, 0, 0), SceneRun.Get<Rigidbody>("Cork").position);
        }

        // J18, J19: DisableOnStart hides its crate at once and the late one after its 0.5 s (not one whose component was
        // switched off meanwhile); a FollowAsIfChild rider keeps its place on the turning boat, a gull given its target only
        // later sits on it; a VelocityTween launch arcs the ball up and lands it on its end point; an AnimatedProperty runs
        // its curve forth and back, calling back at each end, and will not play with no time.
        [Fact]
        public void StartersFollowersAndLaunchesDoWhatTheirFieldsSay()
        {
            SceneRun run = new SceneRun().Scene("Movers", @"{
              'objects': [
                { 'name': 'Crate', 'components': [ { 'type': 'DisableOnStart' } ] },
                { 'name': 'Late', 'components': [ { 'type': 'DisableOnStart', 'fields': { '_delay': 0.5 } } ] },
                { 'name': 'Kept', 'components': [ { 'type': 'DisableOnStart', 'fields': { '_delay': 0.5 } } ] },
                { 'name': 'Boat' },
                { 'name': 'Rider', 'position': [1, 0, 0], 'components': [ { 'type': 'FollowAsIfChild', 'fields': { 'ToFollow': '@Boat' } } ] },
                { 'name': 'Gull', 'position': [0, 5, 0], 'components': [ { 'type': 'FollowAsIfChild', 'fields': { 'UseLateUpdate': true } } ] },
                { 'name': 'Ball', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } } ] } ] }")
                .Start("Movers").Frames(1);

            Assert.False(SceneRun.Find("Crate").activeSelf);
            SceneRun.Get<DisableOnStart>("Kept").enabled = false;
            Transform boat = SceneRun.Find("Boat").transform;
            boat.SetPositionAndRotation(new Vector3(5, 0, 0), Quaternion.Euler(0, 90, 0));
            SceneRun.Get<FollowAsIfChild>("Gull").ToFollow = boat;
            bool landed = false, ended = false, back = false;
            VelocityTween.CreateLaunchWithFalloff(SceneRun.Get<Rigidbody>("Ball"), new Vector3(6, 0, 0)).OnComplete = () => landed = true;
            float value = -1f;
            var property = new AnimatedProperty();
            property.SetAction(SceneRun.Get<FollowAsIfChild>("Rider"), v => value = v, () => ended = true);
            property.PlayForwards();
            run.Frames(15);
            Assert.InRange(value, 0.4f, 0.6f);
            Assert.True(SceneRun.Find("Late").activeSelf && SceneRun.Get<Rigidbody>("Ball").position.y > 1f);
            Assert.True((SceneRun.Find("Rider").transform.position - new Vector3(5, 0, -1)).magnitude < 0.001f);
            Assert.True((SceneRun.Find("Gull").transform.position - boat.position).magnitude < 0.001f);
            Assert.Equal(90f, SceneRun.Find("Rider").transform.eulerAngles.y, 1);
            run.Frames(40);
            Assert.True(landed && ended && value == 1f);
            Assert.True((SceneRun.Get<Rigidbody>("Ball").position - new Vector3(6, 0, 0)).magnitude < 0.01f);
            Assert.True(!SceneRun.Find("Late").activeSelf && SceneRun.Find("Kept").activeSelf);
            property.SetAction(SceneRun.Get<FollowAsIfChild>("Rider"), v => value = v, () => back = true);
            property.ResetTo(1f);
            property.PlayBackwards();
            run.Frames(40);
            Assert.True(back && value == 0f && !property.IsPlaying);
            property.SetAnimationTime(0f);
            property.PlayForwards();
            Assert.True(!property.IsPlaying && SceneRun.Logged("AnimationTIme <= 0"));
        }

        // J21, J20: a WalkerIK walker keeps its feet planted until both lag MinFootLagDistanceToMove behind, then steps the
        // right (the first of equals) ahead by its stride, the left once it lags MaxFootLagDistance; a lottery draws only what
        // its filter and drop left, nothing once emptied; CrCFast gives the CRC-32 check value.
        [Fact]
        public void WalkerStepsAndLotteryDraws()
        {
            SceneRun run = new SceneRun().Scene("Stroll", @"{
              'objects': [
                { 'name': 'Walker', 'position': [0, 1, 0], 'components': [ { 'type': 'WalkerIK', 'fields': { 'FeetSpacing': 1, 'Stride': 1,
                    'LeftJoint': '@LHip/KinematicJoint', 'RightJoint': '@RHip/KinematicJoint' } } ] },
                { 'name': 'LHip', 'parent': 'Walker', 'position': [-1, 0, 0], 'components': [ { 'type': 'KinematicJoint', 'fields': { 'BoneEnd': '@LFoot' } } ] },
                { 'name': 'LFoot', 'parent': 'LHip', 'position': [0, -1, 0] },
                { 'name': 'RHip', 'parent': 'Walker', 'position': [1, 0, 0], 'components': [ { 'type': 'KinematicJoint', 'fields': { 'BoneEnd': '@RFoot' } } ] },
                { 'name': 'RFoot', 'parent': 'RHip', 'position': [0, -1, 0] } ] }").Start("Stroll").Frames(2);

            Transform walker = SceneRun.Find("Walker").transform;
            Func<string, float> z = name => SceneRun.Find(name).transform.position.z;
            walker.position = new Vector3(0, 1, 0.8f);
            run.Frames(60);
            Assert.True(z("LFoot") < 0.5f && z("RFoot") < 0.5f, "feet at z " + z("LFoot") + ", " + z("RFoot"));
            walker.position = new Vector3(0, 1, 1.5f);
            run.Frames(60);
            Assert.True(z("LFoot") < 1f && z("RFoot") > 2f, "feet at z " + z("LFoot") + ", " + z("RFoot"));
            walker.position = new Vector3(0, 1, 3f);
            run.Frames(60);
            Assert.True(z("LFoot") > 3.3f && z("RFoot") < 3f, "feet at z " + z("LFoot") + ", " + z("RFoot"));

            var lottery = new Lottery<string>("coin", "gem", "bomb");
            lottery.Filter(item => item != "bomb");
            lottery.Drop("gem");
            Assert.Equal("coin", lottery.Draw(true));
            Assert.False(lottery.TryDraw(out string none));
            Assert.Equal(0xFC891918u, new Melbetix.Unity.Cryptography.CrCFast().DoCrc(System.Text.Encoding.ASCII.GetBytes("123456789")));
        }

        // J17: the player landing on a button presses it down and sends 'pressed' (the door goes); a plate sending only when the
        // player is above ignores a crab landing on it and sends for the player; the camera eye entering a volume turns its
        // particles up, leaving turns them down; a clockwork platform's first turn plays its one-time effect, its end-of-turn
        // effect plays just once (TriggersRemaining 1); a beacon is lit only while a 'crystal' mapped transform exists.
        [Fact]
        public void CollisionEyePlatformAndMappedTriggersFire()
        {
            const string fall = "{ 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } }";
            const string slab = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [2, 1, 2] } }";
            SceneRun run = new SceneRun().Scene("Triggers", @"{
              'objects': [
                { 'name': 'Cam', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Button', 'position': [0, -0.5, 0], 'components': [ " + slab + @", { 'type': 'ButtonTriggered', 'fields': { 'SharedTriggerName': 'pressed', 'RemainsPressed': true } } ] },
                { 'name': 'Door', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'pressed' } } ] },
                { 'name': 'Plate', 'position': [10, -0.5, 0], 'components': [ " + slab + @", { 'type': 'SendTriggerOnPlayerCollision', 'fields': { 'TriggerToSend': 'plate', 'OnlySendIfAbove': true } } ] },
                { 'name': 'Vase', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'plate' } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 1, 0], 'components': [ " + fall + @",
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Crab', 'tag': 'Enemy', 'position': [10, 1, 0], 'components': [ " + fall + @" ] },
                { 'name': 'Eye', 'tag': 'PlayerEye', 'position': [-20, 0, 0], 'components': [ { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.2, 'isTrigger': true } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } } ] },
                { 'name': 'Mist', 'position': [-30, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 4, 4], 'isTrigger': true } },
                    { 'type': 'UnityEngine.ParticleSystem' }, { 'type': 'ToggleParticleEmissionOnCameraEnter', 'fields': { 'particle': '@Mist/UnityEngine.ParticleSystem', 'OutsideValue': 2, 'InsideValue': 50 } } ] },
                { 'name': 'Clock', 'components': [ { 'type': 'ClockworkTimeController', 'fields': { 'ClockName': 'gears', 'TickInterval': 0.5 } } ] },
                { 'name': 'Wheel', 'components': [ { 'type': 'ClockworkPlatform', 'fields': { 'ClockName': 'gears', 'RotationPerMajorTick': 90, 'RotationDuration': 0.2, 'RotationAxis': [0, 1, 0] } },
                    { 'type': 'PlayOneTimeEffectOnPlatformAction', 'fields': { 'ActionType': 'OnBeginMovement', 'EffectToPlay': 'Sparkle' } },
                    { 'type': 'PlayEffectOnPlatformAction', 'fields': { 'ActionType': 'OnEndMovement', 'TriggersRemaining': 1, 'EffectReference': '@prefab:Puff' } } ] },
                { 'name': 'Crystal', 'components': [ { 'type': 'MappedTransform', 'fields': { '_groupName': 'crystal' } } ] },
                { 'name': 'Beacon', 'components': [ { 'type': 'SetActiveBasedOnExistingMappedTransforms', 'fields': { 'MappedTransformName': 'crystal' } } ] },
                { 'name': 'Dark', 'components': [ { 'type': 'SetActiveBasedOnExistingMappedTransforms', 'fields': { 'MappedTransformName': 'nothing' } } ] } ],
              'prefabs': [ { 'name': 'Sparkle', 'path': 'Effects/Sparkle' }, { 'name': 'Puff' } ] }").Start("Triggers").Frames(40);

            Assert.Null(SceneRun.Find("Door"));
            Assert.Equal(-0.75f, SceneRun.Find("Button").transform.position.y, 2);
            Assert.NotNull(SceneRun.Find("Vase"));
            SceneRun.Find("Player").transform.position = new Vector3(10, 2, 0);
            SceneRun.Find("Eye").transform.position = new Vector3(-30, 0, 0);
            run.Frames(40);
            Assert.Null(SceneRun.Find("Vase"));
            Assert.Equal(50f, SceneRun.Get<ParticleSystem>("Mist").emissionRate);
            SceneRun.Find("Eye").transform.position = new Vector3(-20, 0, 0);
            Assert.True(SceneRun.Find("Beacon").activeSelf);
            UnityEngine.Object.Destroy(SceneRun.Find("Crystal"));
            run.Frames(20);
            Assert.Equal(2f, SceneRun.Get<ParticleSystem>("Mist").emissionRate);
            Assert.Equal(1, Engine.LiveObjects().Count(go => go.name == "Sparkle"));
            Assert.Equal(1, Engine.LiveObjects().Count(go => go.name == "Puff(Clone)"));
            Assert.False(SceneRun.Find("Beacon").activeSelf);
            Assert.False(SceneRun.Find("Dark").activeSelf);
            Assert.False(SceneRun.Logged("Exception"));
        }

        // J17, J18, J21: the bell enabled sends 'ring' and rings its own animator only after its 0.5 s; the scout sends 'near' once
        // the player comes within 3 (once, DoesNotRepeat); the gate's animator gets 'Open' as the player's body (a child of the
        // player) enters it; the hat moves with its boat as if its child; the lamp's collider is switched
        // off after 0.5 s; the knocked-over buoy rights itself (a kinematic one stays as it is).
        [Fact]
        public void SendersFollowersAndStartersDoWhatTheirFieldsSay()
        {
            const string anim = "{ 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle' } ] } }";
            SceneRun run = new SceneRun().Scene("Senders", @"{
              'objects': [
                { 'name': 'Bell', 'components': [ " + anim + @", { 'type': 'Melbetix.SuperLucky.Triggerable.SendTriggerOnEnable',
                    'fields': { 'Delay': 0.5, 'SharedTriggerName': 'ring', 'AnimTrigger': 'Ding' } } ] },
                { 'name': 'Door', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'ring' } } ] },
                { 'name': 'Scout', 'position': [20, 0, 0], 'components': [ { 'type': 'SendTriggerOnPlayerProximity', 'fields': { 'Proximity': 3, 'TriggerName': 'near', 'DoesNotRepeat': true } } ] },
                { 'name': 'Vase', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'near' } } ] },
                { 'name': 'Gate', 'position': [10, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [2, 2, 2], 'isTrigger': true } }, " + anim + @",
                    { 'type': 'SendAnimValueOnPlayerTrigger', 'fields': { 'Animator': '@Gate/UnityEngine.Animator', 'AnimatorString': 'Open' } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'PlayerBody', 'parent': 'Player', 'components': [ { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4 } } ] },
                { 'name': 'Boat', 'position': [0, 0, -10] },
                { 'name': 'Hat', 'position': [1, 0, -10], 'components': [ { 'type': 'MoveAsIfChildOfTarget', 'fields': { 'Target': '@Boat' } } ] },
                { 'name': 'Lamp', 'components': [ { 'type': 'UnityEngine.BoxCollider' }, { 'type': 'EnableBehaviorOnStart',
                    'fields': { 'Component': '@Lamp/UnityEngine.BoxCollider', 'Delay': 0.5, 'SetEnabled': false } } ] },
                { 'name': 'Buoy', 'position': [0, 0, 30], 'rotation': [0, 0, 60], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'FaceUpright' } ] },
                { 'name': 'Wreck', 'position': [0, 0, 40], 'rotation': [0, 0, 60], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } }, { 'type': 'FaceUpright' } ] } ] }")
                .Start("Senders").Frames(10);

            Assert.NotNull(SceneRun.Find("Door"));
            Assert.False(SceneRun.Get<Animator>("Bell").GetBool("Ding"));
            Assert.True(SceneRun.Get<BoxCollider>("Lamp").enabled);
            Transform boat = SceneRun.Find("Boat").transform;
            boat.SetPositionAndRotation(new Vector3(5, 0, -10), Quaternion.Euler(0, 90, 0));
            SceneRun.Find("Player").transform.position = new Vector3(10, 0, 0);
            run.Frames(30);
            Assert.Null(SceneRun.Find("Door"));
            Assert.True(SceneRun.Get<Animator>("Bell").GetBool("Ding"));
            Assert.False(SceneRun.Get<BoxCollider>("Lamp").enabled);
            Assert.True(SceneRun.Get<Animator>("Gate").GetBool("Open"));
            Assert.NotNull(SceneRun.Find("Vase"));
            Assert.True((SceneRun.Find("Hat").transform.position - new Vector3(5, 0, -11)).magnitude < 0.001f);
            Assert.Equal(90f, SceneRun.Find("Hat").transform.eulerAngles.y, 1);
            SceneRun.Find("Player").transform.position = new Vector3(18, 0, 0);
            run.Frames(30);
            Assert.Null(SceneRun.Find("Vase"));
            run.Frames(120);
            Assert.True(Quaternion.Angle(SceneRun.Find("Buoy").transform.rotation, Quaternion.identity) < 1f, "buoy " + SceneRun.Find("Buoy").transform.eulerAngles);
            Assert.Equal(60f, SceneRun.Find("Wreck").transform.eulerAngles.z, 1);
            Assert.False(SceneRun.Logged("Exception"));
        }
    }
}
