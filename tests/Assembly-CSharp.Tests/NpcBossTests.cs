/*
 * Scene-driven tests for NPCs and bosses. Each test composes a scene from JSON fragments: the
 * Player, Lucky, Level and Setup constants, per-test templates filled in by string Replace, and
 * the Turret builder. It then starts the scene and advances it frame by frame to check states,
 * positions, logs and shared triggers. Boss tests drive BossController phases, whose named actions
 * are answered by components with a matching action name. Several tests record a controller's
 * state each frame and compare the sequence of distinct states, so what they pin down is the exact
 * order of transitions.
 */
using System.Linq;
using Melbetix.SuperLucky.Gameplay.BossBattle;
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Events;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    /// <summary>
    /// Templates here use placeholders such as NAME, X, NB, MORE, STUN, GHOST and TILE, filled with
    /// string.Replace. Replace changes every occurrence, so a template must not contain a
    /// placeholder's text anywhere else, or that text is replaced too.
    /// </summary>
    public class NpcBossTests
    {
        // J30: a lobbable bomb held by the player shows its arc to where the camera aims; thrown, it flies primed, explodes on the
        // floor and blasts a crate towards the camera. Then the boss's phase asks its platform-moving tentacle event controller and
        // its smashing tentacle: the first tells the pushing tentacle (over the global events) to reach its push point, shove its
        // platform one move along and hide; the second rises from hiding over the platform nearest the player, smashes down on it
        // (its breakable part shakes loose and falls), tells the boss it is done, rises again after its delay and hides.
        [Fact]
        public void LobbedBombBlastsAndTentaclesSmashAndMovePlatforms()
        {
            // Player is the bare controller at z -20, and the Bomb is its child 1 unit up, held
            // kinematic. Phase 0 waits 1.5 s, then runs 'shift' and 'smash'; no component answers
            // to phase 1's 'nothing'. Shifter and Tentacle listen on the Boss's LocalEvents
            // through EventOverride. MoveChance 1 makes the shift happen when asked, moving the
            // Raft 2 units. The Tentacle starts at its hide point (0, -5, 10), Tip 1 below it, and
            // smashes from High (y 5) to Land (y 0) over Plat at the origin.
            SceneRun run = new SceneRun().Scene("Smash", @"{ 'objects': [ " + Player + @",
                { 'name': 'Boss', 'components': [ { 'type': 'Melbetix.Unity.Events.LocalEvents' }, { 'type': 'BossController', 'fields': { '_phases': [ { 'PhaseStartDelay': 1.5, 'Actions': [
                    { 'ActionName': 'shift', 'DelayAfterCompleted': 0.1 }, { 'ActionName': 'smash', 'DelayAfterCompleted': 3.0 } ] }, { 'Actions': [ { 'ActionName': 'nothing' } ] } ] } } ] },
                { 'name': 'Shifter', 'parent': 'Boss', 'components': [ { 'type': 'BossPlatformMovingTentacleEventController', 'fields': { '_actionName': 'shift',
                    'EventOverride': '@Boss/Melbetix.Unity.Events.LocalEvents', '_phaseSettings': [ { 'MoveChance': 1.0 } ], '_moveAmount': 2.0, '_completionDelay': 0.2 } } ] },
                { 'name': 'Raft', 'position': [6, 0, 0] }, { 'name': 'PHide', 'position': [10, -3, 0] }, { 'name': 'PPush', 'position': [8, 0, 0] },
                { 'name': 'Pusher', 'position': [10, -3, 0], 'components': [ { 'type': 'BossPlatformMovingTentacleController', 'fields': { '_hidePosition': '@PHide',
                    '_pushPosition': '@PPush', '_platformToMove': '@Raft', '_moveSpeed': 4.0, '_randomDelay': 0.0 } } ] },
                { 'name': 'Plat' }, { 'name': 'Pad', 'parent': 'Plat', 'components': [ { 'type': 'MappedTransform', 'fields': { '_groupName': 'boulder_spawn' } } ] },
                { 'name': 'Breakable', 'parent': 'Plat', 'components': [ { 'type': 'UnityEngine.BoxCollider' } ] },
                { 'name': 'High', 'position': [0, 5, 0] }, { 'name': 'Land', 'position': [0, 0, 0] }, { 'name': 'THide', 'position': [0, -5, 10] },
                { 'name': 'Tentacle', 'parent': 'Boss', 'position': [0, -5, 10], 'components': [ { 'type': 'BossSmashingTentacleController', 'fields': { '_actionName': 'smash',
                    'EventOverride': '@Boss/Melbetix.Unity.Events.LocalEvents', '_phaseSettings': [ { 'MinDelayBetweenHits': 0.5, 'MaxDelayBetweenHits': 0.5 } ],
                    '_hidePosition': '@THide', '_smashHeight': '@High', '_smashLandHeight': '@Land', '_end': '@Tip', '_riseDelay': 0.5 } } ] },
                { 'name': 'Tip', 'parent': 'Tentacle', 'position': [0, -1, 0] },
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings', 'fields': { '_deathY': -20 } } ] },
                { 'name': 'Cam', 'tag': 'MainCamera', 'position': [0, 4, -24], 'rotation': [10, 0, 0], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Floor', 'position': [0, -1, -13], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [10, 1, 10] } } ] },
                { 'name': 'Crate', 'position': [0, 0.5, -11], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'UnityEngine.BoxCollider' } ] },
                { 'name': 'Bomb', 'parent': 'Player', 'position': [0, 1, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } },
                  { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } }, { 'type': 'LobbableBombController', 'fields': { '_lobSpeed': 8.0, '_maximumLobSpeed': 10.0,
                    '_numSegments': 4, '_arcIndicatorPrefab': '@prefab:Dot' } } ] } ],
              'prefabs': [ { 'name': 'Dot' }, { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'GameConfiguration' } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }").Start("Smash");
            // The Camera at (0, 4, -24), pitched 10 degrees down, sets the aim point. The Floor,
            // centred at z -13, and the Crate, at z -11, sit between the camera and the player.
            var tentacle = SceneRun.Get<BossSmashingTentacleController>("Tentacle");
            var bomb = SceneRun.Get<LobbableBombController>("Bomb");
            run.Frames(2);
            // Arc dots are spawned as children named Dot(Clone), and _numSegments 4 gives four of
            // them. The last dot must land ahead of the player (z over -15) and below y 0.5, near
            // the floor top at y -0.5.
            var dots = bomb.GetComponentsInChildren<Transform>().Where(t => t.name == "Dot(Clone)").ToArray();
            Assert.True(bomb.IsHeld && bomb.TargetInRange && dots.Length == 4 && dots.All(d => d.gameObject.activeSelf) && dots[3].position.z > -15f && dots[3].position.y < 0.5f);
            // The throw is made by hand: the body goes dynamic and a ThrownEvent with zero
            // velocity is sent, so any flight comes from the bomb's own lob speed.
            bomb.GetComponent<Rigidbody>().isKinematic = false;
            bomb.transform.SendEvent(new Melbetix.SuperLucky.Gameplay.Pickups.PickupController.ThrownEvent(SceneRun.Find("Player").transform, Vector3.zero));
            run.Frames(20);
            // 20 frames later the bomb is primed, its dots are hidden, and it has passed z -18.5,
            // 1.5 units on from the player's z of -20.
            Assert.True(bomb.IsPrimed && !dots[0].gameObject.activeSelf && bomb.transform.position.z > -18.5f);
            // After 60 more frames the bomb has exploded and been destroyed; a destroyed Unity
            // object compares equal to null. The Crate at z -11 was blasted back towards the
            // camera, moving along -z faster than 5 and upwards faster than 3.
            run.Frames(60);
            Vector3 pushed = SceneRun.Get<Rigidbody>("Crate").velocity;
            Assert.True(bomb == null && pushed.z < -5f && pushed.y > 3f);
            // The loop runs 600 single frames. It records the tentacle's state and Tip position
            // only when the state changes, and the Pusher's x on every frame. The asserts then see
            // the order of states and the pusher's closest approach to its push point.
            var seen = new System.Collections.Generic.List<(BossSmashingTentacleController.TentacleState, Vector3)>();
            float[] pusherX = new float[600];
            for (int i = 0; i < 600; i++)
            {
                run.Frames(1);
                if (seen.Count == 0 || seen[^1].Item1 != tentacle.State)
                {
                    seen.Add((tentacle.State, SceneRun.Find("Tip").transform.position));
                }
                pusherX[i] = SceneRun.Find("Pusher").transform.position.x;
            }
            // Seven entries with Hidden at both ends: seen[0] Hidden, 1 Waiting, 2 Backswing, 3
            // Falling, 4 Rising, 5 Hiding, 6 Hidden.
            Assert.Equal("Hidden Waiting Backswing Falling Rising Hiding Hidden", string.Join(" ", seen.Select(s => s.Item1)));
            // On entering Backswing the tip is above y 4 and over z 0, the platform at the origin,
            // not the hide point's z of 10. On entering Rising it is exactly at Land's y of 0. On
            // entering Hiding it has risen past y 4.5 again.
            Assert.True(seen[2].Item2.y > 4f && System.Math.Abs(seen[2].Item2.z) < 1f && seen[4].Item2.y == 0f && seen[5].Item2.y > 4.5f);
            GameObject broken = SceneRun.Find("Breakable");
            // The tip ends within 0.01 of THide. The Breakable has either been destroyed or fallen
            // below y -5.
            Assert.True((SceneRun.Find("Tip").transform.position - SceneRun.Find("THide").transform.position).magnitude < 0.01f && (broken == null || broken.transform.position.y < -5f));
            // The Raft keeps x 6 and has moved between 1.6 and 2.1 along z in either direction,
            // matching the 2.0 move amount. On some frame the Pusher came within 0.4 of its push x
            // of 8, and it ends within 0.4 of its hide point (10, -3, 0).
            Vector3 raft = SceneRun.Find("Raft").transform.position, pusher = SceneRun.Find("Pusher").transform.position;
            Assert.True(raft.x == 6f && System.Math.Abs(raft.z) is > 1.6f and < 2.1f && pusherX.Min() < 8.4f && (pusher - new Vector3(10, -3, 0)).magnitude < 0.4f);
            // With both actions completed the boss is in phase 1, and no exception was logged
            // during the 600 frames.
            Assert.Equal(1, SceneRun.Get<BossController>("Boss").CurrentPhase);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J30: a sweeping tentacle asked for by the boss's phase rises to a side, swings across once the animator is ready and
        // hides again (telling the boss the action is done); a boss hazard attacks at once, stands still while its attack clip
        // plays, then closes in along its approach lane towards the player until its attack delay has passed.
        [Fact]
        public void SweepingTentacleAndBossHazardAttackInTurn()
        {
            // Phase 0 has one 'sweep' action. The Tentacle's animator goes from Down to the
            // Ready-tagged state on SwipingLeft or SwipingRight, and back when Active is false.
            // The sweep runs between Left (x -6) and Right (x 6), hiding at y -5. The Hazard
            // starts at x -8, level with its Lane anchor at x 0. Its 0.5 s Attack clip calls
            // OnAttackBegin at 0.05 s and OnAttackEnd at 0.45 s.
            SceneRun run = new SceneRun().Scene("Sweep", @"{ 'objects': [ " + Player + @",
                { 'name': 'Boss', 'components': [ { 'type': 'Melbetix.Unity.Events.LocalEvents' }, { 'type': 'BossController', 'fields': { '_phases': [
                    { 'Actions': [ { 'ActionName': 'sweep', 'DelayAfterCompleted': 0.2 } ] }, { 'Actions': [ { 'ActionName': 'none' } ] } ] } } ] },
                { 'name': 'Left', 'position': [-6, 0, 0] }, { 'name': 'Right', 'position': [6, 0, 0] }, { 'name': 'Hide', 'position': [0, -5, 0] },
                { 'name': 'Tentacle', 'parent': 'Boss', 'position': [0, -5, 0], 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Down', 'transitions': [ { 'when': 'SwipingLeft', 'to': 'Ready' }, { 'when': 'SwipingRight', 'to': 'Ready' } ] },
                    { 'name': 'Ready', 'tag': 'Ready', 'transitions': [ { 'when': '!Active', 'to': 'Down' } ] } ] } },
                  { 'type': 'BossSweepingTentacleController', 'fields': { '_actionName': 'sweep', 'EventOverride': '@Boss/Melbetix.Unity.Events.LocalEvents',
                    '_phaseSettings': [ { 'SwipeSpeed': 8 } ], 'LeftSweepPosition': '@Left', 'RightSweepPosition': '@Right', '_hidePosition': '@Hide',
                    'Animator': '@Tentacle/UnityEngine.Animator' } } ] },
                { 'name': 'Lane', 'position': [0, 0, 5] },
                { 'name': 'Hazard', 'position': [-8, 0, 5], 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Idle', 'transitions': [ { 'when': 'Attack', 'to': 'Attack' } ] }, { 'name': 'Attack', 'length': 0.5, 'transitions': [ { 'to': 'Idle' } ],
                      'events': [ { 'time': 0.05, 'function': 'OnAttackBegin' }, { 'time': 0.45, 'function': 'OnAttackEnd' } ] } ] } },
                  { 'type': 'BossHazard', 'fields': { '_animator': '@Hazard/UnityEngine.Animator', '_approachAnchor': '@Lane', '_attackDelay': 1.0 } } ] } ] }").Start("Sweep");
            var tentacle = SceneRun.Get<BossSweepingTentacleController>("Tentacle");
            var hazard = SceneRun.Get<Animator>("Hazard");
            // This records the same way as the smash test: state and tentacle position on each
            // change of state, and the Hazard's x on every frame, for 200 frames.
            var seen = new System.Collections.Generic.List<(BossSweepingTentacleController.TentacleState, Vector3)>();
            float[] hazardX = new float[200];
            for (int i = 0; i < 200; i++)
            {
                run.Frames(1);
                if (seen.Count == 0 || seen[^1].Item1 != tentacle.State)
                {
                    seen.Add((tentacle.State, tentacle.transform.position));
                }
                hazardX[i] = hazard.transform.position.x;
            }
            // There is no leading Hidden entry, because the tentacle is already Waiting after the
            // first frame. seen[1] is Backswing, seen[3] Hiding and seen[4] Hidden.
            Assert.Equal("Waiting Backswing Swinging Hiding Hidden", string.Join(" ", seen.Select(s => s.Item1)));
            // Backswing starts at a side (|x| over 5.5, near y 0). Hiding starts on the opposite
            // side, so the two x values have opposite signs and a product below -30, as -6 × 6 =
            // -36 would give.
            Assert.True(System.Math.Abs(seen[1].Item2.x) > 5.5f && seen[1].Item2.y > -0.5f && seen[3].Item2.x * seen[1].Item2.x < -30f);
            // Hidden ends at the hide point's y of -5, compared to 0 decimal places, and the boss
            // has moved on to phase 1.
            Assert.Equal(-5f, seen[4].Item2.y, 0);
            Assert.Equal(1, SceneRun.Get<BossController>("Boss").CurrentPhase);
            // The Hazard's x is equal at indices 1 and 20 and already right of -8, so it moved
            // within the first two frames and then stood still for the clip. It is past -3 by
            // index 60, equal again at 95 and 105 for a second stop, and by 199 it has reached x
            // 0, the Lane's x.
            Assert.True(hazardX[1] == hazardX[20] && hazardX[20] > -8f && hazardX[60] > -3f && hazardX[95] == hazardX[105] && hazardX[199] > -0.01f);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J30: the boss's damage controller passes a hit to its action controller's "on_damage" response only while it can take
        // damage; its spawner (driven by the throw clip's events) draws a small projectile at the hand, launches it down its spline
        // growing as it goes, and a projectile left alone fizzles at the end, while one swiped back rides the return spline home,
        // bursts on the boss and makes it respond; drawing on a filled hand is refused by the spawner's own check.
        [Fact]
        public void BossSplineProjectileIsSwipedBackAtTheBoss()
        {
            // The Boss's Throw clip calls DrawProjectile at 0.1 s and LaunchProjectile at 0.3 s;
            // Stagger lasts 5 s and lists no transition. The action controller turns the
            // 'on_damage' response into Hurt and 'orb_back' into Stagger. Out runs from Hand (z
            // 10) straight to Far (z 0), while Back runs from Hand through Side (x 6, z 5) to Far.
            // Orbs scale from 0 to 1 along the spline and return at twice their speed.
            SceneRun run = new SceneRun().Scene("Orbs", @"{ 'objects': [ " + Player + @",
                { 'name': 'Boss', 'position': [0, 0, 12], 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Idle', 'transitions': [ { 'when': 'Throw', 'to': 'Throw' }, { 'when': 'Hurt', 'to': 'Hurt' }, { 'when': 'Stagger', 'to': 'Stagger' } ] },
                    { 'name': 'Throw', 'length': 0.5, 'events': [ { 'time': 0.1, 'function': 'DrawProjectile' }, { 'time': 0.3, 'function': 'LaunchProjectile' } ], 'transitions': [ { 'to': 'Idle' } ] },
                    { 'name': 'Hurt', 'length': 0.5, 'transitions': [ { 'to': 'Idle' } ] }, { 'name': 'Stagger', 'length': 5.0 } ] } },
                  { 'type': 'Melbetix.SuperLucky.Sequences.AnimationActionController', 'fields': { '_animator': '@Boss/UnityEngine.Animator', '_actions': [],
                    '_triggers': [ { '_responseTrigger': 'on_damage', '_animationTrigger': 'Hurt' }, { '_responseTrigger': 'orb_back', '_animationTrigger': 'Stagger' } ] } },
                  { 'type': 'BossDamageController' },
                  { 'type': 'BossSplineProjectileSpawner', 'fields': { '_splines': [ '@Out/Melbetix.Spline' ], '_returnSpline': '@Back/Melbetix.Spline',
                    '_spawnAnchors': [ '@Hand' ], '_projectilePrefabs': [ '@prefab:Orb' ], '_projectileReturnedResponse': 'orb_back' } } ] },
                { 'name': 'Hand', 'position': [0, 2, 10] }, { 'name': 'Far', 'position': [0, 2, 0] }, { 'name': 'Side', 'position': [6, 2, 5] }, { 'name': 'Out', 'components': [ { 'type': 'Melbetix.Spline', 'fields': { 'Nodes': [ '@Hand', '@Far' ] } } ] },
                { 'name': 'Back', 'components': [ { 'type': 'Melbetix.Spline', 'fields': { 'Nodes': [ '@Hand', '@Side', '@Far' ] } } ] } ],
              'prefabs': [ { 'name': 'Orb', 'components': [ { 'type': 'BossSplineProjectile', 'fields': { '_speed': 5.0, '_scaleOverSpline': [[0, 0], [1, 1]],
                    '_initialLerpDuration': 0.1, '_returnOnSwipe': true, '_returnSpeedMultiplier': 2.0 } } ] } ] }").Start("Orbs").Frames(2);
            var boss = SceneRun.Get<Animator>("Boss");
            var damage = SceneRun.Get<BossDamageController>("Boss");
            // Orb() returns the orb in the scene or null. Is() tests the current state on animator
            // layer 0.
            BossSplineProjectile Orb() => Object.FindObjectOfType<BossSplineProjectile>();
            bool Is(string state) => boss.GetCurrentAnimatorStateInfo(0).IsName(state);
            // With damage switched off, TryDamage leaves the boss in Idle. After OnDamageReady the
            // same call reaches the 'on_damage' response and Hurt. Frames returns the run, so the
            // != null test just runs the frames inside the assertion.
            damage.SetCanTakeDamage(false);
            damage.TryDamage();
            Assert.True(run.Frames(2) != null && Is("Idle"));
            damage.OnDamageReady();
            damage.TryDamage();
            Assert.True(run.Frames(2) != null && Is("Hurt"));
            // After 40 frames the Hurt clip is over. The Throw trigger then plays its clip, and
            // within 12 frames the DrawProjectile event has put an orb on the Hand at a scale of
            // 0.25.
            run.Frames(40);
            boss.SetTrigger("Throw");
            run.Frames(12);
            Assert.True(Orb().transform.parent == SceneRun.Find("Hand").transform && System.Math.Abs(Orb().transform.localScale.x - 0.25f) < 0.01f);
            // A second DrawProjectile while the hand holds an orb logs and spawns nothing, so one
            // orb remains.
            SceneRun.Get<BossSplineProjectileSpawner>("Boss").DrawProjectile();
            Assert.True(SceneRun.Logged("already has a projectile") && Object.FindObjectsOfType<BossSplineProjectile>().Length == 1);
            // 40 frames on, LaunchProjectile has freed the orb from the hand. It is between z 9
            // and 3 on its way to Far, its scale grown past 0.3 but still short of 0.95.
            run.Frames(40);
            Assert.True(Orb().transform.parent == null && Orb().transform.position.z is > 3f and < 9f && Orb().transform.localScale.x is > 0.3f and < 0.95f);
            // Left alone for 120 more frames, the orb reaches the end and is gone, and the boss is
            // back in Idle.
            run.Frames(120);
            Assert.True(Orb() == null && Is("Idle"));
            // A second throw; after 60 frames the orb is in flight, and a swipe from the player's
            // transform pushing forward is sent to it.
            boss.SetTrigger("Throw");
            run.Frames(60);
            Orb().transform.SendEvent(new SwipeInteractionEvent(SceneRun.Find("Player").transform, null, 1, 0, Vector3.forward, 1f, 1f));
            run.Frames(4);
            // Four frames later the orb is on the return spline: right of x 0.5, towards Side, and
            // past z 7, towards the boss. The boss has not yet staggered.
            Assert.True(Orb().transform.position.x > 0.5f && Orb().transform.position.z > 7f && !Is("Stagger"));
            run.Frames(20);
            // Within 20 more frames the orb has burst on the boss, and the 'orb_back' response has
            // played Stagger.
            Assert.True(Orb() == null && Is("Stagger"));
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J30/J31: the barrage launcher fires its count of falling shots at the platforms its target provider picks (fewest standing
        // neighbours first, each kept back for a cooldown); a platform hit by a boss shot falls and is never picked again, one hit
        // by anything else stands; the meta state swaps the shot kind and fizzling clears the shots in the air.
        [Fact]
        public void BarrageTargetsAndBreaksTheButtonsBossPlatforms()
        {
            // NAME, X and NB are filled in per platform, NB being the list of neighbour
            // references. P1 (x -4) and P3 (x 4) each neighbour P2 only, and P2 (x 0) neighbours
            // both. Sorting by fewest neighbours therefore puts P1 and P3 before P2.
            string pad = @"{ 'name': 'NAME', 'position': [X, 0, 0], 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'length': 1.0 } ] } },
                { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform', 'fields': { '_animator': '@NAME/UnityEngine.Animator', 'Neighbors': [ NB ] } } ] }";
            SceneRun run = new SceneRun().Scene("Barrage", @"{ 'objects': [ " + Player + ", " + pad.Replace("NAME", "P1").Replace("X", "-4").Replace("NB", "'@P2/Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform'")
                + ", " + pad.Replace("NAME", "P2").Replace("X", "0").Replace("NB", "'@P1/Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform', '@P3/Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform'")
                + ", " + pad.Replace("NAME", "P3").Replace("X", "4").Replace("NB", "'@P2/Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform'") + @",
                { 'name': 'Provider', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatformTargetProvider', 'fields': { '_sortingMode': 'ByFewestNeighbors',
                    '_platforms': [ '@P1/Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform', '@P2/Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform', '@P3/Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform' ] } } ] },
                { 'name': 'Cannon', 'position': [0, 10, 0], 'components': [ { 'type': 'BossBarrageLauncher', 'fields': { '_launchRate': 10.0, '_launchOrigin': '@Cannon', '_barrageOnLaserActivation': true,
                    '_horizontalOffsetRadius': 0.0, '_projectilePrefabs': [ '@prefab:Shot', '@prefab:BigShot' ], '_targetProvider': '@Provider/Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatformTargetProvider' } } ] } ],
              'prefabs': [ { 'name': 'Shot', 'components': [ { 'type': 'BossProjectileFalling', 'fields': { 'Speed': 4.0, 'ArcHeight': 0.0 } } ] },
                { 'name': 'BigShot', 'components': [ { 'type': 'BossProjectileFalling', 'fields': { 'Speed': 4.0, 'ArcHeight': 0.0 } } ] } ] }").Start("Barrage").Frames(2);
            // Shots() returns every falling projectile, sorted left to right by x.
            var cannon = SceneRun.Get<BossBarrageLauncher>("Cannon");
            BossProjectileFalling[] Shots() => Object.FindObjectsOfType<BossProjectileFalling>().OrderBy(s => s.transform.position.x).ToArray();
            // With _barrageOnLaserActivation set, turning the laser on fires the barrage. 30
            // frames later there are three shots, one per platform: left of x 0, at x 0 and right
            // of it.
            cannon.SetLaserActive(true);
            run.Frames(30);
            var shots = Shots();
            Assert.Equal(3, shots.Length);
            Assert.True(shots[0].transform.position.x < -0.5f && System.Math.Abs(shots[1].transform.position.x) < 0.01f && shots[2].transform.position.x > 0.5f);

            // Hit sends a damage event to a platform with the given object as its source; which
            // source it is decides whether the platform breaks.
            void Hit(string pad, Component source) => SceneRun.Find(pad).transform.SendEvent(new DamageInteractionEvent(source.transform, DamageType.Default, 1, DeathType.Damage, Vector3.down, 0.5f));
            // P1, hit by a boss shot, turns Invalid and sets its animator's ShouldFall. P3, hit
            // with the Player as source, stays valid.
            Hit("P1", shots[0]);
            Hit("P3", SceneRun.Find("Player").transform);
            var p1 = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform>("P1");
            Assert.True(p1.Invalid && SceneRun.Get<Animator>("P1").GetBool("ShouldFall"));
            Assert.False(SceneRun.Get<Melbetix.SuperLucky.Gameplay.Platforms.ButtonsBossPlatform>("P3").Invalid);
            // FizzleProjectiles leaves no shot after two frames.
            cannon.FizzleProjectiles();
            run.Frames(2);
            Assert.Empty(Shots());

            // After 130 more frames the meta state picks the second prefab, BigShot, for two
            // single launches. Both shots head for x 0 or more, so P1, now invalid, is not picked
            // again.
            run.Frames(130);
            cannon.SetMetaState(true);
            cannon.LaunchSingle();
            cannon.LaunchSingle();
            run.Frames(10);
            shots = Shots();
            Assert.True(shots.Length == 2 && shots.All(s => s.name.StartsWith("BigShot") && s.transform.position.x > -0.01f));
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J31: the target smash phase turns its targets (found by mapped name, sorted left to right) frame by frame; a bad face
        // hit hurts the player, a good one blanks every target and ends the action, and the next phase shows the next good faces.
        [Fact]
        public void TargetSmashRewardsGoodFacesAndPunishesBadOnes()
        {
            // Each target is mapped into the 'smash_target' group, has two good faces (children A
            // and B) and turns over 0.1 s.
            string target = @"{ 'name': 'NAME', 'position': [X, 2, 0], 'components': [ { 'type': 'MappedTransform', 'fields': { '_groupName': 'smash_target' } },
                { 'type': 'TargetSmashTargetController', 'fields': { 'GoodFaces': [ '@NAME/A', '@NAME/B' ], 'TweenDuration': 0.1 } } ],
                'children': [ { 'name': 'A' }, { 'name': 'B' } ] }";
            // Right (x 2) is listed before Left (x -2), but sorting left to right gives Left index
            // 0, so each frame's first state goes to Left. The phase's frames alternate [Good,
            // Bad] and [Bad, Good] every 0.5 s.
            SceneRun run = new SceneRun().Scene("Smash", @"{ 'objects': [ " + Player + @",
                { 'name': 'Boss', 'components': [ { 'type': 'BossController', 'fields': { '_phases': [ { 'Actions': [ { 'ActionName': 'smash', 'DelayAfterCompleted': 0.2 } ] },
                    { 'Actions': [ { 'ActionName': 'smash' } ] } ] } },
                  { 'type': 'TargetSmashMinigameController', 'fields': { '_actionName': 'smash', '_phaseSettings': [ { 'FrameDelay': 0.5, 'Frames': [
                    { 'States': [ 'Good', 'Bad' ] }, { 'States': [ 'Bad', 'Good' ] } ] } ] } } ] },
                " + target.Replace("NAME", "Right").Replace("X", "2") + ", " + target.Replace("NAME", "Left").Replace("X", "-2") + @" ] }").Start("Smash").Frames(40);
            var left = SceneRun.Get<TargetSmashTargetController>("Left");
            var right = SceneRun.Get<TargetSmashTargetController>("Right");
            var boss = SceneRun.Get<BossController>("Boss");
            // At frame 40 Left is Good and facing forward with good face A shown and B hidden, and
            // Right is Bad.
            Assert.Equal(TargetSmashTargetController.FaceState.Good, left.State);
            Assert.Equal(TargetSmashTargetController.FaceState.Bad, right.State);
            Assert.True(Quaternion.Angle(left.transform.rotation, Quaternion.identity) < 1f);
            Assert.True(SceneRun.Find("A").activeSelf && !SceneRun.Find("B").activeSelf);
            // 30 frames on, the next frame has swapped the two.
            run.Frames(30);
            Assert.Equal(TargetSmashTargetController.FaceState.Bad, left.State);
            Assert.Equal(TargetSmashTargetController.FaceState.Good, right.State);

            // Hit sends damage to a target with the target itself as source.
            void Hit(Component c) => c.transform.SendEvent(new DamageInteractionEvent(c.transform, DamageType.Default, 1, DeathType.Damage, Vector3.forward, 0.5f));
            // Hitting the Bad target on the left kills the player and leaves the phase at 0.
            Hit(left);
            Assert.True(SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player").IsDead);
            Assert.Equal(0, boss.CurrentPhase);
            // Hitting the Good target on the right blanks it at once, so it reads Bad. 20 frames
            // later, past the 0.2 s delay after completion, phase 1 has started, and the next good
            // face, B, is shown.
            Hit(right);
            Assert.Equal(TargetSmashTargetController.FaceState.Bad, right.State);
            run.Frames(20);
            Assert.Equal(1, boss.CurrentPhase);
            Assert.True(!SceneRun.Find("A").activeSelf && SceneRun.Find("B").activeSelf);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J30/J31: the swamp monster's eyes (boss events through their override node, hits on their own) take one hit
        // each; with both hit the boss goes to its next phase: the eyes open again, the head rises to its show point and
        // the phase action shifts the platforms; in phase two the platform rumbles, drops its rope and sinks away.
        [Fact]
        public void SwampMonsterEyesDriveItsPhases()
        {
            // Each eye has its own LocalEvents for hits and listens to the boss through
            // EventOverride.
            string eye = @"{ 'name': 'NAME', 'parent': 'Boss', 'components': [ { 'type': 'Melbetix.Unity.Events.LocalEvents' },
                { 'type': 'BossEyeController', 'fields': { 'EventOverride': '@Boss/Melbetix.Unity.Events.LocalEvents' } } ] }";
            // No phase moves on by itself when its actions end. The head starts at y -5 and rises
            // to Show at y 3 over 0.5 s; the 100 s celebration delay keeps the celebration out of
            // the run. 'shift_platforms' enables Shifted. The Platform waits for phase 2, then
            // rumbles for 0.2 s, destroys the Rope and moves down over 1 s towards (10, -20, 0).
            SceneRun run = new SceneRun().Scene("Swamp", @"{
              'objects': [ " + Player + ", " + Level + @",
                { 'name': 'Boss', 'components': [ { 'type': 'Melbetix.Unity.Events.LocalEvents' }, { 'type': 'BossController', 'fields': { '_phases': [
                        { 'Actions': [ { 'ActionName': 'nothing' } ], 'MoveToNextPhaseWhenActionsAreCompleted': false },
                        { 'Actions': [ { 'ActionName': 'nothing' } ], 'MoveToNextPhaseWhenActionsAreCompleted': false },
                        { 'Actions': [ { 'ActionName': 'nothing' } ], 'MoveToNextPhaseWhenActionsAreCompleted': false } ] } },
                    { 'type': 'SwampMonsterController', 'fields': { '_headTransform': '@Head', '_headShowPosition': '@Show', '_riseDuration': 0.5, 'CelebrationBeginDelay': 100.0 } },
                    { 'type': 'BossPhaseEnableObject', 'fields': { '_actionName': 'shift_platforms', '_phaseSettings': [ { 'ToEnable': [ '@Shifted' ] } ] } } ] },
                " + eye.Replace("NAME", "Eye1") + ", " + eye.Replace("NAME", "Eye2") + @",
                { 'name': 'Head', 'position': [0, -5, 0] }, { 'name': 'Show', 'position': [0, 3, 0] }, { 'name': 'Shifted', 'active': false },
                { 'name': 'Down', 'position': [10, -20, 0] }, { 'name': 'Rope' },
                { 'name': 'Platform', 'position': [10, 0, 0], 'components': [ { 'type': 'MoveDownOnSwampMonsterPhase', 'fields': { 'TargetPhase': 2,
                    'TargetAnchor': '@Down', 'RumbleDuration': 0.2, 'MoveDuration': 1.0, 'ToDestroyOnMoveStart': '@Rope' } } ] } ],
              'prefabs': [ " + Setup + " ] }").Start("Swamp").Frames(30);
            var boss = SceneRun.Get<BossController>("Boss");
            var eye1 = SceneRun.Get<BossEyeController>("Eye1");
            var eye2 = SceneRun.Get<BossEyeController>("Eye2");
            // Each hit is followed by 20 frames so that its effects have run before the next
            // check.
            void Hit(BossEyeController e)
            {
                e.transform.SendEvent(new DamageInteractionEvent(e.transform, DamageType.Default, 1, DeathType.Damage, Vector3.forward, 0.5f));
                run.Frames(20);
            }

            // One hit marks Eye1 damaged and not vulnerable. A second hit on the same eye leaves
            // the phase at 0 while Eye2 is unhit.
            Hit(eye1);
            Assert.True(eye1.Damaged && !eye1.Vulnerable);
            Assert.False(eye2.Damaged);
            Hit(eye1);
            Assert.Equal(0, boss.CurrentPhase);

            // Eye2's hit makes both eyes damaged, so the boss goes to phase 1. Both eyes reset to
            // undamaged and vulnerable, and the platform shift has enabled Shifted.
            Hit(eye2);
            Assert.Equal(1, boss.CurrentPhase);
            Assert.True(!eye1.Damaged && eye1.Vulnerable && !eye2.Damaged);
            Assert.True(SceneRun.Find("Shifted").activeSelf);
            // 60 frames later the head is at y 3, and the Rope is still there, since phase 1 is
            // not the platform's target phase.
            run.Frames(60);
            Assert.Equal(3f, SceneRun.Find("Head").transform.position.y, 1);
            Assert.NotNull(SceneRun.Find("Rope"));

            // Both eyes again: phase 2 destroys the Rope as the move starts. 20 frames in, the
            // platform is partway down, between y -0.5 and -19, and 40 frames later it has been
            // destroyed.
            Hit(eye1);
            Hit(eye2);
            Assert.Equal(2, boss.CurrentPhase);
            Assert.Null(SceneRun.Find("Rope"));
            run.Frames(20);
            Assert.InRange(SceneRun.Find("Platform").transform.position.y, -19f, -0.5f);
            run.Frames(40);
            Assert.Null(SceneRun.Find("Platform"));
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        /// <summary>
        /// A bare player at z -20 with only its controller, no body or collider. Lucky is the full
        /// player standing on a floor.
        /// </summary>
        const string Player = @"{ 'name': 'Player', 'tag': 'Player', 'position': [0, 0, -20], 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }";

        // The player as the game builds it (body, capsule, input manager, controller), standing on a floor.
        internal const string Lucky = @"{ 'name': 'Ground', 'position': [0, -0.5, -10], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [80, 1, 80] } } ] },
            { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, -20], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }";

        // The game's Setup prefab (GameConfiguration, loaded by Game.EnsureSetup, with no services) and the level's settings, which
        // NPCs read (scoring off: a kill's score goes to the stat services these scenes leave out).
        internal const string Level = @"{ 'name': 'Level', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings', 'fields': { 'DisableScoring': true } } ] }";
        /// <summary>
        /// Belongs in a scene's 'prefabs' list, not its objects; its Services list is empty.
        /// </summary>
        internal const string Setup = @"{ 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [ ] } } ] }";

        /// <summary>
        /// TILE is replaced with the name of the floor's tile prefab: Tile, which has a
        /// DanceFloorTile, or Plain, which has none. The battle manager starts in Dancing and moves
        /// to RoundOver or Defeated on the two shared triggers. The disco ball listens for
        /// 'disco_swiped' and uses the one animator for both of its animator fields.
        /// </summary>
        const string Arena = @"{
          'objects': [
            { 'name': 'Boss', 'components': [
                { 'type': 'BossBattleManager', 'fields': { '_validStates': [ 'Dancing', 'RoundOver', 'Defeated' ], '_initialState': 'Dancing' } },
                { 'type': 'ChangeBossStateOnSharedTrigger', 'fields': { '_triggerToListenerFor': 'defeated_for_round', '_stateToChangeTo': 'RoundOver' } },
                { 'type': 'ChangeBossStateOnSharedTrigger', 'fields': { '_triggerToListenerFor': 'defeated_boss', '_stateToChangeTo': 'Defeated' } } ] },
            { 'name': 'Disco', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Up', 'length': 1.0 } ] } },
                { 'type': 'DiscoBallController', 'fields': { '_discoBallTailswipeTrigger': 'disco_swiped', '_triggerToSendOnDamageTaken': 'disco_hit',
                    '_discoBallAnimator': '@Disco/UnityEngine.Animator', '_meowmaladeAnimator': '@Disco/UnityEngine.Animator' } } ] },
            { 'name': 'Floor', 'components': [ { 'type': 'DanceFloor', 'fields': { '_tilePrefab': '@prefab:TILE', '_floorWidth': 5, '_floorHeight': 4 } } ] } ],
          'prefabs': [ { 'name': 'Tile', 'components': [ { 'type': 'DanceFloorTile' } ] }, { 'name': 'Plain', 'components': [ ] } ] }";

        /// <summary>
        /// Sends the swipe trigger the given number of times with no sender. It runs 2 frames after
        /// each send so that each swipe is handled before the next.
        /// </summary>
        static void Swipe(SceneRun run, int times)
        {
            for (int i = 0; i < times; i++)
            {
                SharedTrigger.Send("disco_swiped", null);
                run.Frames(2);
            }
        }

        // J31/J29: the dance floor lays its tiles; the disco ball takes tail swipes only while vulnerable, loses a round
        // every third hit, and the battle manager's state follows its shared triggers until the boss is beaten.
        [Fact]
        public void DiscoBallBossIsBeatenOverThreeRounds()
        {
            // A 5 by 4 floor lays 5 × 4 = 20 tiles. Three swipes before the ball is vulnerable
            // leave the state at Dancing.
            SceneRun run = new SceneRun().Scene("Disco", Arena.Replace("TILE", "Tile")).Start("Disco").Frames(5);
            Assert.Equal(20, SceneRun.Find("Floor").GetComponentsInChildren<MelbeTix.Superlucky.Gameplay.BossBattle.DanceFloorTile>().Length);
            var boss = SceneRun.Get<BossBattleManager>("Boss");
            var disco = SceneRun.Get<DiscoBallController>("Disco");

            Swipe(run, 3);
            Assert.Equal("Dancing", boss.GetCurrentState());

            // While vulnerable, three swipes end a round. Two more rounds of three swipes each
            // beat the boss: nine hits over three rounds.
            disco.SetStateToVulnerable();
            Swipe(run, 3);
            Assert.Equal("RoundOver", boss.GetCurrentState());
            for (int round = 0; round < 2; round++)
            {
                disco.SetStateToVulnerable();
                Swipe(run, 3);
            }
            Assert.Equal("Defeated", boss.GetCurrentState());
        }

        // J31: a dance floor whose tile prefab lacks the DanceFloorTile part says so and lays no tiles.
        [Fact]
        public void DanceFloorWithoutTilePartLaysNothing()
        {
            // With Plain as the tile prefab, the floor logs the missing component and lays no
            // children.
            new SceneRun().Scene("Disco", Arena.Replace("TILE", "Plain")).Start("Disco").Frames(5);
            Assert.True(SceneRun.Logged("NULL DanceFloorTile component on tile prefab Plain"));
            Assert.Equal(0, SceneRun.Find("Floor").transform.childCount);
        }

        // J30: the attack randomizer, asked again by the attack animation's events, runs through every easy pattern
        // once before any comes back.
        [Fact]
        public void AttackRandomizerUsesEveryPatternBeforeRepeating()
        {
            // The randomizer writes into the Boss animator's EasyAttack integer, choosing among
            // the 4 easy patterns.
            SceneRun run = new SceneRun().Scene("Attacks", @"{
              'objects': [ { 'name': 'Boss', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'length': 1.0 } ] } },
                { 'type': 'BossAttackRandomizer', 'fields': { 'ShouldRandomizeAttacks': true, 'NoRepeats': true, 'EasyPatterns': 4,
                    'AttackAnimations': '@Boss/UnityEngine.Animator' } } ] } ] }").Start("Attacks").Frames(2);
            var boss = SceneRun.Find("Boss");
            var animator = boss.GetComponent<Animator>();
            // The first value plus three more rolls make four. With NoRepeats set, the set must
            // hold 0, 1, 2 and 3, each pattern once.
            var seen = new System.Collections.Generic.HashSet<int> { animator.GetInteger("EasyAttack") };
            for (int i = 0; i < 3; i++)
            {
                boss.SendMessage("RandomizeEasyAnimation");
                seen.Add(animator.GetInteger("EasyAttack"));
            }
            Assert.Equal(new[] { 0, 1, 2, 3 }, System.Linq.Enumerable.OrderBy(seen, x => x));
        }

        // J30: the boss's phase requests its attacks in turn: the hammer swings (its clip's events drop the damage ring
        // at the hammer's contact point and end the action), enemies spawn at each spawn point, and the headbutt aims
        // at the player straight ahead, then, asked alone, at the player off to its left; an attack asked for by a
        // name no action has is reported.
        [Fact]
        public void BossAttacksRunWhenRequested()
        {
            // Namespace prefix for the three boss action types.
            string boss = "Melbetix.SuperLucky.Gameplay.Npc.Boss.";
            // Phase 0 waits 0.1 s, then runs Hammer, Spawn and Headbutt, each 0.1 s after the
            // previous one completes. The Smash clip's events spawn the ring at 0.3 s and complete
            // the action at 0.5 s. ButtCenter's only transition is to ButtLeft on HeadbuttLeft,
            // which the standalone headbutt below depends on. Hand sits 3 units in front of the
            // boss, towards the player at z -20.
            SceneRun run = new SceneRun().Scene("Attacks", @"{
              'objects': [ " + Lucky + ", " + Level + @",
                { 'name': 'Boss', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                        { 'name': 'Idle', 'length': 1.0, 'loop': true, 'transitions': [ { 'when': 'Hammer', 'to': 'Smash' }, { 'when': 'HeadbuttCenter', 'to': 'ButtCenter' },
                            { 'when': 'HeadbuttLeft', 'to': 'ButtLeft' }, { 'when': 'HeadbuttRight', 'to': 'ButtRight' } ] },
                        { 'name': 'Smash', 'length': 0.6, 'transitions': [ { 'to': 'Idle' } ],
                            'events': [ { 'time': 0.3, 'function': 'SpawnDamageRing' }, { 'time': 0.5, 'function': 'ActionCompleted' } ] },
                        { 'name': 'ButtCenter', 'length': 1.0, 'transitions': [ { 'when': 'HeadbuttLeft', 'to': 'ButtLeft' } ] },
                        { 'name': 'ButtLeft', 'length': 1.0 }, { 'name': 'ButtRight', 'length': 1.0 } ] } },
                    { 'type': 'BossController', 'fields': { '_phases': [ { 'PhaseStartDelay': 0.1, 'Actions': [ { 'ActionName': 'Hammer', 'DelayAfterCompleted': 0.1 },
                        { 'ActionName': 'Spawn', 'DelayAfterCompleted': 0.1 }, { 'ActionName': 'Headbutt' } ] } ] } },
                    { 'type': '" + boss + @"HammerBossAction', 'fields': { 'ActionName': 'Hammer', 'Animator': '@Boss/UnityEngine.Animator',
                        'HammerContactTransform': '@Hand', 'DamageRing': '@prefab:Ring' } },
                    { 'type': '" + boss + @"SpawnEnemiesBossAction', 'fields': { 'ActionName': 'Spawn', 'EnemyPrefab': '@prefab:Imp', 'SpawnTransforms': [ '@S1', '@S2' ] } },
                    { 'type': '" + boss + @"HeadbuttBossAction', 'fields': { 'ActionName': 'Headbutt', 'HeadButtAnimator': '@Boss/UnityEngine.Animator' } } ] },
                { 'name': 'Hand', 'parent': 'Boss', 'position': [0, 0, -3] }, { 'name': 'S1', 'position': [-6, 0, -5] }, { 'name': 'S2', 'position': [6, 0, -5] } ],
              'prefabs': [ { 'name': 'Ring', 'components': [ ] }, { 'name': 'Imp', 'components': [ ] }, " + Setup + " ] }").Start("Attacks").Frames(15);
            var animator = SceneRun.Get<Animator>("Boss");
            // At frame 15 the hammer action has started Smash, but the 0.3 s ring event has not
            // fired yet and no imps exist.
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Smash"));
            Assert.Null(SceneRun.Find("Ring(Clone)"));
            Assert.Null(SceneRun.Find("Imp(Clone)"));

            // At frame 75 the ring sits at the hammer contact's z of -3, with one imp at each
            // spawn point (x -6 and 6). The player stands straight ahead at x 0, so the headbutt
            // has played ButtCenter.
            run.Frames(60);
            Assert.Equal(-3f, SceneRun.Find("Ring(Clone)").transform.position.z, 2);
            var imps = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(Engine.LiveObjects(), go => go.name == "Imp(Clone)"));
            Assert.Equal(new[] { -6f, 6f }, System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Select(imps, go => go.transform.position.x), x => x));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("ButtCenter"));

            // With the player moved to x -8, asking for the headbutt alone picks the left
            // headbutt, reached from ButtCenter through its HeadbuttLeft transition.
            SceneRun.Find("Player").transform.position = new Vector3(-8f, 0.05f, -20f);
            SceneRun.Get<BossController>("Boss").DoStandaloneAction("Headbutt");
            run.Frames(2);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("ButtLeft"));
            // An action name that no component answers to is logged.
            SceneRun.Get<BossController>("Boss").DoStandaloneAction("Roar");
            Assert.True(SceneRun.Logged("Standalone action not handled:Roar"));
        }

        // J31: Tess's seat steps up by its offset on each trigger, goes home on the final one and says so; the battle
        // manager takes that trigger as its next state.
        [Fact]
        public void TessSeatStepsAndReturnsHome()
        {
            // The seat starts at y 1 and moves 2 up at speed 10 for each 'seat_step'. 'seat_final'
            // sends it home and then sends 'seat_home', which the battle manager turns into Done.
            SceneRun run = new SceneRun().Scene("Tess", @"{
              'objects': [
                { 'name': 'Seat', 'position': [0, 1, 0], 'components': [ { 'type': 'TessBossMovingSeat', 'fields': { '_listenTrigger': 'seat_step',
                    '_finalListenTrigger': 'seat_final', '_finalCompleteTrigger': 'seat_home', '_positionOffset': [0, 2, 0], '_moveSpeed': 10.0 } } ] },
                { 'name': 'Boss', 'components': [ { 'type': 'BossBattleManager', 'fields': { '_validStates': [ 'Fighting', 'Done' ], '_initialState': 'Fighting' } },
                    { 'type': 'ChangeBossStateOnSharedTrigger', 'fields': { '_triggerToListenerFor': 'seat_home', '_stateToChangeTo': 'Done' } } ] } ] }").Start("Tess").Frames(2);
            // Two steps sent together stack: after 60 frames the seat is at 1 + 2 × 2 = 5, and the
            // manager is still Fighting.
            SharedTrigger.Send("seat_step", null);
            SharedTrigger.Send("seat_step", null);
            run.Frames(60);
            Assert.Equal(5f, SceneRun.Find("Seat").transform.position.y, 2);
            Assert.Equal("Fighting", SceneRun.Get<BossBattleManager>("Boss").GetCurrentState());

            // The final trigger brings the seat back to its start at y 1, and the home trigger
            // switches the manager to Done.
            SharedTrigger.Send("seat_final", null);
            run.Frames(60);
            Assert.Equal(1f, SceneRun.Find("Seat").transform.position.y, 1);
            Assert.Equal("Done", SceneRun.Get<BossBattleManager>("Boss").GetCurrentState());
        }

        // J29: the boss runs its phases in order; each action (enable objects, wait for a trigger) runs and the next
        // starts when the last completes; the wave's enemies gone sends the trigger that ends phase one.
        [Fact]
        public void BossRunsPhaseActionsInOrder()
        {
            // Phase 0 enables Wave, then waits for 'WaveCleared'. Phase 1 waits 0.2 s, then runs
            // OpenExit, whose second settings entry is the one listing Exit. Wave tracks Enemy1
            // and Enemy2 and sends WaveCleared once both are destroyed.
            SceneRun run = new SceneRun().Scene("Arena", @"{
              'objects': [ " + Player + @",
                { 'name': 'Boss', 'components': [
                    { 'type': 'BossController', 'fields': { '_phases': [
                        { 'Actions': [ { 'ActionName': 'OpenWave', 'DelayAfterCompleted': 0.1 }, { 'ActionName': 'WaitCleared', 'DelayAfterCompleted': 0.1 } ] },
                        { 'PhaseStartDelay': 0.2, 'Actions': [ { 'ActionName': 'OpenExit', 'DelayAfterCompleted': 0.1 } ], 'MoveToNextPhaseWhenActionsAreCompleted': false } ] } },
                    { 'type': 'BossPhaseEnableObject', 'fields': { '_actionName': 'OpenWave', '_phaseSettings': [ { 'ToEnable': [ '@Wave' ] } ] } },
                    { 'type': 'BossPhaseWaitForTrigger', 'fields': { '_actionName': 'WaitCleared', 'TriggerName': 'WaveCleared', 'GlobalEventOnComplete': '' } },
                    { 'type': 'BossPhaseEnableObject', 'fields': { '_actionName': 'OpenExit', '_phaseSettings': [ { 'ToEnable': [ ] }, { 'ToEnable': [ '@Exit' ] } ] } } ] },
                { 'name': 'Wave', 'active': false, 'components': [
                    { 'type': 'SuperLucky.Scripts.Utilities.SendTriggerWhenObjectsDestroyed', 'fields': { '_objectsToTrack': [ '@Enemy1', '@Enemy2' ], '_triggerToSend': 'WaveCleared' } } ] },
                { 'name': 'Enemy1', 'parent': 'Wave' }, { 'name': 'Enemy2', 'parent': 'Wave' },
                { 'name': 'Exit', 'active': false } ] }").Start("Arena").Frames(30);

            // At frame 30 the wave is open in phase 0 and the exit is shut.
            var boss = SceneRun.Get<BossController>("Boss");
            Assert.True(SceneRun.Find("Wave").activeSelf);
            Assert.Equal(0, boss.CurrentPhase);
            Assert.False(SceneRun.Find("Exit").activeSelf);

            // One enemy gone is not enough. With both destroyed, the trigger ends the wait, and
            // within 60 frames phase 1 has opened the exit.
            Object.Destroy(SceneRun.Find("Enemy1"));
            run.Frames(30);
            Assert.Equal(0, boss.CurrentPhase);
            Object.Destroy(SceneRun.Find("Enemy2"));
            run.Frames(60);
            Assert.Equal(1, boss.CurrentPhase);
            Assert.True(SceneRun.Find("Exit").activeSelf);
        }

        // J25: a flying NPC's patrol controller, run by its NPCElement each physics frame, takes it through its
        // waypoints in turn with its air motor, and loops back to the first.
        [Fact]
        public void NpcPatrolsItsWaypoints()
        {
            // P1 is at (4, 0, 0) and P2 at (4, 0, 4). The bat patrols at speed 4, waits 0.2 s at
            // each point and does not bob.
            SceneRun run = new SceneRun().Scene("Patrol", @"{
              'objects': [ " + Player + ", " + Level + @",
                { 'name': 'P1', 'position': [4, 0, 0] }, { 'name': 'P2', 'position': [4, 0, 4] },
                { 'name': 'Bat', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'NPCElement' },
                    { 'type': 'AirWaypointMotor', 'fields': { 'BobHeight': 0.0 } },
                    { 'type': 'NPCPatrolElement', 'fields': { 'PatrolPoints': [ '@P1', '@P2' ], 'PatrolSpeed': 4.0, 'WaitAtPoint': 0.2 } } ] } ],
              'prefabs': [ " + Setup + " ] }").Start("Patrol").Frames(60);
            // At frame 60 the bat is at P1: x 4 and z within 0.6 of 0.
            Transform bat = SceneRun.Find("Bat").transform;
            Assert.Equal(4f, bat.position.x, 0);
            Assert.InRange(bat.position.z, -0.6f, 0.6f);

            // Over 200 more frames, furthest tracks the largest z seen. backAfter tracks the
            // smallest z seen once furthest has passed 3.5, that is, on the way back from P2. It
            // starts at 9 so that any later reading lowers it.
            float furthest = 0f, backAfter = 9f;
            for (int i = 0; i < 200; i++)
            {
                run.Frames(1);
                furthest = Mathf.Max(furthest, bat.position.z);
                backAfter = furthest > 3.5f ? Mathf.Min(backAfter, bat.position.z) : backAfter;
            }
            // The bat reaches P2 (z about 4) and comes back to within 0.6 of P1's z of 0.
            Assert.InRange(furthest, 3.5f, 4.6f);
            Assert.InRange(backAfter, -0.6f, 0.6f);
        }

        // A turret NPC: its NPCElement runs the turret controller, aiming with its air motor at the target its
        // NPCTargetPlayerElement picks; 'anchor' is its launch anchor ('null': none). Its body is frozen in place (the
        // runner below keeps its height the same way: it would hop off on alert).
        static string Turret(string name, int x, string anchor)
        {
            // The anchor argument is inserted as raw JSON, so callers pass either a quoted
            // reference such as '@Near' or the bare word null. Each turret's shot prefab is named
            // after the turret, e.g. NearShot.
            return @"{ 'name': '" + name + "', 'position': [" + x + @", 0, -14], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'constraints': 14 } },
                { 'type': 'NPCElement', 'fields': { 'ActiveController': '@" + name + @"/NPCTurretController' } }, { 'type': 'AirWaypointMotor', 'fields': { 'BobHeight': 0.0 } },
                { 'type': 'NPCTargetPlayerElement' }, { 'type': 'NPCTurretController', 'fields': { 'ProjectilePrefab': '@prefab:" + name + @"Shot',
                    'LaunchAnchor': " + anchor + @", 'LockDuration': 0.5, 'ProjectileIsLobbed': false } } ] }";
        }

        // J25: a turret turns to the player in its aggro range and fires at it, one out of range does not, nor one
        // without a launch anchor; a fleeing NPC, patrolling until it sees the player, runs away from it.
        [Fact]
        public void TurretsFireAtPlayerInRangeAndFleeingNpcRunsAway()
        {
            // One shot prefab per turret, each followed by a comma so that Setup can come next in
            // the prefabs list.
            string shots = "";
            foreach (string name in new[] { "Near", "Far", "Bare" })
            {
                shots += "{ 'name': '" + name + "Shot', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } } ] }, ";
            }
            // Near (x 0, z -14) is 6 units from the player at z -20. Far sits at x 30, and Bare,
            // at x -5, has no launch anchor. The Runner starts at (4, 0, -16), about 5.7 from the
            // player, with patrol point R1 and unlimited sight.
            new SceneRun().Scene("Npcs", @"{
              'objects': [ " + Lucky + ", " + Level + ", " + Turret("Near", 0, "'@Near'") + ", " + Turret("Far", 30, "'@Far'") + ", " + Turret("Bare", -5, "null") + @",
                { 'name': 'R1', 'position': [5, 0, -12] },
                { 'name': 'Runner', 'position': [4, 0, -16], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'constraints': 116 } },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'NPCElement', 'fields': { 'ActiveController': '@Runner/NPCFleeingController' } }, { 'type': 'GroundWaypointMotor' },
                    { 'type': 'NPCTargetPlayerElement', 'fields': { 'LimitedSightRange': false } }, { 'type': 'NPCPatrolElement', 'fields': { 'PatrolPoints': [ '@R1' ], 'PatrolSpeed': 4.0 } },
                    { 'type': 'NPCFleeingController' } ] } ],
              'prefabs': [ " + shots + Setup + " ] }").Start("Npcs").Frames(400);

            // After 400 frames Near has fired: its shot's velocity is within 20 degrees of the
            // line to the player, and the shot has passed z -15 towards it. Far and Bare have
            // fired nothing, but Bare still holds the player as its target, so the missing anchor
            // stops the shot and not the targeting.
            GameObject shot = SceneRun.Find("NearShot(Clone)");
            Assert.NotNull(shot);
            Vector3 toPlayer = SceneRun.Find("Player").transform.position - SceneRun.Find("Near").transform.position;
            Assert.InRange(Vector3.Angle(shot.GetComponent<Rigidbody>().velocity, toPlayer), 0f, 20f);
            Assert.True(shot.transform.position.z < -15f);
            Assert.Null(SceneRun.Find("FarShot(Clone)"));
            Assert.Null(SceneRun.Find("BareShot(Clone)"));
            Assert.Same(SceneRun.Find("Player"), SceneRun.Get<NPCElement>("Bare").Target);

            // The Runner ends more than 12 units from the player, up from about 5.7 at the start.
            Vector3 fromPlayer = SceneRun.Find("Runner").transform.position - SceneRun.Find("Player").transform.position;
            Assert.True(fromPlayer.magnitude > 12f, fromPlayer.ToString());
        }

        // J26: a hit of a damage type the NPC's flip response answers flips it for the hit's duration; a tail
        // swipe, a type its mask leaves out, does not.
        [Fact]
        public void DamagedNpcFlipsOnlyOnItsDamageTypes()
        {
            // The crab has 2 health. Its mask of 1 lets a Default hit flip it and not a TailSwiped
            // one.
            SceneRun run = new SceneRun().Scene("Hit", @"{
              'objects': [ " + Player + ", " + Level + @",
                { 'name': 'Crab', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'NPCElement' },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Character.CharacterHealth', 'fields': { 'CurrentHealth': 2, 'MaxHealth': 2 } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Npc.Modifiers.NpcFlipOnDamaged', 'fields': { 'DamageMask': 1 } } ] } ],
              'prefabs': [ " + Setup + " ] }").Start("Hit").Frames(5);
            var crab = SceneRun.Get<NPCElement>("Crab");
            var player = SceneRun.Find("Player").transform;

            // A Default hit flips the crab within 5 frames. 60 frames later, past the hit's 0.5
            // duration, it is upright again.
            crab.transform.SendEvent(new DamageInteractionEvent(player, DamageType.Default, 1, DeathType.Damage, Vector3.forward, 0.5f));
            run.Frames(5);
            Assert.True(crab.IsFlipped);
            run.Frames(60);
            Assert.False(crab.IsFlipped);

            // A tail swipe of the same strength does not flip it.
            crab.transform.SendEvent(new DamageInteractionEvent(player, DamageType.TailSwiped, 1, DeathType.Damage, Vector3.forward, 0.5f));
            run.Frames(5);
            Assert.False(crab.IsFlipped);
        }

        // J26: the player's tail swipe stuns an NPC and knocks it away (one that cannot be stunned is only knocked
        // away); landing in spikes that hurt NPCs, it dies: its death pieces drop and its ghost shows and stays (the
        // other has no ghost set, which its death response checks for).
        [Fact]
        public void SwipedNpcIsStunnedKnockedIntoSpikesAndDropsItsPieces()
        {
            // NAME, X, STUN and GHOST are filled in per NPC, and each NPC lists two Bone prefabs
            // as death pieces.
            string npc = @"{ 'name': 'NAME', 'position': [X, 0, -19], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'NPCElement', 'fields': { 'CanBeStunned': STUN, 'DeathPieces': [ '@prefab:Bone', '@prefab:Bone' ] } },
                { 'type': 'GroundWaypointMotor' }, { 'type': 'NPCKnockbackOnSwipe' }, { 'type': 'NPCEnableObjectOnDeath', 'fields': { 'ToShowOnDeath': GHOST } } ] }";
            // Imp (x 0.5, stunnable, with a Ghost child) and Rock (x -0.5, not stunnable, no
            // ghost) stand at z -19, 1 unit ahead of the player at z -20. The Spikes trigger at z
            // -15 is 20 wide and damages NPCs.
            SceneRun run = new SceneRun().Scene("Swipe", @"{
              'objects': [ " + Lucky + ", " + Level + ", " + npc.Replace("NAME", "Imp").Replace("X", "0.5").Replace("STUN", "true").Replace("GHOST", "'@Ghost'") + ", "
                + npc.Replace("NAME", "Rock").Replace("X", "-0.5").Replace("STUN", "false").Replace("GHOST", "null") + @",
                { 'name': 'Ghost', 'parent': 'Imp', 'active': false },
                { 'name': 'Spikes', 'position': [0, 0, -15], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [20, 2, 2] } },
                    { 'type': 'KillPlayerOnHit', 'fields': { 'DamageNPC': true } } ] } ],
              'prefabs': [ { 'name': 'Bone', 'components': [ { 'type': 'UnityEngine.Rigidbody' } ] }, " + Setup + " ] }").Start("Swipe").Frames(5);
            var imp = SceneRun.Get<NPCElement>("Imp");
            var rock = SceneRun.Get<NPCElement>("Rock");

            // A forward tail swipe stuns only the Imp, but sends both NPCs off along +z faster
            // than 1.
            SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player").TailSwipe(Vector3.forward);
            run.Frames(2);
            Assert.True(imp.IsStunned);
            Assert.False(rock.IsStunned);
            Assert.True(imp.GetComponent<Rigidbody>().velocity.z > 1f && rock.GetComponent<Rigidbody>().velocity.z > 1f);

            // 260 frames on, both have reached the spikes and died, giving 2 NPCs × 2 bones = 4
            // bones. The Ghost is shown and unparented, so it outlives its parent.
            run.Frames(260);
            Assert.Null(SceneRun.Find("Imp"));
            Assert.Null(SceneRun.Find("Rock"));
            Assert.Equal(4, System.Linq.Enumerable.Count(Engine.LiveObjects(), go => go.name == "Bone(Clone)"));
            Assert.True(SceneRun.Find("Ghost").activeSelf);
            Assert.Null(SceneRun.Find("Ghost").transform.parent);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J28: the periodic spawner puts its prefab at its anchors every quarter second, up to its limit of three; one set
        // off waits for its on trigger.
        [Fact]
        public void PeriodicSpawnerSpawnsOnItsPeriodUpToItsLimit()
        {
            // The Spawner has one anchor at x 4, a fixed 0.25 s delay (equal minimum and maximum),
            // at most 3 spawns and at most 5 active. Waiting is off until 'bats' is sent and
            // spawns at most one Bat.
            SceneRun run = new SceneRun().Scene("Spawner", @"{
              'objects': [ " + Player + ", " + Level + @",
                { 'name': 'A', 'position': [4, 0, 0] },
                { 'name': 'Spawner', 'components': [ { 'type': 'PeriodicPrefabSpawner', 'fields': { 'ToSpawn': '@prefab:Imp', 'SpawnAnchors': [ '@A' ],
                    'MaximumSpawns': 3, 'MaxActive': 5, 'SpawnDelay': { 'MinValue': 0.25, 'MaxValue': 0.25 }, 'LaunchToSpawnPoint': false } } ] },
                { 'name': 'Waiting', 'components': [ { 'type': 'PeriodicPrefabSpawner', 'fields': { 'ToSpawn': '@prefab:Bat', 'SpawnAnchors': [ '@A' ], 'On': false, 'OnTrigger': 'bats',
                    'MaximumSpawns': 1, 'SpawnDelay': { 'MinValue': 0.25, 'MaxValue': 0.25 }, 'LaunchToSpawnPoint': false } } ] } ],
              'prefabs': [ { 'name': 'Imp', 'components': [ ] }, { 'name': 'Bat', 'components': [ ] }, " + Setup + " ] }").Start("Spawner").Frames(10);
            // At frame 10 there is one Imp, at the anchor's x of 4.
            Assert.Single(Engine.LiveObjects(), go => go.name == "Imp(Clone)");
            Assert.Equal(4f, SceneRun.Find("Imp(Clone)").transform.position.x, 2);

            // By frame 35 there are three Imps, and 60 frames later still three: MaximumSpawns 3
            // stops the spawner before MaxActive 5 does.
            run.Frames(25);
            Assert.Equal(3, System.Linq.Enumerable.Count(Engine.LiveObjects(), go => go.name == "Imp(Clone)"));
            run.Frames(60);
            Assert.Equal(3, System.Linq.Enumerable.Count(Engine.LiveObjects(), go => go.name == "Imp(Clone)"));
            // No Bat appears until 'bats' is sent; 30 frames after, one has spawned.
            Assert.Null(SceneRun.Find("Bat(Clone)"));
            SharedTrigger.Send("bats", null);
            run.Frames(30);
            Assert.NotNull(SceneRun.Find("Bat(Clone)"));
        }

        // J29: a boss phase posts its music, plays its effect, shows its text and runs an arena wave: two imps, one
        // at a time at its anchors (it sends wave_begin); the wave done, the next phase posts that phase's music.
        [Fact]
        public void BossPhaseActionsPlayMusicEffectTextAndArenaWave()
        {
            // Phase 0 runs Music, Fx, Text and Wave, each 0.1 s after the previous one completes.
            // Phase 1 runs Music alone, whose second settings entry is Boss_Won. Roar and the
            // score flyoff are prefabs found by their resource paths. The wave spawns two Imps, at
            // most one active at a time, at A1 (x 5) or A2 (x -5).
            SceneRun run = new SceneRun().Scene("Adran", @"{
              'objects': [ " + Player + ", " + Level + @", { 'name': 'Audio', 'components': [ { 'type': 'Melbetix.Unity.Audio.Wwise.MelbetixAudioEngineWwise' } ] },
                { 'name': 'A1', 'position': [5, 0, 0] }, { 'name': 'A2', 'position': [-5, 0, 0] },
                { 'name': 'Boss', 'components': [
                    { 'type': 'BossController', 'fields': { '_phases': [ { 'Actions': [ { 'ActionName': 'Music', 'DelayAfterCompleted': 0.1 },
                        { 'ActionName': 'Fx', 'DelayAfterCompleted': 0.1 }, { 'ActionName': 'Text', 'DelayAfterCompleted': 0.1 }, { 'ActionName': 'Wave', 'DelayAfterCompleted': 0.1 } ] },
                        { 'Actions': [ { 'ActionName': 'Music', 'DelayAfterCompleted': 0.1 } ] } ] } },
                    { 'type': 'BossPhaseMusic', 'fields': { '_actionName': 'Music', '_phaseSettings': [ { 'Music': 'Boss_Fight' }, { 'Music': 'Boss_Won' } ] } },
                    { 'type': 'BossPhaseEffect', 'fields': { '_actionName': 'Fx', '_phaseSettings': [ { 'EffectName': 'Roar' } ] } },
                    { 'type': 'BossPhaseShowText', 'fields': { '_actionName': 'Text', '_phaseSettings': [ { 'Text': 'FIGHT!', 'TextScale': 2.0 } ] } },
                    { 'type': 'ArenaBossPhaseController', 'fields': { '_actionName': 'Wave', 'SpawnAnchors': [ '@A1', '@A2' ], 'SpawnWaitDuration': 0.1,
                        '_phaseSettings': [ { 'Spawns': [ { 'ToSpawn': '@prefab:Imp', 'HowMany': 2 } ], 'MaximumActiveSpawns': 1, 'SpawnDelay': 0.1 } ] } } ] },
                { 'name': 'Gate', 'components': [ { 'type': 'BossBattleManager', 'fields': { '_validStates': [ 'Shut', 'Wave' ], '_initialState': 'Shut' } },
                    { 'type': 'ChangeBossStateOnSharedTrigger', 'fields': { '_triggerToListenerFor': 'wave_begin', '_stateToChangeTo': 'Wave' } } ] } ],
              'prefabs': [ { 'name': 'Imp' }, { 'name': 'Roar', 'path': 'Effects/Roar' }, " + Setup + @",
                { 'name': 'Flyoff', 'path': 'Prefabs/UI/UIScoreFlyoff', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] } ] }").Start("Adran").Frames(40);
            // By frame 40 the fight music has been posted and the Roar effect is parented to the
            // boss. FIGHT! is shown at scale 2, 'wave_begin' has switched the gate to Wave, and a
            // single imp stands at |x| 5.
            Assert.True(SceneRun.Logged("PostEvent Boss_Fight"));
            Assert.Equal(SceneRun.Find("Boss").transform, SceneRun.Find("Roar").transform.parent);
            Assert.Equal("FIGHT!", SceneRun.Get<TMPro.TextMeshPro>("Flyoff(Clone)").text);
            Assert.Equal(2f, SceneRun.Find("Flyoff(Clone)").transform.localScale.x, 2);
            Assert.Equal("Wave", SceneRun.Get<BossBattleManager>("Gate").GetCurrentState());
            Assert.Single(Engine.LiveObjects(), go => go.name == "Imp(Clone)");
            Assert.Equal(5f, Mathf.Abs(SceneRun.Find("Imp(Clone)").transform.position.x), 2);
            // The second imp waits for the first, so there is still one after 60 frames.
            // Destroying it brings the second while the phase stays 0; destroying that one ends
            // the wave, and phase 1 posts Boss_Won.
            run.Frames(60);
            Assert.Single(Engine.LiveObjects(), go => go.name == "Imp(Clone)");
            Object.Destroy(SceneRun.Find("Imp(Clone)"));
            run.Frames(60);
            Assert.Equal(0, SceneRun.Get<BossController>("Boss").CurrentPhase);
            Object.Destroy(SceneRun.Find("Imp(Clone)"));
            run.Frames(60);
            Assert.Equal(1, SceneRun.Get<BossController>("Boss").CurrentPhase);
            Assert.True(SceneRun.Logged("PostEvent Boss_Won"));
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J28: an NPC totem spawner stacks two copies of its NPC on it, which ride along with the bottom one; the
        // arena counts the three as they enter and, all three gone, sends its completion trigger after its delay;
        // a crate, destroyed, leaves a ring of four coins around where it stood.
        [Fact]
        public void TotemStacksInArenaThatClearsAndCrateLeavesRingOfCoins()
        {
            // The Arena trigger, 20 units on a side around the origin, counts three deaths, then
            // sends its completion trigger 0.3 s later. The Totem stacks two copies on itself, 1.5
            // apart. The Crate at x 30 spawns four coins 3 units out when destroyed.
            SceneRun run = new SceneRun().Scene("Pit", @"{
              'objects': [ " + Player + ", " + Level + @",
                { 'name': 'Arena', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [20, 20, 20] } },
                    { 'type': 'Melbetix.SuperLucky.Triggerable.ArenaTrigger', 'fields': { 'CompletionTrigger': 'arena_clear', 'DeathTicker': 3, 'DelayBeforeCompletionTrigger': 0.3 } } ] },
                { 'name': 'Totem', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'UnityEngine.BoxCollider' },
                    { 'type': 'NPCElement' }, { 'type': 'NPCTotemSpawner', 'fields': { 'HowTall': 2, 'HeightPerUnit': 1.5 } } ] },
                { 'name': 'Crate', 'position': [30, 0, 0], 'components': [ { 'type': 'SpawnRingOfThingsOnDestroy', 'fields': { 'ThingToSpawn': '@prefab:Coin', 'HowMany': 4, 'SpawnRadius': 3.0 } } ] },
                { 'name': 'Gate', 'components': [ { 'type': 'BossBattleManager', 'fields': { '_validStates': [ 'Shut', 'Open' ], '_initialState': 'Shut' } },
                    { 'type': 'ChangeBossStateOnSharedTrigger', 'fields': { '_triggerToListenerFor': 'arena_clear', '_stateToChangeTo': 'Open' } } ] } ],
              'prefabs': [ { 'name': 'Coin' }, " + Setup + " ] }").Start("Pit").Frames(5);

            // Copies are named Totem(Clone); sorted by height, totem[0] is the lower one. The
            // lower copy's totem controller links the original as BottomNPC and the upper copy as
            // TopNPC.
            var totem = new System.Collections.Generic.List<GameObject>(Engine.LiveObjects()).FindAll(go => go.name == "Totem(Clone)");
            totem.Sort((a, b) => a.transform.position.y.CompareTo(b.transform.position.y));
            Assert.Equal(2, totem.Count);
            Assert.Equal(SceneRun.Get<NPCElement>("Totem"), totem[0].GetComponent<NPCTotemController>().BottomNPC);
            Assert.Equal(totem[1].GetComponent<NPCElement>(), totem[0].GetComponent<NPCTotemController>().TopNPC);
            // Moving the base to (2, 0, 0) carries the top copy to (2, 2 × 1.5, 0) = (2, 3, 0).
            SceneRun.Find("Totem").transform.position = new Vector3(2f, 0f, 0f);
            run.Frames(5);
            Assert.Equal(new Vector3(2f, 3f, 0f), totem[1].transform.position);

            // Deactivating the two copies makes two of three deaths, and the gate stays Shut.
            // After the third, the original, it is still Shut 10 frames in and Open 20 frames
            // later, once the 0.3 s delay has passed.
            totem[1].SetActive(false);
            totem[0].SetActive(false);
            run.Frames(30);
            Assert.Equal("Shut", SceneRun.Get<BossBattleManager>("Gate").GetCurrentState());
            SceneRun.Find("Totem").SetActive(false);
            run.Frames(10);
            Assert.Equal("Shut", SceneRun.Get<BossBattleManager>("Gate").GetCurrentState());
            run.Frames(20);
            Assert.Equal("Open", SceneRun.Get<BossBattleManager>("Gate").GetCurrentState());

            // Four coins lie 3 units from the crate's (30, 0, 0), one of them straight along +z at
            // (30, 0, 3).
            Object.Destroy(SceneRun.Find("Crate"));
            run.Frames(2);
            var coins = new System.Collections.Generic.List<GameObject>(Engine.LiveObjects()).FindAll(go => go.name == "Coin(Clone)").ConvertAll(go => go.transform.position);
            Assert.Equal(4, coins.Count);
            Assert.All(coins, c => Assert.Equal(3f, Vector3.Distance(c, new Vector3(30f, 0f, 0f)), 2));
            Assert.Contains(coins, c => Vector3.Distance(c, new Vector3(30f, 0f, 3f)) < 0.01f);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J26: a hit the crab's damage response takes lowers its health: its shell (at two) drops as a loose part, its
        // claw (at one, with no part to spawn, which the code checks for) waits for the next hit; the hit breaks its
        // helmet, enrages it (calm look off, angry on, it targets the player) and, stunned, it is mostly harmless. A
        // stunned bee swaps for its hive above it (a wasp with nothing to swap to just goes); a stunned bomb fizzles.
        [Fact]
        public void DamagedNpcsDropPartsEnrageSwapAndFizzle()
        {
            // MORE takes each NPC's extra components; all four NPCs stand along x with gravity
            // off.
            string npc = @"{ 'name': 'NAME', 'position': [X, 0, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'NPCElement' }, { 'type': 'GroundWaypointMotor' }, MORE ] }";
            // Crab (health 3) drops Shell and spawns a ShellBit at health 2, and hides Claw, with
            // nothing spawned, at 1; it also has a Helmet and enrages on damage. Bee swaps for a
            // Hive 1 above it, and Wasp has nothing to swap to. Bomb's effects are Boom and, when
            // defused, Fizz.
            SceneRun run = new SceneRun().Scene("Reef", @"{
              'objects': [ " + Lucky + ", " + Level + ", " + npc.Replace("NAME", "Crab").Replace("X", "0").Replace("MORE", @"
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Character.CharacterHealth', 'fields': { 'CurrentHealth': 3, 'MaxHealth': 3 } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Npc.Modifiers.NpcFlipOnDamaged', 'fields': { 'DamageMask': 1 } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Npc.Modifiers.NpcDropPartResponse', 'fields': { 'NpcParts': [
                        { 'DisablePart': '@Shell', 'SpawnPart': '@prefab:ShellBit', 'HealthRequiredToDrop': 2 }, { 'DisablePart': '@Claw', 'HealthRequiredToDrop': 1 } ] } },
                    { 'type': 'NPCDoubleTapModifier', 'fields': { 'Helmet': '@Helmet' } },
                    { 'type': 'NPCEnrageOnStun', 'fields': { '_alsoEnrageOnDamage': true, 'ToDisableOnEnrage': '@Calm', 'ToEnableOnEnrage': '@Angry' } }") + @",
                { 'name': 'Shell', 'parent': 'Crab' }, { 'name': 'Claw', 'parent': 'Crab' }, { 'name': 'Helmet', 'parent': 'Crab' },
                { 'name': 'Calm', 'parent': 'Crab' }, { 'name': 'Angry', 'parent': 'Crab', 'active': false },
                " + npc.Replace("NAME", "Bee").Replace("X", "5").Replace("MORE", "{ 'type': 'NPCSwapOnHit', 'fields': { 'ToSpawn': '@prefab:Hive', 'LocalOffset': [0, 1, 0] } }") + @",
                " + npc.Replace("NAME", "Wasp").Replace("X", "10").Replace("MORE", "{ 'type': 'NPCSwapOnHit' }") + @",
                " + npc.Replace("NAME", "Bomb").Replace("X", "-5").Replace("MORE", "{ 'type': 'NPCExplodeOnContact', 'fields': { 'SplodeEffect': 'Boom', 'DiffusedSplodeEffect': 'Fizz' } }") + @" ],
              'prefabs': [ { 'name': 'ShellBit' }, { 'name': 'Hive' }, { 'name': 'Boom', 'path': 'Effects/Boom' }, { 'name': 'Fizz', 'path': 'Effects/Fizz' }, " + Setup + " ] }").Start("Reef").Frames(5);
            var crab = SceneRun.Get<NPCElement>("Crab");
            var health = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Character.CharacterHealth>("Crab");

            // The first hit takes health from 3 to 2, so the shell drops and one ShellBit spawns,
            // while the claw, due at 1, stays. The helmet is destroyed and the crab is enraged:
            // Calm is switched off, Angry on, and it targets the player.
            crab.transform.SendEvent(new DamageInteractionEvent(SceneRun.Find("Player").transform, DamageType.Default, 1, DeathType.Damage, Vector3.forward, 0.2f));
            run.Frames(2);
            Assert.Equal(2, health.CurrentHealth);
            Assert.False(SceneRun.Find("Shell").activeSelf);
            Assert.True(SceneRun.Find("Claw").activeSelf);
            Assert.Single(Engine.LiveObjects(), go => go.name == "ShellBit(Clone)");
            Assert.Null(SceneRun.Find("Helmet"));
            Assert.True(SceneRun.Get<NPCEnrageOnStun>("Crab").Enraged);
            Assert.False(SceneRun.Find("Calm").activeSelf);
            Assert.True(SceneRun.Find("Angry").activeSelf);
            Assert.Equal(SceneRun.Find("Player"), crab.Target);

            // After 30 frames a second hit takes health to 1. The claw goes, and no new ShellBit
            // appears. Once stunned, the crab is MostlyHarmless.
            run.Frames(30);
            crab.transform.SendEvent(new DamageInteractionEvent(SceneRun.Find("Player").transform, DamageType.Default, 1, DeathType.Damage, Vector3.forward, 0.2f));
            run.Frames(2);
            Assert.Equal(1, health.CurrentHealth);
            Assert.False(SceneRun.Find("Claw").activeSelf);
            Assert.Single(Engine.LiveObjects(), go => go.name == "ShellBit(Clone)");
            crab.StunFor(1f);
            run.Frames(2);
            Assert.True(crab.MostlyHarmless);

            // Stunning the Bomb spawns Fizz at once and no Boom. Three frames later Bee, Wasp and
            // Bomb are all gone, and the Hive stands at (5, 0, 0) + (0, 1, 0) = (5, 1, 0).
            SceneRun.Get<NPCElement>("Bee").StunFor(1f);
            SceneRun.Get<NPCElement>("Wasp").StunFor(1f);
            SceneRun.Get<NPCElement>("Bomb").StunFor(1f);
            Assert.NotNull(SceneRun.Find("Fizz"));
            Assert.Null(SceneRun.Find("Boom"));
            run.Frames(3);
            Assert.Null(SceneRun.Find("Bee"));
            Assert.Null(SceneRun.Find("Wasp"));
            Assert.Equal(new Vector3(5f, 1f, 0f), SceneRun.Find("Hive(Clone)").transform.position);
            Assert.Null(SceneRun.Find("Bomb"));
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
