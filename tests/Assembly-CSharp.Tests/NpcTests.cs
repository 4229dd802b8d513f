/*
 * Builds small JSON scenes with SceneRun, starts them, steps frames and checks how each NPC
 * controller behaves. Every scene reuses the player, level and Setup prefab shared with
 * NpcBossTests. Each NPC comes from Npc, and callers add extra components through its 'more'
 * argument or edit the returned string with Replace. Some checks run after fixed frame counts.
 * Others step one frame at a time until a clone or state appears, with a frame cap. The last four
 * tests end by asserting that no line containing "[Exception]" was logged.
 */
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class NpcTests
    {
        // The player on a floor, the level's settings (scoring off) and the game's Setup prefab, those of NpcBossTests.
        const string Lucky = NpcBossTests.Lucky, Level = NpcBossTests.Level, Setup = NpcBossTests.Setup;

        // An NPC as the game wires one: body kept level (the physics stand-in gives bodies no ground contact; a kinematic one
        // may rise and fall), capsule, NPCElement running 'ctrl' as its
        // active controller, a ground motor and the player-targeting modifier ('aggro': its extra fields), plus 'more'.
        static string Npc(string name, string pos, string ctrl, string ctrlFields, string aggro, string more = "", bool kinematic = false)
        {
            // The controller reference '@name/ctrl' is built from the object name and the
            // controller type, so 'ctrl' must be the exact type string used for the last
            // component. 'aggro' and 'more' are pasted straight after a value or a closing brace,
            // so each must be empty or start with a comma. 'kinematic' switches both the
            // constraint value and isKinematic.
            return @"{ 'name': '" + name + "', 'position': [" + pos + @"], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'constraints': " + (kinematic ? "112, 'isKinematic': true" : "116") + @" } },
                { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'NPCElement', 'fields': { 'ActiveController': '@" + name + "/" + ctrl + @"' } }, { 'type': 'GroundWaypointMotor' },
                { 'type': 'NPCTargetPlayerElement', 'fields': { 'SeesBeforeTargeting': false, 'AggroRadius': 8.0" + aggro + @" } },
                { 'type': '" + ctrl + "', 'fields': { " + ctrlFields + " } } " + more + " ] }";
        }

        // J25: a wanderer roams to targets about its origin, resting between trips once it reaches each; a snoozer the player comes near wakes (its 'Zzz' hides,
        // its eyes show, it can no longer be stunned) while a far one sleeps on; a buried ambusher leaps out.
        [Fact]
        public void WandererSnoozerAndAmbusherBehave()
        {
            // NAME is a placeholder that each snoozer replaces with its own name. That way Near
            // and Far each point at their own Z and E children, which are declared as parented
            // objects further down.
            string snooze = "'ToShowWhileSnoozing': [ '@NAMEZ' ], 'ToHideWhileSnoozing': [ '@NAMEE' ]";
            // Two frames let the scene start and the controllers take their first step before the
            // initial checks.
            SceneRun run = new SceneRun().Scene("Npcs", @"{
              'objects': [ " + Lucky + ", " + Level + @",
                " + Npc("Wanderer", "20, 0, 10", "NPCGroundWanderingController", "'WanderRadius': 3.0, 'WaitDuration': { 'MinValue': 0.3, 'MaxValue': 0.3 }, 'ChanceToTwitch': 0.0", "") + @",
                " + Npc("Near", "-4, 0, -17", "NPCSnoozingController", snooze.Replace("NAME", "Near"), "") + @",
                " + Npc("Far", "-30, 0, 10", "NPCSnoozingController", snooze.Replace("NAME", "Far"), "") + @",
                { 'name': 'NearZ', 'parent': 'Near' }, { 'name': 'NearE', 'parent': 'Near' }, { 'name': 'FarZ', 'parent': 'Far' }, { 'name': 'FarE', 'parent': 'Far' },
                " + Npc("Ambusher", "0, 0, -13", "NPCAmbushController", "", ", 'ChecksForTargetWhileStunned': true", "", true) + @" ],
              'prefabs': [ " + Setup + " ] }").Start("Npcs").Frames(2);
            // Far sits well away from the player, so here it must still be in its snoozing look:
            // stunnable, Z shown, E hidden.
            var far = SceneRun.Get<NPCElement>("Far");
            Assert.True(far.CanBeStunned && SceneRun.Find("FarZ").activeSelf && !SceneRun.Find("FarE").activeSelf);
            // The ambusher is built kinematic and checks for a target while stunned, so it starts
            // in the Stunned state.
            var ambusher = SceneRun.Get<NPCElement>("Ambusher");
            Assert.Equal(NPCState.Stunned, ambusher.State);

            // After 72 more frames it must have leapt above y = 1.5. It must also have left
            // kinematic mode and the Stunned state.
            run.Frames(72);
            Assert.True(ambusher.transform.position.y > 1.5f, "ambush height " + ambusher.transform.position.y);
            Assert.False(ambusher.GetComponent<Rigidbody>().isKinematic);
            Assert.NotEqual(NPCState.Stunned, ambusher.State);

            var wanderer = SceneRun.Get<NPCGroundWanderingController>("Wanderer");
            var origin = new Vector3(20f, 0f, 10f);
            // 'waits' counts entries into Waiting. 'rest' is the length of the current run of
            // Waiting frames and resets to 0 on any other state. For example, the states Moving,
            // Waiting, Waiting, Moving give waits 1, rest 1, 2, 0 and longestRest 2.
            int waits = 0, rest = 0, longestRest = 0;
            // 'furthest' tracks the body's greatest distance from its spawn point.
            // 'furthestTarget' tracks the same for the waypoint the NPC is heading to.
            float furthest = 0f, furthestTarget = 0f;
            NPCGroundWanderingController.MovementState last = wanderer.State;
            for (int i = 0; i < 300; i++)
            {
                run.Frames(1);
                waits += wanderer.State != last && wanderer.State == NPCGroundWanderingController.MovementState.Waiting ? 1 : 0;
                rest = wanderer.State == NPCGroundWanderingController.MovementState.Waiting ? rest + 1 : 0;
                longestRest = Mathf.Max(longestRest, rest);
                last = wanderer.State;
                furthest = Mathf.Max(furthest, Vector3.Distance(wanderer.transform.position, origin));
                furthestTarget = Mathf.Max(furthestTarget, Vector3.Distance(wanderer.NPC.Waypoint, origin));
            }
            // Moving over 0.5 proves it roams. Keeping every waypoint within 3.0, its
            // WanderRadius, proves targets stay about its origin. Both distances are 3D, so
            // waypoint height counts too.
            Assert.True(furthest > 0.5f && furthestTarget <= 3.0f, furthest + " " + furthestTarget);
            // At least two separate entries into Waiting, plus one rest of 15 or more straight
            // frames, show it rests between trips and does not just flicker into the state.
            Assert.True(waits >= 2 && longestRest >= 15, "waits " + waits + ", longest rest " + longestRest);


            // By now the player has come near this snoozer, so it targets the Player object and
            // shows its awake look. Far, still out of reach, keeps its sleeping look.
            var near = SceneRun.Get<NPCElement>("Near");
            Assert.Same(SceneRun.Find("Player"), near.Target);
            Assert.True(!near.CanBeStunned && !SceneRun.Find("NearZ").activeSelf && SceneRun.Find("NearE").activeSelf);
            Assert.True(far.CanBeStunned && SceneRun.Find("FarZ").activeSelf);
        }

        // J25: a thief near the player runs to the nearest coin and takes it, then runs off from the player; a lemming walks
        // straight on until a heading trigger turns it to the heading nearest its way; a hunker pulses its spikes, then
        // hunkers down (harmless, stunnable) for its hunker time and rises again.
        [Fact]
        public void ThiefLemmingAndHunkerBehave()
        {
            // The thief starts near the player, and the coin, found through its 'coin' group, lies
            // a few units off. The lemming starts 5 units behind a trigger offering two headings:
            // Left at -90 degrees and Right at 80 degrees. PulseDelay 100 keeps the hunker's pulse
            // timer far off. ToExpand points at the PulsingExpanding component added through
            // 'more'.
            SceneRun run = new SceneRun().Scene("Npcs", @"{
              'objects': [ " + Lucky + ", " + Level + @",
                " + Npc("Thief", "3, 0, -17", "NPCThiefController", "'RunSpeed': 4.0, 'DisappearsAfterCollecting': true, 'MaximumFleeDuration': 1.0", ", 'LimitedSightRange': false") + @",
                { 'name': 'Coin', 'position': [7, 0, -13], 'components': [ { 'type': 'MappedTransform', 'fields': { '_groupName': 'coin' } } ] },
                " + Npc("Lemming", "20, 0, 0", "Melbetix.SuperLucky.Gameplay.Npc.NPCLemmingController", "", "") + @",
                { 'name': 'Turn', 'position': [20, 0, 5], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } },
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [2, 2, 2], 'isTrigger': true } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.LemmingHeadingTrigger', 'fields': { '_facingDirections': [ '@Left', '@Right' ] } } ] },
                { 'name': 'Left', 'position': [20, 0, 5], 'rotation': [0, -90, 0] }, { 'name': 'Right', 'position': [20, 0, 5], 'rotation': [0, 80, 0] },
                " + Npc("Hunker", "-20, 0, 10", "NPCHunkerController", "'HunkerDuration': 1.0, 'HunkerEndDuration': 0.5, 'PulseDelay': 100.0, 'ToExpand': '@Hunker/PulsingExpanding'", "",
                    ", { 'type': 'PulsingExpanding', 'fields': { 'DisablesCloseToCamera': false } }") + @" ],
              'prefabs': [ " + Setup + " ] }").Start("Npcs");
            var thief = SceneRun.Get<NPCElement>("Thief");
            var hunker = SceneRun.Get<NPCHunkerController>("Hunker");
            Transform lemming = SceneRun.Find("Lemming").transform;
            // After 60 frames the thief has picked the player as its target but still waits, and
            // the coin remains. The hunker is pulsing but not down. The lemming has kept x at
            // exactly 20 while walking along +z.
            run.Frames(60);
            Assert.Same(SceneRun.Find("Player"), thief.Target);
            Assert.True(thief.IsWaiting && SceneRun.Find("Coin") != null);
            Assert.True(hunker.ToExpand.DoingSequence && !hunker.Hunkering);
            Assert.True(lemming.position.x == 20f && lemming.position.z > 2f);

            // After 110 more frames the coin has been taken. The thief is alive and still has a
            // target. The hunker is down, harmless and stunnable.
            run.Frames(110);
            Assert.Null(SceneRun.Find("Coin"));
            Assert.True(thief.IsAlive && thief.Target != null);
            Assert.True(hunker.Hunkering && hunker.NPC.MostlyHarmless && hunker.NPC.CanBeStunned);

            // After 70 more frames, HunkerDuration 1.0 plus HunkerEndDuration 0.5 have passed and
            // the hunker has risen. The thief has fled more than 9 units from the player.
            run.Frames(70);
            Assert.True(!hunker.Hunkering && !hunker.NPC.MostlyHarmless && !hunker.NPC.CanBeStunned);
            Assert.True(Vector3.Distance(thief.transform.position, SceneRun.Find("Player").transform.position) > 9f);
            // From here the lemming's motion is measured after the trigger. It walked +z, so Right
            // (80 degrees off) is nearer its way than Left (90 degrees off). It should therefore
            // head mostly along +x, with the x change above four times the z change.
            Vector3 before = lemming.position;
            run.Frames(160);
            // MaximumFleeDuration 1.0 and DisappearsAfterCollecting mean the thief is gone by now.
            Assert.Null(SceneRun.Find("Thief"));
            Vector3 way = lemming.position - before;
            Assert.True(way.x > 4f * Mathf.Abs(way.z) && lemming.position.z > 5f, "lemming " + lemming.position);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J25: a bomber (air motor) keeps its place ahead of the player, taunts, then throws a bomb at the player from its attack
        // clip's event; a tilt smasher turns to the player and smashes (harmful), then rises harmless; a hopper hops first after
        // its interval, about JumpHeight high, again each time it lands (no solver: it sinks a little into the floor, so the hops
        // start just below it); a stomper with no animator targets the player with no exception as its stomp comes due.
        [Fact]
        public void BomberSmasherAndHopperBehave()
        {
            // 'sight' turns off limited sight range. 'anim' opens an NPCVisualElement plus an
            // Animator whose states array each caller fills and then closes with "] } }".
            string sight = ", 'LimitedSightRange': false", anim = ", { 'type': 'NPCVisualElement' }, { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ ";
            // The bomber's Replace turns only its own motor into AirWaypointMotor. Its clip runs
            // Idle, then Taunting on 'Taunt', then Attacking on 'Attack', where AttackEvent fires
            // at 0.2 s. The smasher's states carry the tags Smashing and SmashingHarmless. The
            // hopper's Replace swaps its constraint value for the one Npc gives kinematic bodies
            // without making it kinematic. It starts 0.05 below the floor. The stomper has no
            // animator.
            SceneRun run = new SceneRun().Scene("Npcs", @"{
              'objects': [ " + Lucky + ", " + Level + @",
                " + Npc("Bomber", "0, 0, -14", "NPCBomberController", "'LaunchAnchor': '@Bomber', 'LaunchPrefab': '@prefab:Bomb', 'TargetOffset': [0, 0, 5], " +
                    "'LaunchInterval': 1.0, 'TauntDuration': 0.5, 'AheadTimeNear': 1.0, 'RandomLaunchOffset': 1.0, 'ProjectionTime': 0.0", sight, anim +
                    @"{ 'name': 'Idle', 'transitions': [ { 'when': 'Taunt', 'to': 'Taunting' } ] }, { 'name': 'Taunting', 'transitions': [ { 'when': 'Attack', 'to': 'Attacking' } ] },
                    { 'name': 'Attacking', 'length': 0.4, 'events': [ { 'time': 0.2, 'function': 'AttackEvent' } ], 'transitions': [ { 'to': 'Idle' } ] } ] } }").Replace("GroundWaypointMotor", "AirWaypointMotor") + @",
                " + Npc("Smasher", "5, 0, -17", "NPCTiltSmasherController", "'AttackDelay': 1.0, 'InitialAttackDelay': 1.0, 'SmashRestDuration': 0.5", sight, anim +
                    @"{ 'name': 'Idle', 'transitions': [ { 'when': 'Smash', 'to': 'Smash' } ] }, { 'name': 'Smash', 'tag': 'Smashing', 'transitions': [ { 'when': 'SmashRise', 'to': 'Rise' } ] },
                    { 'name': 'Rise', 'tag': 'SmashingHarmless', 'length': 0.3, 'transitions': [ { 'to': 'Idle' } ] } ] } }") + @",
                " + Npc("Hopper", "-10, -0.05, 0", "NPCJumpAtIntervalController", "'JumpInterval': 0.5, 'JumpHeight': 2.0", "").Replace("116", "112") + @",
                " + Npc("Stomper", "-5, 0, -17", "Melbetix.SuperLucky.Gameplay.Npc.NpcStationaryStompController", "", sight) + @" ],
              'prefabs': [ " + Setup + @", { 'name': 'Bomb', 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } } ] } ] }").Start("Npcs");
            var hopper = SceneRun.Get<NPCElement>("Hopper");
            var smasher = SceneRun.Get<NPCElement>("Smasher");
            Animator bomberAnim = SceneRun.Get<Animator>("Bomber"), smashAnim = SceneRun.Get<Animator>("Smasher");
            Transform player = SceneRun.Find("Player").transform;
            bool smashed = false, rose = false;
            int jumps = 0, lastJump = 0, frames = 0;
            float top = -10f, firstJump = 0f;
            // Each step advances one frame and updates every tracker. A change in LastJumpFrame
            // counts as a hop. firstJump keeps the time of the first frame with a nonzero
            // LastJumpFrame. 'smashed' latches once Smash plays while harmful. 'rose' latches only
            // after that, once Idle plays while harmless.
            System.Action step = () =>
            {
                run.Frames(1);
                frames++;
                firstJump = firstJump == 0f && hopper.LastJumpFrame != 0 ? Time.time : firstJump;
                jumps += hopper.LastJumpFrame != lastJump ? 1 : 0;
                lastJump = hopper.LastJumpFrame;
                top = Mathf.Max(top, hopper.transform.position.y);
                smashed |= smashAnim.GetCurrentAnimatorStateInfo(0).IsName("Smash") && !smasher.MostlyHarmless;
                rose |= smashed && smashAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle") && smasher.MostlyHarmless;
            };
            // Stepping stops at the frame the bomb clone first exists, so the animator and
            // positions are checked at the moment of the throw. The 250-frame cap makes NotNull
            // fail instead of looping forever.
            while (SceneRun.Find("Bomb(Clone)") == null && frames < 250)
                step();
            GameObject bomb = SceneRun.Find("Bomb(Clone)");
            Assert.NotNull(bomb);
            // The bomb must come from the Attacking clip's event. The bomber must be within 1 unit
            // of its TargetOffset spot, 5 units ahead of the player in z.
            Assert.True(bomberAnim.GetCurrentAnimatorStateInfo(0).IsName("Attacking"));
            Assert.InRange(Vector3.Distance(SceneRun.Find("Bomber").transform.position, player.position + new Vector3(0, 0, 5)), 0f, 1f);
            // Moving the bomb one second along its launch velocity, ignoring gravity, must bring
            // it within 1.6 units of the player on the ground plane.
            Vector3 landing = bomb.transform.position + bomb.GetComponent<Rigidbody>().velocity * 1f;
            Assert.InRange(Vector2.Distance(new Vector2(landing.x, landing.z), new Vector2(player.position.x, player.position.z)), 0f, 1.6f);
            // 180 more steps give the smasher and hopper time for their later checks.
            for (int i = 0; i < 180; i++)
                step();
            // JumpInterval is 0.5, so no hop may come before 0.45 s.
            Assert.True(firstJump >= 0.45f, "first hop at " + firstJump);
            Assert.True(smashed && rose);
            Assert.True(Vector3.Angle(smasher.transform.forward, player.position - smasher.transform.position) < 10f);
            Assert.True(jumps >= 2, "hops " + jumps);
            // JumpHeight is 2.0 from a start of -0.05, so the highest point must land between 1.2
            // and 2.2.
            Assert.InRange(top, 1.2f, 2.2f);
            Assert.NotNull(SceneRun.Get<NPCElement>("Stomper").Target);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J25: a burrow lobber (on an NPC layer, a mesh floor) that sees the player turns to it for its launch delay, lobs a rock
        // from its attack clip's event, burrows (body hidden, collider off, mound gone), then comes up again elsewhere within
        // reach of the player with a new mound.
        [Fact]
        public void BurrowLobberLobsBurrowsAndComesUpWithinReach()
        {
            string anim = ", { 'type': 'NPCVisualElement' }, { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ ";
            // The floor's BoxCollider becomes a MeshCollider using the Floor asset, whose extents
            // of 40 × 0.5 × 40 match the 80 × 1 × 80 box. The Lobber is put on layer 9 and given a
            // LobberBody child renderer. Mound is an empty prefab.
            SceneRun run = new SceneRun().Scene("Npcs", @"{
              'objects': [ " + Lucky.Replace("BoxCollider', 'fields': { 'size': [80, 1, 80] }", "MeshCollider', 'fields': { 'sharedMesh': '@asset:Floor' }") + ", " + Level + @",
                " + Npc("Lobber", "4, 0, -16", "NPCBurrowLobberController", "'Projectile': '@prefab:Rock', 'MoundPrefab': '@prefab:Mound', 'BodyCollider': '@Lobber/UnityEngine.CapsuleCollider', " +
                    "'ProjectileLaunchDelay': 2.0, 'BurrowFinishDelay': 0.5, 'BurrowDuration': 0.5, 'UnburrowDuration': 0.3", ", 'LimitedSightRange': false", anim +
                    @"{ 'name': 'Idle', 'transitions': [ { 'when': 'Attack', 'to': 'Attacking' }, { 'when': 'BurrowNoDive', 'to': 'Burrow' } ] },
                    { 'name': 'Attacking', 'length': 0.4, 'events': [ { 'time': 0.2, 'function': 'OnAttack' } ], 'transitions': [ { 'to': 'Idle' } ] },
                    { 'name': 'Burrow', 'transitions': [ { 'when': 'UnburrowNoTarget', 'to': 'Idle' } ] } ] } }").Replace("'name': 'Lobber', ", "'name': 'Lobber', 'layer': 9, ") + @",
                { 'name': 'LobberBody', 'parent': 'Lobber', 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] } ],
              'assets': [ { 'name': 'Floor', 'path': 'Floor', 'type': 'UnityEngine.Mesh', 'fields': { 'bounds': { 'm_Center': [0, 0, 0], 'm_Extents': [40, 0.5, 40] } } } ],
              'prefabs': [ " + Setup + @", { 'name': 'Mound', 'components': [ ] },
                { 'name': 'Rock', 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } } ] } ] }").Start("Npcs");
            var lobber = SceneRun.Get<NPCBurrowLobberController>("Lobber");
            Transform player = SceneRun.Find("Player").transform;
            // The first mound is spawned within the first three frames, before any attack.
            run.Frames(3);
            Assert.NotNull(SceneRun.Find("Mound(Clone)"));
            int frames = 0;
            // 'frames' is shared by all three waits, so the caps of 250, 400 and 600 count from
            // the first wait.
            while (SceneRun.Find("Rock(Clone)") == null && frames++ < 250)
                run.Frames(1);
            GameObject rock = SceneRun.Find("Rock(Clone)");
            Assert.NotNull(rock);
            // At the moment of the lob, the lobber must face the player within 10 degrees, and the
            // rock must leave at 20 units per second or more.
            Assert.True(Vector3.Angle(lobber.transform.forward, player.position - lobber.transform.position) < 10f);
            Assert.True(rock.GetComponent<Rigidbody>().velocity.magnitude >= 20f, "rock " + rock.GetComponent<Rigidbody>().velocity);
            while (lobber.CurrentState != NPCBurrowLobberController.State.Burrowed && frames++ < 400)
                run.Frames(1);
            Assert.Equal(NPCBurrowLobberController.State.Burrowed, lobber.CurrentState);
            // While burrowed, the body renderer and body collider are both off.
            Assert.True(!SceneRun.Get<MeshRenderer>("LobberBody").enabled && !lobber.BodyCollider.enabled);
            while (lobber.CurrentState != NPCBurrowLobberController.State.Unburrowing && frames++ < 600)
                run.Frames(1);
            Assert.Equal(NPCBurrowLobberController.State.Unburrowing, lobber.CurrentState);
            // It must come up between 7.5 and 16.5 units from the player, shown again and
            // collidable, with the new mound placed within 0.1 of it.
            float reach = Vector3.Distance(lobber.transform.position, player.position);
            Assert.InRange(reach, 7.5f, 16.5f);
            Assert.True(SceneRun.Get<MeshRenderer>("LobberBody").enabled && lobber.BodyCollider.enabled);
            Assert.True(Vector3.Distance(SceneRun.Find("Mound(Clone)").transform.position, lobber.transform.position) < 0.1f);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J25: a juggler holds its balls (kinematic, colliders off, the 'Normal' look shown) while no player is near; one the
        // player comes near turns them 'Active' and, after its launch cooldown, throws one at the player (the ball drops
        // out of kinematic, takes its projectile part up to its root and shows neither look) while the rest wait.
        [Fact]
        public void JugglerThrowsABallAtANearPlayer()
        {
            // 'more' adds CharacterHealth to each juggler. Only Near has limited sight range
            // turned off, and Far stands 30 units off along x.
            string juggler = "'_ballPrefab': '@prefab:Ball', '_launchCooldown': 1.0", more = ", { 'type': 'Melbetix.SuperLucky.Gameplay.Character.CharacterHealth' }";
            SceneRun run = new SceneRun().Scene("Npcs", @"{
              'objects': [ " + Lucky + ", " + Level + @",
                " + Npc("Near", "0, 0, -15", "Melbetix.SuperLucky.Gameplay.Npc.NpcJugglerDefaultController", juggler, ", 'LimitedSightRange': false", more) + @",
                " + Npc("Far", "30, 0, 10", "Melbetix.SuperLucky.Gameplay.Npc.NpcJugglerDefaultController", juggler, "", more) + @" ],
              'prefabs': [ " + Setup + @", { 'name': 'Ball', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } },
                    { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.4 } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Npc.Behaviors.JugglerBall', 'fields': { '_stateToComponentEnablers': [
                        { 'State': 'Normal', 'EnableGameObjects': [ '@Ball/Calm' ] }, { 'State': 'Active', 'EnableGameObjects': [ '@Ball/Alert' ] } ] } } ],
                  'children': [ { 'name': 'Core', 'components': [ { 'type': 'Melbetix.Unity.ProjectileSystem.Projectile', 'fields': { 'DefaultLaunchTimeToTarget': 1.0 } } ] },
                    { 'name': 'Calm' }, { 'name': 'Alert' } ] } ] }").Start("Npcs").Frames(50);
            // Each juggler must have three JugglerBall children after 50 frames.
            var far = SceneRun.Find("Far").GetComponentsInChildren<Melbetix.SuperLucky.Gameplay.Npc.Behaviors.JugglerBall>();
            var near = SceneRun.Find("Near").GetComponentsInChildren<Melbetix.SuperLucky.Gameplay.Npc.Behaviors.JugglerBall>();
            Assert.True(far.Length == 3 && near.Length == 3);
            // Every ball of the far juggler is held: kinematic, collider disabled, Calm shown and
            // Alert hidden.
            foreach (var ball in far)
                Assert.True(ball.GetComponent<Rigidbody>().isKinematic && !ball.GetComponent<Collider>().enabled && ball.transform.Find("Calm").gameObject.activeSelf && !ball.transform.Find("Alert").gameObject.activeSelf);
            // The near juggler has spotted the player, so its first ball is still held but shows
            // the Alert look.
            Assert.True(near[0].GetComponent<Rigidbody>().isKinematic && near[0].transform.Find("Alert").gameObject.activeSelf);

            // 90 more frames pass the 1.0 launch cooldown.
            run.Frames(90);
            // The first ball must be thrown: no longer kinematic, with a Projectile on its own
            // object and neither look shown. The other two stay kinematic.
            Rigidbody thrown = near[0].GetComponent<Rigidbody>();
            Assert.False(thrown.isKinematic);
            Assert.NotNull(thrown.GetComponent<Melbetix.Unity.ProjectileSystem.Projectile>());
            Assert.True(!near[0].transform.Find("Calm").gameObject.activeSelf && !near[0].transform.Find("Alert").gameObject.activeSelf);
            Assert.True(near[1].GetComponent<Rigidbody>().isKinematic && near[2].GetComponent<Rigidbody>().isKinematic);
            // Only the horizontal direction is compared, so the ball's arc height does not matter.
            // It must head within 10 degrees of the player.
            Vector3 toPlayer = SceneRun.Find("Player").transform.position - thrown.position;
            Assert.True(Vector3.Angle(new Vector3(thrown.velocity.x, 0, thrown.velocity.z), new Vector3(toPlayer.x, 0, toPlayer.z)) < 10f, "ball " + thrown.velocity);
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
