using Melbetix.SuperLucky.Gameplay.Character;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class HazardTests
    {
        /// <summary>
        /// A solid unit box, used for riders, tiles and the switch-touching player.
        /// </summary>
        const string Box = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [1, 1, 1] } }";

        // The player on the ground: capsule, body, health (invulnerable half a second after a hit), controller.
        static string Player(int health, string more = "")
        {
            // The ground's top is at y 0, and the 2-high capsule centred at y 1 stands on it.
            // `more` is spliced in just before the controller entry, so it must end with ", ".
            return @"{ 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 1, 0], 'components': [
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'radius': 0.4, 'height': 2 } }, { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': " + health + ", 'MaxHealth': " + health + @", 'InvulnerableTimeAfterDamage': 0.5 } }, "
                    + more + "{ 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }";
        }

        // A trigger box at x, y that moves along a line (for a hazard coming at the player).
        static string Mover(string name, int x, int y, string direction, int length, int speed, string hazard)
        {
            // `direction` is spliced in as a JSON array literal, such as "[1, 0, 0]". `hazard` is
            // spliced in as the last component.
            return "{ 'name': '" + name + "', 'position': [" + x + ", " + y + @", 0], 'components': [
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [1, 1, 1] } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.MoveAlongLine', 'fields': { 'Direction': " + direction + ", 'Length': " + length + ", 'Speed': " + speed + @", '_pingPong': false } },
                    " + hazard + " ] }";
        }

        // J32: the player's collision source hands each spike's contact to it, the spike answers with damage, and the
        // player's health takes it: two spikes touched at once cost one heart (the invulnerability after a hit), a
        // spike that answers only to collisions ignores a trigger contact, and the saw arriving later takes the last
        // heart and the player dies.
        [Fact]
        public void ContactsBecomeDamageUntilThePlayerDies()
        {
            // The last object is left open so each use can close it with " }" or add fields first.
            string spike = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [1, 1, 1] } }, { 'type': 'Melbetix.SuperLucky.Interactions.DamageInteractionSource'";
            // SpikeA and SpikeB overlap the player from the first frame. Blunt's edge reaches the
            // 0.4-radius capsule after 5.1 at 8 a second (about 38 frames), but Blunt answers only
            // collisions and its box is a trigger. Saw reaches it after 5.1 at 6 a second (about
            // 51 frames).
            SceneRun run = new SceneRun().Scene("Spikes", @"{ 'objects': [ " + Player(2, "{ 'type': 'Melbetix.SuperLucky.Interactions.CollisionInteractionSource' }, ") + @",
                { 'name': 'SpikeA', 'position': [0, 1, 0], 'components': [ " + spike + @" } ] },
                { 'name': 'SpikeB', 'position': [0, 1, 0.3], 'components': [ " + spike + @" } ] },
                " + Mover("Blunt", -6, 1, "[1, 0, 0]", 6, 8, "{ 'type': 'Melbetix.SuperLucky.Interactions.DamageInteractionSource', 'fields': { 'RespondsTo': 'Collision' } }") + @",
                " + Mover("Saw", 6, 1, "[-1, 0, 0]", 6, 6, "{ 'type': 'Melbetix.SuperLucky.Interactions.DamageInteractionSource' }") + " ] }").Start("Spikes").Frames(45);

            // The two spikes together cost one heart, because each hit starts half a second of
            // invulnerability. Blunt arrives after that window, yet it still takes nothing.
            Assert.Equal(1, SceneRun.Get<CharacterHealth>("Player").CurrentHealth);
            Assert.False(SceneRun.Get<PlayerController>("Player").IsDead);
            run.Frames(20);
            // Saw's hit comes after the window from the spikes and takes the last heart.
            Assert.Equal(0, SceneRun.Get<CharacterHealth>("Player").CurrentHealth);
            Assert.True(SceneRun.Get<PlayerController>("Player").IsDead);
        }

        // J32: a player seen through a character controller of radius 0.35 walks into a wall carrying a damage source: it
        // comes to rest touching the wall (its own radius, not a default 0.5), and the wall's contact hurts it.
        [Fact]
        public void PlayerWithACharacterControllerWalksUpToAHarmfulWallAndIsHurt()
        {
            // Replace must match Player's capsule text exactly, or nothing is replaced and the
            // test quietly runs with a capsule. The wall's face is at x 2.5, so the player rests
            // with its centre at 2.15.
            new SceneRun().Scene("Wall", @"{ 'objects': [ " + Player(3, "{ 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, ")
                    .Replace("'UnityEngine.CapsuleCollider', 'fields': { 'radius': 0.4", "'UnityEngine.CharacterController', 'fields': { 'radius': 0.35") + @",
                { 'name': 'Wall', 'position': [3, 1, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [1, 2, 6] } },
                    { 'type': 'Melbetix.SuperLucky.Interactions.DamageInteractionSource' } ] } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 40 } ] }").Start("Wall").Frames(45);

            // Three hearts less one hit from the wall's contact.
            Assert.Equal(2, SceneRun.Get<CharacterHealth>("Player").CurrentHealth);
        }

        // J33: the damage ring hurts the player standing on its edge once each invulnerability window, and the crusher
        // (a lethal kill volume) coming down kills the player whatever the health left.
        [Fact]
        public void DamageRingHurtsOnItsScheduleAndCrusherKills()
        {
            // The ring's centre is at x 3 and its radius is 3, so its edge passes through the
            // player standing at x 0.
            SceneRun run = new SceneRun().Scene("Hazards", @"{ 'objects': [ " + Player(5) + @",
                { 'name': 'Ring', 'position': [3, 0, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Obstacles.DamageRing', 'fields': { '_ringLocalRadius': 3, '_edgeRadius': 0.5, '_ringHeight': 3 } } ] },
                " + Mover("Crusher", 0, 8, "[0, -1, 0]", 7, 4, "{ 'type': 'KillPlayerOnHit', 'fields': { 'AlwaysLethal': true } }") + " ] }").Start("Hazards").Frames(20);

            CharacterHealth health = SceneRun.Get<CharacterHealth>("Player");
            // One hit from the ring on the player's first frames.
            Assert.Equal(4, health.CurrentHealth);
            run.Frames(25);
            // The 0.5 s invulnerability (30 frames) has run out, so the ring hits a second time by
            // frame 45.
            Assert.Equal(3, health.CurrentHealth);
            Assert.False(SceneRun.Get<PlayerController>("Player").IsDead);
            run.Frames(30);
            Assert.True(SceneRun.Get<PlayerController>("Player").IsDead);
            // The kill leaves the hearts where the ring left them, so it does not go through the
            // health count.
            Assert.Equal(3, health.CurrentHealth);
        }

        // J33: a kill volume the player stands in hurts it by one, and a lethal one coming at the player kills it.
        [Fact]
        public void KillVolumesHurtAndKill()
        {
            // Mud overlaps the player from the start. Lava comes in from x 6 at 6 a second.
            SceneRun run = new SceneRun().Scene("Pit", @"{ 'objects': [ " + Player(5) + @",
                { 'name': 'Mud', 'position': [0, 1, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [1, 1, 1] } }, { 'type': 'KillPlayerOnTrigger' } ] },
                " + Mover("Lava", 6, 1, "[-1, 0, 0]", 6, 6, "{ 'type': 'KillPlayerOnTrigger', 'fields': { 'AlwaysLethal': true } }") + " ] }").Start("Pit").Frames(20);

            // Only one hit by 20 frames, which is a third of a second, inside the half-second
            // invulnerability.
            Assert.Equal(4, SceneRun.Get<CharacterHealth>("Player").CurrentHealth);
            Assert.False(SceneRun.Get<PlayerController>("Player").IsDead);
            run.Frames(40);
            Assert.True(SceneRun.Get<PlayerController>("Player").IsDead);
        }

        // J33: a clock-timed fire jet goes warning, on and off on its clock's ticks; its flame hurts the player standing
        // in it by its damage only while on; a jet naming no damage trigger still keeps its time.
        [Fact]
        public void ClockTimedFireHurtsOnlyWhileOn()
        {
            // The clock ticks every 0.25 s. A cycle is 1 warning tick, 2 on and 3 off, so 1.5 s
            // with the flame on for 0.5 s of it. The flame box overlaps the player standing at the
            // origin.
            SceneRun run = new SceneRun().Scene("Fire", @"{ 'objects': [ " + Player(10) + @",
                { 'name': 'Clock', 'components': [ { 'type': 'ClockworkTimeController', 'fields': { 'ClockName': 'fire', 'TickInterval': 0.25 } } ] },
                { 'name': 'Jet', 'components': [ { 'type': 'FireHazardController', 'fields': { 'ClockName': 'fire', 'WarningTicks': 1, 'OnTicks': 2, 'OffTicks': 3, 'DamageTrigger': '@Jet/Flame' } } ],
                  'children': [ { 'name': 'Flame', 'position': [0, 1, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [2, 2, 2] } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } }, { 'type': 'KillPlayerOnHit', 'fields': { 'AlwaysLethal': false, 'Damage': 3 } } ] } ] },
                { 'name': 'Dry', 'components': [ { 'type': 'FireHazardController', 'fields': { 'ClockName': 'fire', 'WarningTicks': 1, 'OnTicks': 2, 'OffTicks': 3 } } ] } ] }").Start("Fire");

            CharacterHealth health = SceneRun.Get<CharacterHealth>("Player");
            string states = "";
            // 240 frames is 4 s, or 16 ticks.
            for (int frame = 0; frame < 240; frame++)
            {
                int before = health.CurrentHealth;
                run.Frames(1);
                bool on = SceneRun.Find("Flame").activeSelf;
                // Health may drop only on a frame where the flame is active.
                Assert.True(on || health.CurrentHealth == before);
                string state = on ? "On" : "Off";
                // A state is recorded only when it changes, so the string reads as a sequence of
                // phases. Warning shows as Off.
                if (!states.EndsWith(state)) states += " " + state;
            }
            Assert.StartsWith(" Off On Off On Off", states);
            // 10 less three hits of 3 leaves 1.
            Assert.Equal(1, health.CurrentHealth);
            // The Dry jet has no damage trigger and must keep its time without throwing.
            Assert.False(SceneRun.Logged("Exception"));
        }

        // J22: a rider standing on a moving platform is carried with it, one beside it is not; a submerged platform
        // rises, stays its time to live, sinks and is gone.
        [Fact]
        public void MovingPlatformCarriesItsRider()
        {
            // A free body without gravity, so it moves only when a platform carries it.
            string body = "{ 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Physics.StickToTrackablePlatforms' }";
            // Raft starts at y -1 and rises by 2. Lift moves along x at 1 a second for 3. Rider's
            // box rests on Lift's top at y 0.5. Bystander, at z 6, is off Lift, which spans z -2
            // to 2.
            SceneRun run = new SceneRun().Scene("Lift", @"{ 'objects': [
                { 'name': 'Raft', 'position': [9, -1, 0], 'components': [ { 'type': 'SubmergedPlatform',
                    'fields': { '_riseHeightOffset': 2, '_riseDuration': 0.5, '_fallDuration': 0.5, '_timeToLive': 3 } } ] },
                { 'name': 'Lift', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 1, 4] } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } },
                    { 'type': 'MoveAlongLine', 'fields': { 'Direction': [1, 0, 0], 'Length': 3, 'Speed': 1, '_pingPong': false } },
                    { 'type': 'MoveTrackedObjectsWithMe', 'fields': { '_toAdd': [] } } ] },
                { 'name': 'Rider', 'position': [0, 1, 0], 'components': [ " + Box + ", " + body + @" ] },
                { 'name': 'Bystander', 'position': [0, 1, 6], 'components': [ " + Box + ", " + body + @" ] } ] }").Start("Lift").Frames(120);

            // 120 frames is 2 s at speed 1.
            Assert.Equal(2f, SceneRun.Find("Lift").transform.position.x, 2);
            // The rider is carried close to Lift's 2.
            Assert.InRange(SceneRun.Find("Rider").transform.position.x, 1.8f, 2f);
            Assert.Equal(0f, SceneRun.Find("Bystander").transform.position.x, 3);
            // Risen from y -1 by its offset of 2.
            Assert.InRange(SceneRun.Find("Raft").transform.position.y, 0.9f, 1f);
            run.Frames(45);
            // By now the raft is on its way down.
            Assert.InRange(SceneRun.Find("Raft").transform.position.y, -0.5f, 0.5f);
            run.Frames(25);
            // Once its fall is over, the raft is destroyed.
            Assert.Null(SceneRun.Find("Raft"));
        }

        // J22: each kind of platform moves as its fields say: the sine bob rises by its height, the rotating one turns
        // its degrees a second, the moving one waits its delay then goes from start to end in its time, the bobbing one
        // knocked upwards is pulled back, and the bounce pad launches the player landing on it.
        [Fact]
        public void PlatformsMoveAsTheirFieldsSay()
        {
            string kinematic = "{ 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } }";
            // Sine starts at y 2 and Bob has upward speed 3 at the start. Mover waits 0.5 s, takes
            // 1 s to reach End at z 6, then waits 5 s before coming back. The player drops from y
            // 3 onto the pad's top at 0.5.
            SceneRun run = new SceneRun().Scene("Platforms", @"{ 'objects': [
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Sine', 'position': [-6, 2, 0], 'components': [ " + kinematic + @", { 'type': 'PlatformSineBobbing', 'fields': { 'BobHeight': 2, 'Interval': 3.1416, 'isAdditive': false } } ] },
                { 'name': 'Wheel', 'position': [-3, 2, 0], 'components': [ " + kinematic + @", { 'type': 'PlatformRotating', 'fields': { '_rotationPerSecond': 90, '_localAxis': [0, 1, 0] } } ] },
                { 'name': 'End', 'position': [4, 2, 6] },
                { 'name': 'Mover', 'position': [4, 2, 0], 'components': [ " + kinematic + @", { 'type': 'PlatformMoving', 'fields': { 'EndPoint': '@End', 'TranslationTime': 1, 'ForwardDelay': 0.5, 'BackwardDelay': 5 } } ] },
                { 'name': 'Bob', 'position': [8, 2, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [0, 3, 0] } }, { 'type': 'PlatformBobbing', 'fields': { 'Force': 4, 'Torque': 0 } } ] },
                { 'name': 'Pad', 'position': [0, 0.25, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [2, 0.5, 2] } }, " + kinematic + @", { 'type': 'PlatformBounce', 'fields': { 'DefaultBounceHeight': 5 } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 3, 0], 'components': [
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'radius': 0.4, 'height': 2 } }, { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': 3, 'MaxHealth': 3 } },
                    { 'type': 'Melbetix.SuperLucky.Interactions.CollisionInteractionSource' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] } ] }").Start("Platforms");
            run.Frames(30);
            // At 0.5 s, Sine is at its peak: 2 plus its height of 2.
            Assert.Equal(4f, SceneRun.Find("Sine").transform.position.y, 1);
            // 90 degrees a second for 0.5 s gives 45.
            Assert.Equal(45f, SceneRun.Find("Wheel").transform.eulerAngles.y, 0);
            // Still inside its forward delay.
            Assert.Equal(0f, SceneRun.Find("Mover").transform.position.z, 3);
            // Still carried up by its starting speed, not yet pulled back.
            Assert.InRange(SceneRun.Find("Bob").transform.position.y, 3f, 3.5f);
            // The highest point reached over frames 30 to 90 catches the launch whenever it
            // happens.
            float high = 0;
            for (int i = 0; i < 60; i++)
            {
                run.Frames(1);
                high = Mathf.Max(high, SceneRun.Find("Player").transform.position.y);
            }
            // At 1.5 s, Sine is at its trough: 2 less 2.
            Assert.Equal(0f, SceneRun.Find("Sine").transform.position.y, 1);
            // 1.5 s at 90 degrees a second gives 135.
            Assert.Equal(135f, SceneRun.Find("Wheel").transform.eulerAngles.y, 0);
            // The 0.5 s delay plus the 1 s move brings Mover to End's z of 6.
            Assert.Equal(6f, SceneRun.Find("Mover").transform.position.z, 2);
            Assert.InRange(SceneRun.Find("Bob").transform.position.y, 1.5f, 2.2f);
            // The launch peaks close to the pad's height of 5.
            Assert.InRange(high, 4.5f, 5.5f);
        }

        // J22: a sinking platform waits its delay once the player lands on it, sinks by its movement with the player on
        // it, and rises again after its time; one nobody stands on stays put.
        [Fact]
        public void SinkingPlatformSinksUnderThePlayerAndRises()
        {
            // The box's top starts at y 0. The platform waits 0.5 s, sinks 3 over 1 s, waits 1 s,
            // then rises over 1 s.
            string sinking = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 1, 4] } }, { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } }, "
                + "{ 'type': 'PlatformSinking', 'fields': { '_movement': [0, -3, 0], '_sinkDelay': 0.5, '_sinkDuration': 1, '_delayBeforeRising': 1, '_riseDuration': 1 } }";
            SceneRun run = new SceneRun().Scene("Sinking", @"{ 'objects': [
                { 'name': 'Floor', 'position': [0, -0.5, 0], 'components': [ " + sinking + @" ] },
                { 'name': 'Empty', 'position': [8, -0.5, 0], 'components': [ " + sinking + @" ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 1, 0], 'components': [
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'radius': 0.4, 'height': 2 } }, { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': 3, 'MaxHealth': 3 } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] } ] }").Start("Sinking");
            run.Frames(30);
            // At 0.5 s, the delay has only just run out.
            Assert.Equal(-0.5f, SceneRun.Find("Floor").transform.position.y, 3);
            run.Frames(75);
            // By 1.75 s, the sink from 0.5 s to 1.5 s is done: -0.5 less 3.
            Assert.Equal(-3.5f, SceneRun.Find("Floor").transform.position.y, 2);
            Assert.InRange(SceneRun.Find("Player").transform.position.y, -3.1f, -2.9f);
            // Nobody stands on Empty, so its delay never starts.
            Assert.Equal(-0.5f, SceneRun.Find("Empty").transform.position.y, 3);
            run.Frames(135);
            // The rise ends 3.5 s after the start, inside the 4 s run so far.
            Assert.Equal(-0.5f, SceneRun.Find("Floor").transform.position.y, 2);
            Assert.InRange(SceneRun.Find("Player").transform.position.y, -0.1f, 0.1f);
        }

        // J22: a crumbling rock the player lands on rumbles in place for its duration, then falls its distance and
        // stays there; one nobody touches stays put; a folding platform gives its animator its speed and starts folding
        // only after its initial delay, then folds and comes back on its clip events; a T platform folds after its delay
        // and keeps folding, resting its up and down times between; a turnover platform flips and comes back on its clip events.
        [Fact]
        public void RockCrumblesWhenHitAndFoldingPlatformWaitsItsDelay()
        {
            // A flip clip's events: free the flip, stop on the last loop, move the pivot as the flip lands.
            string flip = "[ { 'time': 0.1, 'function': 'StartFlipping' }, { 'time': 0.5, 'function': 'StopFlipping' }, { 'time': 0.9, 'function': 'MoveFoldingPlatform' } ]";
            // The rock rumbles for 0.5 s, then falls 6.
            string rock = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 1, 4] } }, { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } }, "
                + "{ 'type': 'RumbleAndFallOnPlayerHit', 'fields': { 'RumbleDuration': 0.5, 'FallDistance': 6, 'FallSpeed': -10, 'FallAcceleration': -20 } }";
            SceneRun run = new SceneRun().Scene("Rocks", @"{ 'objects': [
                { 'name': 'Rock', 'position': [0, -0.5, 0], 'components': [ " + rock + @" ] },
                { 'name': 'Still', 'position': [8, -0.5, 0], 'components': [ " + rock + @" ] },
                { 'name': 'Fold', 'position': [-8, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 1, 4] } },
                    { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Flat', 'transitions': [ { 'when': 'Move', 'to': 'Folding' } ] },
                    { 'name': 'Folding', 'length': 2, 'events': [ { 'time': 0, 'function': 'StartAnimationEvent' }, { 'time': 2, 'function': 'EndAnimationEvent' } ], 'transitions': [ { 'to': 'Folded' } ] },
                    { 'name': 'Folded', 'transitions': [ { 'when': 'Move', 'to': 'Unfolding' } ] },
                    { 'name': 'Unfolding', 'length': 1, 'events': [ { 'time': 1, 'function': 'StartAnimationEvent' } ], 'transitions': [ { 'to': 'Flat' } ] } ] } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.FoldingPlatformI', 'fields': { 'Speed': 2, 'InitialDelay': 1,
                      'DisableCollisionWhileRaising': true, 'CollidersToDisable': [ '@Fold/UnityEngine.BoxCollider' ] } } ] },
                { 'name': 'Tee', 'position': [-24, 0, 0], 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Down', 'transitions': [ { 'when': 'Fold', 'to': 'Raising' } ] },
                    { 'name': 'Raising', 'length': 0.5, 'events': [ { 'time': 0.5, 'function': 'AnimTriggerFoldComplete' } ], 'transitions': [ { 'to': 'Up' } ] },
                    { 'name': 'Up', 'transitions': [ { 'when': 'Fold', 'to': 'Lowering' } ] },
                    { 'name': 'Lowering', 'length': 0.5, 'events': [ { 'time': 0.5, 'function': 'AnimTriggerFoldComplete' } ], 'transitions': [ { 'to': 'Down' } ] } ] } },
                    { 'type': 'Melbetix.Assets.SuperLucky.Gameplay.Platforms.FoldingPlatformTShouldRotate', 'fields': { 'DelayBeforeStart': 1, 'UpTime': 1, 'DownTime': 0.5 } } ] },
                { 'name': 'Turn', 'position': [-16, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 1, 4] } },
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'center': [0, -1, 0], 'size': [4, 1, 4] } },
                    { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Idle', 'transitions': [ { 'when': 'StartAnimating', 'to': 'Flip' } ] },
                    { 'name': 'Flip', 'loop': true, 'events': " + flip + @", 'transitions': [ { 'when': 'StartReverse', 'to': 'Reverse' } ] },
                    { 'name': 'Reverse', 'loop': true, 'events': " + flip + @", 'transitions': [ { 'when': 'EndReverse', 'to': 'Flip' } ] } ] } },
                    { 'type': 'Melbetix.Assets.SuperLucky.Gameplay.Platforms.FoldingPlatformTurnover', 'fields': { 'WaitForPlayer': false, 'LoopCount': 2, 'ShouldReverse': true,
                      'TopBlockCollider': '@Turn/UnityEngine.BoxCollider', 'BottomBlockCollider': '@Turn/UnityEngine.BoxCollider' } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 1.5, 0], 'components': [
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'radius': 0.4, 'height': 2 } }, { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': 3, 'MaxHealth': 3 } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] } ] }").Start("Rocks");
            // 30 frames is 0.5 s, inside the rumble and inside the 1 s delays of the folding
            // platforms.
            run.Frames(30);
            // The rumble shakes the rock but leaves it near its place.
            Assert.InRange(SceneRun.Find("Rock").transform.position.y, -0.75f, -0.25f);
            Animator fold = SceneRun.Get<Animator>("Fold");
            // The animator's Speed parameter is set from the platform's Speed field.
            Assert.Equal(2f, fold.GetFloat("Speed"));
            Assert.True(fold.GetCurrentAnimatorStateInfo(0).IsName("Flat"));
            Animator tee = SceneRun.Get<Animator>("Tee");
            Assert.True(tee.GetCurrentAnimatorStateInfo(0).IsName("Down"));
            run.Frames(90);
            Assert.True(tee.GetCurrentAnimatorStateInfo(0).IsName("Up"));
            // By 2 s, the rock has fallen its full 6 from -0.5.
            Assert.Equal(-6.5f, SceneRun.Find("Rock").transform.position.y, 2);
            Assert.Equal(-0.5f, SceneRun.Find("Still").transform.position.y, 3);
            Assert.True(fold.GetCurrentAnimatorStateInfo(0).IsName("Folding"));
            Collider foldBox = SceneRun.Get<BoxCollider>("Fold");
            // DisableCollisionWhileRaising turns the listed collider off while the platform folds.
            Assert.False(foldBox.enabled);
            Transform turn = SceneRun.Find("Turn").transform;
            Animator turnAnimator = SceneRun.Get<Animator>("Turn");
            // The folding platform rises with its collider off and rests folded for UpTime / Speed with it on, unfolds, rests
            // DownTime / Speed and rises again; the turnover platform moves its pivot 4.5 on each flip, stops on its last loop
            // and flips back the other way, its colliders off for the fixed step of each move.
            Assert.Equal(4.5f, turn.localPosition.z, 3);
            Assert.True(turnAnimator.GetCurrentAnimatorStateInfo(0).IsName("Reverse"));
            run.Frames(50);
            Assert.False(foldBox.enabled);
            Assert.True(tee.GetCurrentAnimatorStateInfo(0).IsName("Lowering"));
            // The loop waits at most 15 frames for the pivot to come back, and stops as soon as it
            // is under 1.
            for (int f = 0; f < 15 && turn.localPosition.z > 1f; f++)
            {
                run.Frames(1);
            }
            Assert.Equal(0f, turn.localPosition.z, 3);
            Assert.False(SceneRun.Get<BoxCollider>("Turn").enabled);
            // One frame later, the collider is back on.
            run.Frames(1);
            Assert.True(SceneRun.Get<BoxCollider>("Turn").enabled);
            run.Frames(30);
            Assert.True(fold.GetCurrentAnimatorStateInfo(0).IsName("Folded"));
            Assert.True(foldBox.enabled);
            run.Frames(60);
            Assert.True(tee.GetCurrentAnimatorStateInfo(0).IsName("Up"));
            Assert.True(fold.GetCurrentAnimatorStateInfo(0).IsName("Unfolding"));
            Assert.True(turnAnimator.GetCurrentAnimatorStateInfo(0).IsName("Flip"));
            Assert.Equal(0f, turn.localPosition.z, 3);
            run.Frames(30);
            Assert.Equal(4.5f, turn.localPosition.z, 3);
            run.Frames(30);
            Assert.True(fold.GetCurrentAnimatorStateInfo(0).IsName("Folding"));
            Assert.False(foldBox.enabled);
        }

        // J22: the conveyor belt gives its surface its speed and carries the player standing on it onto the balancing
        // platform, which tips towards the side the player stands on; the updraft halves gravity for a ball inside it.
        [Fact]
        public void ConveyorCarriesPlayerOntoBalancingPlatformAndUpdraftLifts()
        {
            string ball = "{ 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.5 } }, { 'type': 'UnityEngine.Rigidbody' }";
            SceneRun run = new SceneRun().Scene("Belt", @"{ 'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Belt', 'position': [-3, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [6, 1, 4] } },
                    { 'type': 'SurfaceModifier' }, { 'type': 'ConveyorBelt', 'fields': { 'GroundDeltaPerSecond': [2, 0, 0] } } ] },
                { 'name': 'Seesaw', 'position': [3, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [6, 1, 2] } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } },
                    { 'type': 'PlatformBalancing', 'fields': { '_lockX': true, '_maxAngle': 30, '_distanceForMaxAngle': 2, '_lerpSpeed': 4 } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [-3, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Draft', 'position': [0, 4, -10], 'rotation': [-90, 0, 0], 'components': [
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [4, 8, 4] } }, { 'type': 'ApplyUpdraft' } ] },
                { 'name': 'Ball', 'position': [0, 6, -10], 'components': [ " + ball + @" ] },
                { 'name': 'Stone', 'position': [6, 6, -10], 'components': [ " + ball + " ] } ] }").Start("Belt").Frames(60);

            // One second on the belt at 2 a second carries the player from x -3 to about -1.
            Assert.InRange(SceneRun.Find("Player").transform.position.x, -1.1f, -0.9f);
            // The player has not yet reached the seesaw, whose top spans x 0 to 6, so it is still
            // level.
            Assert.Equal(0f, SceneRun.Find("Seesaw").transform.eulerAngles.z, 3);
            // Half gravity for one second: 6 - 2.45 (a little less while the body is first tracked), against 6 - 4.9.
            Assert.InRange(SceneRun.Find("Ball").transform.position.y, 3.2f, 3.6f);
            Assert.Equal(1.1f, SceneRun.Find("Stone").transform.position.y, 0);
            run.Frames(40);
            // The belt ends at x 0, where the player leaves it.
            Assert.Equal(0f, SceneRun.Find("Player").transform.position.x, 0);
            // The player stands 3 from the seesaw's centre, past the 2 that gives the full 30
            // degrees. The tilt eases towards 30 at lerp speed 4.
            Assert.InRange(SceneRun.Find("Seesaw").transform.eulerAngles.z, 15f, 30f);
        }

        // J22: the node-following platform goes round its nodes at its speed (an entry with nothing to move is skipped),
        // the spline animator runs its spline at its speed and stops at the end, and the ferris wheel turns its degrees a
        // second carrying its seat round, kept upright by its rotation reference.
        [Fact]
        public void PathPlatformsFollowNodesSplineAndWheel()
        {
            // The second ToMove entry has nothing to move. Rail runs from x 0 to 10. Seat starts 4
            // above the wheel's centre.
            SceneRun run = new SceneRun().Scene("Paths", @"{ 'objects': [
                { 'name': 'N1', 'position': [0, 5, 10] }, { 'name': 'N2', 'position': [4, 5, 10] }, { 'name': 'Ride', 'position': [0, 5, 10] },
                { 'name': 'Nodes', 'components': [ { 'type': 'PlatformNodeFollowing', 'fields': { 'ToFollow': [ '@N1', '@N2' ], 'Speed': 4, 'ToMove': [ { 'ToMove': '@Ride' }, { 'Offset': 1 } ] } } ] },
                { 'name': 'S1', 'position': [0, 0, 20] }, { 'name': 'S2', 'position': [10, 0, 20] },
                { 'name': 'Rail', 'components': [ { 'type': 'Melbetix.Spline', 'fields': { 'Nodes': [ '@S1', '@S2' ] } } ] },
                { 'name': 'Car', 'position': [0, 0, 20], 'components': [ { 'type': 'Melbetix.Unity.Animation.MelbetixSplineAnimator',
                    'fields': { '_followSpline': '@Rail/Melbetix.Spline', '_followSplineOnStart': true, 'Speed': 10 } } ] },
                { 'name': 'Up' }, { 'name': 'Seat', 'position': [0, 14, -10] },
                { 'name': 'Wheel', 'position': [0, 10, -10], 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.FerrisWheelController',
                    'fields': { 'RotationSpeed': 90, 'PlatformRotationReference': '@Up', 'Platforms': [ { 'ToMove': '@Seat' } ] } } ] } ] }").Start("Paths").Frames(30);

            // 0.5 s at speed 4 is 2 along the 4-long leg from N1 to N2.
            Assert.Equal(2f, SceneRun.Find("Ride").transform.position.x, 0);
            // 0.5 s at speed 10 along the 10-long spline.
            Assert.Equal(5f, SceneRun.Find("Car").transform.position.x, 0);
            // 45 degrees round a radius of 4: x is -4 sin 45 = -2.83, and y is 10 + 4 cos 45 =
            // 12.83.
            Assert.Equal(new Vector3(-2.83f, 12.83f, -10f).ToString(), SceneRun.Find("Seat").transform.position.ToString());
            run.Frames(60);
            // Round the loop: out to N2 in a second, back towards N1.
            Assert.Equal(2f, SceneRun.Find("Ride").transform.position.x, 0);
            Assert.True(SceneRun.Find("Car").GetComponent<Melbetix.Unity.Animation.MelbetixSplineAnimator>().ReachedEnd);
            // The spline ends at 10. Reaching the end stops the car there.
            Assert.Equal(10f, SceneRun.Find("Car").transform.position.x, 2);
            // 135 degrees: y is 10 + 4 cos 135 = 7.17.
            Assert.Equal(new Vector3(-2.83f, 7.17f, -10f).ToString(), SceneRun.Find("Seat").transform.position.ToString());
            // Whatever angle the wheel is at, the rotation reference keeps the seat level.
            Assert.Equal(Quaternion.identity, SceneRun.Find("Seat").transform.rotation);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J34: the spawner fires its pooled projectile, which flies forward at its speed, hits the player for its damage
        // and goes back to the pool; the laser sequence switches its spawned emitters by each keyframe's mask (a missing
        // emitter location is skipped), the one aimed at the player hurting it once extended, and all end off; posts in
        // reach of each other get one electric arc stretched between them.
        [Fact]
        public void ProjectilesHitLasersFollowTheirSequenceAndArcsJoinPosts()
        {
            const string lasers = "Melbetix.SuperLucky.Gameplay.Obstacles.Lasers.";
            const string post = "{ 'type': 'Melbetix.SuperLucky.Obstacles.AutoArcOnStart', 'fields': { '_arcPrefab': '@prefab:Arc', '_arcRadius': 4 } }";
            // Cooldown 10 means only one bolt flies during the test. Each keyframe lasts 1.5 s,
            // and mask bit 0 is the first emitter, bit 1 the second. The player is invulnerable
            // for 1.5 s after each hit.
            SceneRun run = new SceneRun().Scene("Fire", @"{ 'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 2.0, 'radius': 0.4, 'center': [0, 1, 0] } },
                    { 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': 5, 'MaxHealth': 5, 'InvulnerableTimeAfterDamage': 1.5 } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Cannon', 'position': [-8, 1, 0], 'rotation': [0, 90, 0], 'components': [ { 'type': 'Melbetix.Unity.ProjectileSystem.ProjectileSpawner',
                    'fields': { 'ProjectilePrefab': '@prefab:Bolt', 'Cooldown': 10, 'Speed': 8, 'UseGravity': false } } ] },
                { 'name': 'Templates', 'active': false, 'children': [ { 'name': 'Laser', 'components': [ { 'type': '" + lasers + @"LaserEmitter',
                    'fields': { '_rayDistance': 10, '_rayVisual': '@Templates/Laser/Ray', '_warningVisual': '@Templates/Laser/Warn' } } ], 'children': [
                    { 'name': 'Ray', 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] }, { 'name': 'Warn', 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] } ] } ] },
                { 'name': 'P1', 'position': [0, 3, 8], 'components': [ " + post + @" ] }, { 'name': 'P2', 'position': [3, 3, 8], 'components': [ " + post + @" ] },
                { 'name': 'P3', 'position': [20, 3, 8], 'components': [ " + post + @" ] },
                { 'name': 'L1', 'position': [0, 1, -6] }, { 'name': 'L2', 'position': [5, 1, -6] },
                { 'name': 'Rig', 'components': [ { 'type': '" + lasers + @"LaserEmitterSpawner', 'fields': { '_laserEmitterPrefab': '@Templates/Laser', '_emitterLocations': [ '@L1', null, '@L2' ] } },
                    { 'type': '" + lasers + "LaserSequencePlayer', 'fields': { '_isPlaying': true, '_keyFrameDuration': 1.5, '_spawner': '@Rig/" + lasers + @"LaserEmitterSpawner', '_activeSequence': '@asset:Seq' } } ] } ],
              'prefabs': [ { 'name': 'Arc', 'components': [ { 'type': 'Melbetix.SuperLucky.Obstacles.ArcBetweenAnchors' } ] }, { 'name': 'Bolt', 'components': [ { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.5 } },
                    { 'type': 'Melbetix.Unity.ProjectileSystem.Projectile' }, { 'type': 'Melbetix.Unity.ProjectileSystem.ProjectileMover' } ] } ],
              'assets': [ { 'name': 'Seq', 'type': '" + lasers + "LaserSequence', 'fields': { '_keyFrames': [ { '_laserMask': 2 }, { '_laserMask': 0 }, { '_laserMask': 1 }, { '_laserMask': 0 } ] } } ] }").Start("Fire").Frames(72);

            CharacterHealth health = SceneRun.Get<CharacterHealth>("Player");
            var spawner = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Obstacles.Lasers.LaserEmitterSpawner>("Rig");
            // The null location is skipped, so L1 becomes emitter 0 and L2 emitter 1.
            Assert.Equal(2, spawner.EmitterCount);
            var aimed = (Melbetix.SuperLucky.Gameplay.Obstacles.Lasers.LaserEmitter)spawner.GetEmitter(0);
            var aside = (Melbetix.SuperLucky.Gameplay.Obstacles.Lasers.LaserEmitter)spawner.GetEmitter(1);
            GameObject bolt = Object.FindObjectOfType<Melbetix.Unity.ProjectileSystem.Projectile>().gameObject;
            Assert.InRange(bolt.transform.position.x, -3f, -1f);
            Assert.Equal(5, health.CurrentHealth);
            // At 1.2 s, the first keyframe's mask is 2, which extends only L2's emitter.
            Assert.Equal("Hidden Extended", aimed.State + " " + aside.State);
            run.Frames(48);
            // The bolt has hit once, and has been returned to the pool, so it is inactive.
            Assert.Equal(4, health.CurrentHealth);
            Assert.False(bolt.activeSelf);
            // From 1.5 s to 3 s, the mask is 0.
            Assert.Equal("Hidden Hidden", aimed.State + " " + aside.State);
            run.Frames(120);
            // From 3 s to 4.5 s, the mask is 1, which extends L1's emitter, aimed at the player 6
            // away.
            Assert.Equal("Extended Hidden", aimed.State + " " + aside.State);
            // The laser hits once. The 1.5 s invulnerability covers the rest of its 1.5 s on.
            Assert.Equal(3, health.CurrentHealth);
            run.Frames(150);
            // The last keyframe ends at 6 s, and all emitters stay off after it.
            Assert.Equal("Hidden Hidden", aimed.State + " " + aside.State);
            Assert.Equal(3, health.CurrentHealth);
            Assert.True(SceneRun.Get<Melbetix.SuperLucky.Gameplay.Obstacles.Lasers.LaserSequencePlayer>("Rig").IsDone);
            // One arc, stretched between the two posts in reach of each other; the far post has none.
            Transform arc = Assert.Single(Object.FindObjectsOfType<Melbetix.SuperLucky.Obstacles.ArcBetweenAnchors>()).transform;
            // P1 and P2 are 3 apart, inside the radius of 4, so the arc sits midway between them.
            // P3 is 20 away.
            Assert.Equal(new Vector3(1.5f, 3f, 8f), arc.position);
            // The arc's z scale is the distance between its posts.
            Assert.Equal(3f, arc.localScale.z, 3);
        }

        // J35: switch tiles touched by the player turn on; the counter reveals its reward when all are on, and a tile
        // touched after that is left alone.
        [Fact]
        public void SwitchTilesRevealRewardWhenAllAreOn()
        {
            string tile = "{ 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Tile' } }, { 'type': 'UnityEngine.Animator' }, "
                + "{ 'type': 'SwitchPlatform', 'fields': { 'CounterObject': '@Counter/SwitchPlatformCounter' } }";
            // The counter needs 2 tiles, A and B. C is touched after the reveal. The player box
            // slides along x at 6 a second, low enough to overlap each tile's top.
            SceneRun run = new SceneRun().Scene("Switches", @"{ 'objects': [
                { 'name': 'Counter', 'components': [ { 'type': 'SwitchPlatformCounter', 'fields': { 'CountValue': 2, 'Reward': '@Reward', 'Platforms': [ '@A/SwitchPlatform', '@B/SwitchPlatform' ] } } ] },
                { 'name': 'Reward' },
                { 'name': 'A', 'components': [ " + Box + ", " + tile + @" ] },
                { 'name': 'B', 'position': [3, 0, 0], 'components': [ " + Box + ", " + tile + @" ] },
                { 'name': 'C', 'position': [6, 0, 0], 'components': [ " + Box + ", " + tile + @" ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [-2, 0.9, 0], 'components': [ " + Box + @",
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [6, 0, 0] } } ] } ],
              'assets': [ { 'name': 'Tile', 'path': 'Materials/Tile', 'type': 'UnityEngine.Material', 'fields': { } } ] }").Start("Switches").Frames(1);

            // The reward stays hidden until the count is reached.
            Assert.False(SceneRun.Find("Reward").activeSelf);
            run.Frames(120);
            Assert.True(SceneRun.Find("Reward").activeSelf);
            Assert.True(SceneRun.Get<SwitchPlatformCounter>("Counter").Revealed);
            Assert.Equal(Color.green, SceneRun.Get<MeshRenderer>("B").material.color);
            // C was touched after the reveal, so it is left alone.
            Assert.Equal(Color.red, SceneRun.Get<MeshRenderer>("C").material.color);
        }
    }
}
