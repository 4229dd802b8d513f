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

        // J36: the player jumps into the button above it, which its head bonks (the jump stops there) and turns on; the
        // button further on stays off until the player walks under it and jumps into it too.
        [Fact]
        public void JumpingIntoBonkableButtonsTurnsThemOn()
        {
            SceneRun run = new SceneRun().Scene("Bonk", @"{ 'objects': [ " + Player + @",
                { 'name': 'ButtonA', 'position': [0, 2.2, 0], 'components': [ " + Box + @", { 'type': 'BonkableButton' } ] },
                { 'name': 'ButtonB', 'position': [2.5, 2.2, 0], 'components': [ " + Box + @", { 'type': 'BonkableButton' } ] } ],
              'input': [ { 'frame': 5, 'press': 'Action1' }, { 'frame': 60, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 22 }, { 'frame': 100, 'press': 'Action1' } ] }").Start("Bonk").Frames(30);

            Assert.True(SceneRun.Get<BonkableButton>("ButtonA").On);
            Assert.False(SceneRun.Get<BonkableButton>("ButtonB").On);
            Assert.True(SceneRun.Find("Player").transform.position.y < 1f);
            run.Frames(100);
            Assert.True(SceneRun.Get<BonkableButton>("ButtonB").On);
        }

        // A foxberry at x, z (a FairyCollectable the player picks up by walking through it), under parent, with more components.
        static string Berry(string name, int x, int z, string parent = "", string more = "")
        {
            return "{ 'name': '" + name + "', " + (parent == "" ? "" : "'parent': '" + parent + "', ") + "'position': [" + x + ", 0.5, " + z + @"], 'components': [
                { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, " + more + "{ 'type': 'Melbetix.SuperLucky.Gameplay.Pickups.FairyCollectable', 'fields': { 'PickupEffect': 'FoxBerry' } } ] }";
        }

        // J37: walking along a line the player picks up a timed sequence's triggering berry, which brings out its berries one by
        // one, and collects them in time: the reward comes out; a second sequence whose berries lie off the path runs out of
        // time and resets (berries back, hidden, and its triggering berry back). The player then picks up the two pieces its
        // puzzle requires and the puzzle is complete (it tells its node of each piece as it comes); a piece naming a puzzle that does
        // not exist is left uncollected.
        [Fact]
        public void TimedSequencesAndPuzzlesAreSolvedByTheirParts()
        {
            string piece = "{ 'type': 'PuzzlePiece', 'fields': { 'PuzzleID': '{0}', 'ID': '{1}' } }, ";
            SceneRun run = new SceneRun().Scene("Puzzles", @"{ 'objects': [ " + Player + @",
                { 'name': 'Sequence', 'position': [3, 0.5, 0], 'components': [ { 'type': 'TimedSequenceChallenge', 'fields': { 'TriggeringObject': '@Start', 'Reward': '@Prize', 'ActivationDuration': 0.6, 'GracePeriodAfterActivationComplete': 2 } } ] },
                " + Berry("Start", 2, 0) + ", " + Berry("S1", 4, 0, "Sequence") + ", " + Berry("S2", 6, 0, "Sequence") + ", " + Berry("S3", 8, 0, "Sequence") + @",
                { 'name': 'Prize', 'position': [3, 2, 0] }, { 'name': 'Missed', 'position': [3, 2, 6] },
                { 'name': 'Late', 'position': [4, 0.5, 6], 'components': [ { 'type': 'TimedSequenceChallenge', 'fields': { 'TriggeringObject': '@LateStart', 'Reward': '@Missed', 'ActivationDuration': 0.3, 'GracePeriodAfterActivationComplete': 2 } } ] },
                " + Berry("LateStart", 1, 0) + ", " + Berry("L1", 4, 6, "Late") + ", " + Berry("L2", 6, 6, "Late") + @",
                { 'name': 'Puzzle', 'components': [ { 'type': 'PuzzleElement', 'fields': { '_requiredPieces': [ 'a', 'b' ] } }, { 'type': 'PuzzleController' } ] },
                " + Berry("PieceA", 10, 0, "", piece.Replace("{0}", "Puzzle").Replace("{1}", "a")) + ", " + Berry("PieceB", 12, 0, "", piece.Replace("{0}", "Puzzle").Replace("{1}", "b"))
                + ", " + Berry("Stray", 14, 0, "", piece.Replace("{0}", "Nope").Replace("{1}", "c")) + @" ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 150 } ] }").Start("Puzzles").Frames(2);

            Assert.False(SceneRun.Find("Prize").activeSelf);
            Assert.False(SceneRun.Find("S1").activeSelf);
            PuzzlePiece stray = SceneRun.Get<PuzzlePiece>("Stray");
            var collected = new System.Collections.Generic.List<string>();
            SceneRun.Get<PuzzleElement>("Puzzle").Events.RegisterEventHandler<PuzzlePieceCollectedEvent>(e => collected.Add(e.Piece));
            run.Frames(28);
            Assert.True(SceneRun.Find("S1").activeSelf);
            Assert.False(SceneRun.Find("S2").activeSelf);
            run.Frames(132);
            Assert.Null(SceneRun.Find("Sequence"));
            Assert.True(SceneRun.Find("Prize").activeSelf);
            Assert.False(SceneRun.Find("Missed").activeSelf);
            Assert.Null(SceneRun.Find("L1"));
            Assert.False(SceneRun.Find("L1(Clone)(Clone)").activeSelf);
            Assert.True(Engine.LiveObjects().Single(go => go.name.StartsWith("LateStart") && go.activeSelf).transform.position.x == 1f);
            PuzzleElement puzzle = SceneRun.Get<PuzzleElement>("Puzzle");
            Assert.True(puzzle.IsCompleted);
            Assert.Equal(new[] { "a", "b" }, puzzle.CollectedPieces);
            Assert.Equal(new[] { "a", "b" }, collected);
            Assert.Null(SceneRun.Find("Stray"));
            Assert.False(stray.IsCollected);
        }

        // J37: walking right (the camera rig of CameraTests in place) the player crosses a teleport platform with no target
        // and walks on; it walks into a teleport block, is drawn into it and comes out at the block's target, walks on over a
        // teleport platform there and, once the screen has faded out, lands at the platform's target.
        [Fact]
        public void TeleportBlocksAndPlatformsMoveThePlayer()
        {
            string trigger = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, ";
            SceneRun run = new SceneRun().Scene("Teleport", @"{ 'objects': [ " + Player + @",
                { 'name': 'Rig', 'components': [
                    { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam', '_flatScreenListener': '@Listener',
                      '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera', 'DefaultFlatScreenCameraSettings': '@asset:Wide' } },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ] },
                { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Fade', 'parent': 'FlatCam', 'components': [ { 'type': 'MelbetixScreenOverlay', 'fields': { 'TypeOfOverlay': 'FadeOverlay' } } ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },
                { 'name': 'Nowhere', 'position': [2, 0.5, 0], 'components': [ " + trigger + @"{ 'type': 'TeleportPlatform' } ] },
                { 'name': 'Block', 'position': [5, 0.5, 0], 'components': [ " + Box + @", { 'type': 'TeleportBlock', 'fields': { '_target': '@Exit' } } ] },
                { 'name': 'Exit', 'position': [0, 0.05, 10] },
                { 'name': 'Pad', 'position': [4, 0.5, 11], 'components': [ " + trigger + @"{ 'type': 'TeleportPlatform', 'fields': { 'TeleportTarget': '@Landing', '_flatScreenCameraSettingsAfterTeleport': '@asset:Wide' } } ] },
                { 'name': 'Landing', 'position': [-10, 0.05, -5] } ],
              'assets': [ { 'name': 'Wide', 'type': 'Melbetix.SuperLucky.Camera.FlatScreenCameraSettings', 'fields': { 'OffsetFromCharacter': 10, 'DesiredCameraAngle': 0, 'IsFixedToPlayer': true } } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 200 } ] }").Start("Teleport");
            Transform player = SceneRun.Find("Player").transform;
            run.Frames(30);
            Assert.InRange(player.position.x, 2f, 3f);
            Assert.Equal(0f, player.position.z);
            run.Frames(80);
            Assert.InRange(player.position.x, -0.1f, 0.1f);
            Assert.InRange(player.position.z, 10f, 10.5f);
            run.Frames(110);
            Assert.InRange(player.position.x, 10.5f, 11.5f);
            Assert.InRange(Melbetix.SuperLucky.Camera.CameraMotor.Instance.CurrentFadeIntensity, 0.5f, 1f);
            run.Frames(10);
            Assert.Equal(new Vector2(-10f, -5f), new Vector2(player.position.x, player.position.z));
        }

        // J37: each tail swipe turns the three totem tiers on a position; TotemLogic sends its solved trigger (a door goes)
        // only once all three stand right. A lit beam reaching a lens lights the lens's own beam, which reaching the goal
        // sends its trigger; a lens no beam reaches stays dark, and the lit lens goes dark once the first beam moves away.
        [Fact]
        public void TotemsTurnRightAndLensBeamsReachTheGoal()
        {
            string tier = "{ 'type': 'RegisteringTailSwipes', 'fields': { 'correctTotemPosition': 2 } } ] }";
            string beam = "{ 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } }, { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, { 'type': 'FocusLensBeam' } ] }";
            SceneRun run = new SceneRun().Scene("Totem", @"{ 'objects': [ " + Player + @",
                { 'name': 'Tier1', 'position': [1, 0.5, 0], 'components': [ " + Box + ", " + tier + @",
                { 'name': 'Tier2', 'position': [-1, 0.5, 0], 'components': [ " + Box + ", " + tier + @",
                { 'name': 'Tier3', 'position': [0, 0.5, 1], 'components': [ " + Box + ", " + tier + @",
                { 'name': 'Totem', 'components': [ { 'type': 'TotemLogic', 'fields': { 'TotemSolvedTrigger': 'totem_solved', 'totemTier1': '@Tier1', 'totemTier2': '@Tier2', 'totemTier3': '@Tier3' } } ] },
                { 'name': 'TotemDoor', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'totem_solved' } } ] },
                { 'name': 'Sun', 'position': [10, 0.5, 10], 'components': [ " + beam + @",
                { 'name': 'Lens', 'position': [10.8, 0.5, 10], 'components': [ " + Box.Replace("'size'", "'isTrigger': true, 'size'") + @", { 'type': 'FocusLensTrigger', 'fields': { 'SelfBeam': '@LensBeam' } } ] },
                { 'name': 'LensBeam', 'position': [11.6, 0.5, 10], 'components': [ " + beam + @",
                { 'name': 'Goal', 'position': [12.4, 0.5, 10], 'components': [ " + Box.Replace("'size'", "'isTrigger': true, 'size'") + @", { 'type': 'FocusLenseGoal', 'fields': { 'TriggerToSend': 'lens_goal' } } ] },
                { 'name': 'LensDoor', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'lens_goal' } } ] },
                { 'name': 'DarkLens', 'position': [10, 0.5, 14], 'components': [ " + Box.Replace("'size'", "'isTrigger': true, 'size'") + @", { 'type': 'FocusLensTrigger', 'fields': { 'SelfBeam': '@DarkBeam' } } ] },
                { 'name': 'DarkBeam', 'position': [10.8, 0.5, 14], 'components': [ " + beam + @" ],
              'input': [ { 'frame': 5, 'press': 'Action3' }, { 'frame': 60, 'press': 'Action3' } ] }").Start("Totem").Frames(30);

            Assert.Equal(1, SceneRun.Get<RegisteringTailSwipes>("Tier3").currentTotemPosition);
            Assert.NotNull(SceneRun.Find("TotemDoor"));
            Assert.True(SceneRun.Find("LensBeam").activeSelf);
            Assert.Null(SceneRun.Find("LensDoor"));
            Assert.False(SceneRun.Find("DarkBeam").activeSelf);
            SceneRun.Find("Sun").transform.position = new Vector3(10, 0.5f, 5);
            run.Frames(40);
            Assert.True(SceneRun.Get<TotemLogic>("Totem").totemStatus2);
            Assert.Null(SceneRun.Find("TotemDoor"));
            Assert.False(SceneRun.Find("LensBeam").activeSelf);
        }

        // J37: a fuse (quest item) brought to a tesla coil's receptacle energizes it while a trigger links it to a power
        // source, and it passes the power on to the coil it touches: both their lights come on; a coil with a fuse but no
        // source is not kept energized. Once the source is moved away both coils go dark.
        [Fact]
        public void TeslaCoilsCarryPowerFromTheirSource()
        {
            string body = "{ 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } }, { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, ";
            string coil = body + "{ 'type': 'Melbetix.SuperLucky.QuestSystem.Receptacle.Receptacle', 'fields': { '_questItem': '@asset:Fuse' } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Interactables.TeslaElectric', 'fields': { '_activateWhileEnergized': '@{0}' } } ] }";
            string fuse = "'components': [ { 'type': 'Melbetix.SuperLucky.QuestSystem.QuestItemAttachment', 'fields': { '_questItem': '@asset:Fuse' } } ] }";
            SceneRun run = new SceneRun().Scene("Tesla", @"{ 'objects': [
                { 'name': 'Battery', 'position': [0, 0.5, 0], 'components': [ " + body + @"{ 'type': 'Melbetix.SuperLucky.Gameplay.Interactables.TeslaElectric', 'fields': { '_powerSource': true } } ] },
                { 'name': 'Coil', 'position': [0.8, 0.5, 0], 'components': [ " + coil.Replace("{0}", "Spark") + @",
                { 'name': 'Coil2', 'position': [1.6, 0.5, 0], 'components': [ " + body + @"{ 'type': 'Melbetix.SuperLucky.Gameplay.Interactables.TeslaElectric', 'fields': { '_activateWhileEnergized': '@Spark2' } } ] },
                { 'name': 'Lone', 'position': [0, 0.5, 6], 'components': [ " + coil.Replace("{0}", "Spark3") + @",
                { 'name': 'Fuse', 'position': [0.8, 0.5, -5], " + fuse + @", { 'name': 'Fuse3', 'position': [0, 0.5, 6.5], " + fuse + @",
                { 'name': 'Spark' }, { 'name': 'Spark2' }, { 'name': 'Spark3' } ],
              'assets': [ { 'name': 'Fuse', 'type': 'Melbetix.SuperLucky.QuestSystem.QuestItem' } ] }").Start("Tesla").Frames(5);
            Assert.False(SceneRun.Find("Spark").activeSelf);
            SceneRun.Find("Fuse").transform.position = new Vector3(0.8f, 0.5f, -0.5f);
            run.Frames(5);

            Assert.True(SceneRun.Find("Spark").activeSelf);
            Assert.True(SceneRun.Find("Spark2").activeSelf);
            Assert.False(SceneRun.Find("Spark3").activeSelf);
            SceneRun.Find("Battery").transform.position = new Vector3(0, 0.5f, -6);
            run.Frames(5);
            Assert.False(SceneRun.Find("Spark").activeSelf);
            Assert.False(SceneRun.Find("Spark2").activeSelf);
        }

        // J37: the player picks up a power cell (a tesla power source) and uses it on frame 30, a frame with no physics
        // step: the use still arrives, and the coil the cell touches and the coil touching that one light up.
        [Fact]
        public void AHeldPowerCellUsedOnAnyFrameEnergizesTheCoilChain()
        {
            string body = "{ 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } }, { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, ";
            string coil = body + "{ 'type': 'Melbetix.SuperLucky.Gameplay.Interactables.TeslaElectric', 'fields': { '_activateWhileEnergized': '@{0}' } } ] }";
            new SceneRun().Scene("Cell", @"{ 'objects': [ " + Player.Replace("{ 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }",
                    "{ 'type': 'PickupController' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }") + @",
                { 'name': 'Cell', 'tag': 'Carryable', 'position': [0, 0.5, 0.8], 'components': [ " + body + @"{ 'type': 'Melbetix.SuperLucky.Gameplay.Interactables.TeslaElectric', 'fields': { '_powerSource': true } } ] },
                { 'name': 'Coil', 'position': [0.8, 0.5, 1.2], 'components': [ " + coil.Replace("{0}", "Spark") + @",
                { 'name': 'Coil2', 'position': [1.6, 0.5, 1.2], 'components': [ " + coil.Replace("{0}", "Spark2") + @",
                { 'name': 'Spark' }, { 'name': 'Spark2' } ],
              'input': [ { 'frame': 5, 'press': 'Action3' }, { 'frame': 30, 'press': 'Action2' } ] }").Start("Cell").Frames(40);

            Assert.True(SceneRun.Find("Spark").activeSelf);
            Assert.True(SceneRun.Find("Spark2").activeSelf);
        }

        // J37: hidden objects start unseen behind their hidden material; one near the player shows partly, and fully (its own
        // materials back) once the player walks into it; a lantern's cone fully reveals the one it faces and not one beside it;
        // one with nothing under it to reset goes. A marble rolling into a one-use socket is drawn into the hole, held, then
        // launched out of it along the hole's forward: the socket sends its trigger (a door goes) and shows its used look; its
        // socketed signal turns on a lamp.
        [Fact]
        public void HiddenObjectsAreRevealedAndSocketsLaunchMarbles()
        {
            string hidden = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Rock' } }, "
                + "{ 'type': 'HiddenObject', 'fields': { 'HiddenObjectMaterial': '@asset:Glass', 'ProximityRevealRange': 5, 'CanDoFullReveal': {0} } } ], 'children': [ { 'name': 'Gem' } ] }";
            SceneRun run = new SceneRun().Scene("Hidden", @"{ 'objects': [ " + Player + @",
                { 'name': 'Shy', 'position': [3, 0.5, 0], 'components': [ " + hidden.Replace("{0}", "true") + @",
                { 'name': 'Faced', 'position': [0, 0.5, 30], 'components': [ " + hidden.Replace("{0}", "false") + @",
                { 'name': 'Beside', 'position': [12, 0.5, 30], 'components': [ " + hidden.Replace("{0}", "false") + @",
                { 'name': 'Lone', 'position': [0, 0.5, -30], 'components': [ " + hidden.Replace("{0}", "false").Replace(", 'children': [ { 'name': 'Gem' } ]", "") + @",
                { 'name': 'Lantern', 'position': [0, 0.5, 20], 'components': [ { 'type': 'RevealHiddenObjectsInCone' } ] },
                { 'name': 'Marble', 'position': [-10, 0.5, 0], 'components': [ { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.5 } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [0, 0, 5] } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.Marble.MarbleController' } ] },
                { 'name': 'Socket', 'position': [-10, 0.5, 4], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [2, 2, 2] } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.Marble.MarbleSocket', 'fields': { '_socketPosition': '@Hole', '_onlyOneUse': true, '_activationTrigger': 'marble_in', '_marbleSocketedSignal': 'marble_socketed',
                      '_usedVisual': '@Used', '_unusedVisual': '@Unused' } } ], 'children': [ { 'name': 'Hole', 'rotation': [0, 90, 0] }, { 'name': 'Used' }, { 'name': 'Unused' } ] },
                { 'name': 'Door', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'marble_in' } } ] },
                { 'name': 'Switch', 'components': [ { 'type': 'Melbetix.Unity.Events.SharedTriggerable', 'fields': { '_role': 'Combined', '_stimulus': 'OnSignalPattern',
                    '_signalsRequired': [ { 'Name': 'marble_socketed', 'State': true } ], '_reaction': 'SetEnabled', '_enabled': true, '_objectToEnable': '@Lamp' } } ] },
                { 'name': 'Lamp', 'active': false } ],
              'assets': [ { 'name': 'Rock', 'type': 'UnityEngine.Material' }, { 'name': 'Glass', 'type': 'UnityEngine.Material' } ],
              'input': [ { 'frame': 40, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 40 } ] }").Start("Hidden").Frames(30);

            HiddenObject shy = SceneRun.Get<HiddenObject>("Shy");
            Assert.True(shy.Hidden);
            Assert.True(SceneRun.Get<MeshRenderer>("Shy").enabled);
            Assert.NotEqual("Rock", SceneRun.Get<MeshRenderer>("Shy").sharedMaterial.name);
            Assert.False(SceneRun.Get<HiddenObject>("Faced").Hidden);
            Assert.Equal("Rock", SceneRun.Get<MeshRenderer>("Faced").sharedMaterial.name);
            Assert.True(SceneRun.Get<HiddenObject>("Beside").Hidden);
            Assert.False(SceneRun.Get<MeshRenderer>("Beside").enabled);
            Assert.Null(SceneRun.Find("Lone"));
            Transform marble = SceneRun.Find("Marble").transform;
            run.Frames(30);
            Assert.Equal(new Vector3(-9.5f, 0.5f, 4f), marble.position);
            Assert.True(marble.GetComponent<Rigidbody>().isKinematic);
            Assert.NotNull(SceneRun.Find("Door"));
            Assert.True(SceneRun.Find("Lamp").activeSelf);
            run.Frames(60);
            Assert.False(shy.Hidden);
            Assert.Equal("Rock", SceneRun.Get<MeshRenderer>("Shy").sharedMaterial.name);
            Assert.True(marble.position.x > -8f);
            Assert.True(marble.GetComponent<Melbetix.SuperLucky.Gameplay.Minigames.Marble.MarbleController>().WasLaunched);
            Assert.Null(SceneRun.Find("Door"));
            Assert.True(SceneRun.Find("Used").activeSelf);
            Assert.False(SceneRun.Find("Unused").activeSelf);
        }

        // J37: a ghost lantern the player carries (its child) lights the ghost platform it is walked up to: the platform fades
        // in and turns solid. (It stands on layer 31, where the lantern's mask of layers no scene names comes out.) A lamp
        // standing off the path blasts when the player nears a sender of its trigger, and lights a platform beyond its passive reach.
        [Fact]
        public void CarriedGhostLanternLightsAGhostPlatform()
        {
            string receiver = @"'tag': 'GhostLightReceiver', 'layer': 31, 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Ghost' } }, { 'type': 'SuperLucky.Gameplay.Platforms.GhostLightReceiver', 'fields': { '_shouldToggleCollision': true } } ] }";
            SceneRun run = new SceneRun().Scene("Ghost", @"{ 'objects': [ " + Player.Replace("PlayerController' } ]", @"PlayerController' } ],
                'children': [ { 'name': 'Lantern', 'position': [0, 1, 0], 'components': [ { 'type': 'SuperLucky.Gameplay.Platforms.GhostLightSource', 'fields': { '_passiveLightRadius': 1.5 } } ] } ]") + @",
                { 'name': 'Platform', 'position': [5, 0.5, 0], " + receiver + @",
                { 'name': 'Far', 'position': [0, 0.5, -6], " + receiver + @",
                { 'name': 'Lamp', 'position': [0, 1, -10], 'components': [ { 'type': 'SuperLucky.Gameplay.Platforms.GhostLightSource', 'fields': { '_passiveLightRadius': 1, '_blastRadius': 6,
                    '_visibilityDecayDelay': 5, '_listenForBlastTrigger': 'ghost_blast' } } ] },
                { 'name': 'Blaster', 'position': [3, 0.5, 0], 'components': [ { 'type': 'Melbetix.Unity.Events.SharedTriggerable', 'fields': { '_role': 'Sender', '_stimulus': 'OnProximity',
                    '_targetPlayer': true, '_proximity': 1, '_triggerOnlyOnce': true, '_step': 1, '_sendTrigger': 'ghost_blast' } } ] } ],
              'assets': [ { 'name': 'Ghost', 'type': 'UnityEngine.Material' } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 45 } ] }").Start("Ghost").Frames(30);
            var platform = SceneRun.Get<SuperLucky.Gameplay.Platforms.GhostLightReceiver>("Platform");
            Assert.Equal(SuperLucky.Gameplay.Platforms.GhostLightReceiver.Visibility.Invisible, platform.CurrentVisibility);
            run.Frames(120);
            Assert.Equal(SuperLucky.Gameplay.Platforms.GhostLightReceiver.Visibility.Visible, platform.CurrentVisibility);
            Assert.False(SceneRun.Get<BoxCollider>("Platform").isTrigger);
            Assert.Equal(SuperLucky.Gameplay.Platforms.GhostLightReceiver.Visibility.Visible, SceneRun.Get<SuperLucky.Gameplay.Platforms.GhostLightReceiver>("Far").CurrentVisibility);
        }

        // J35/J37: a flip platform started backwards plays its flip (its animator told so) and faces front; with the other
        // platform already front the flip-switch manager shows its reward and sends its trigger, which defeats the first
        // wave of a group activation: its second wave comes out, and once that is gone the group sends its trigger (a gate
        // goes); a manager whose solution does not match its platforms says so. The maze cube, turning clockwise, freezes its
        // block and pole at one turn event and frees them at the next; a burrowable, damaging maze wall shows its burrow beam
        // and fruit, a plain one its bottom beam and top collision.
        [Fact]
        public void FlipSwitchesWavesMazeCubesAndWalls()
        {
            string flip = "{ 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'transitions': [ { 'when': 'StartBackwards', 'to': 'Flip' } ] }, "
                + "{ 'name': 'Flip', 'length': 0.3, 'events': [ { 'time': 0.2, 'function': 'ChangeFacing' } ] } ] } }, ";
            string platforms = "'SwitchPlatforms': [ '@Back/Melbetix.Assets.SuperLucky.Gameplay.Interactables.FlipSwitchPlatform', '@Front/Melbetix.Assets.SuperLucky.Gameplay.Interactables.FlipSwitchPlatform' ]";
            string wall = "'children': [ { 'name': '{0}Bottom' }, { 'name': '{0}Burrow' }, { 'name': '{0}Fruit' }, { 'name': '{0}Top' } ] }";
            SceneRun run = new SceneRun().Scene("Flip", @"{ 'objects': [
                { 'name': 'Back', 'components': [ " + flip + @"{ 'type': 'Melbetix.Assets.SuperLucky.Gameplay.Interactables.FlipSwitchPlatform' } ] },
                { 'name': 'Front', 'components': [ " + flip + @"{ 'type': 'Melbetix.Assets.SuperLucky.Gameplay.Interactables.FlipSwitchPlatform', 'fields': { 'StartBackwards': false } } ] },
                { 'name': 'Manager', 'components': [ { 'type': 'Melbetix.Assets.SuperLucky.Gameplay.Interactables.FlipSwitchManager', 'fields': { " + platforms + @", 'Solution': [ true, true ], 'PuzzleReward': '@Reward', '_sendTrigger': 'flipped' } } ] },
                { 'name': 'Odd', 'components': [ { 'type': 'Melbetix.Assets.SuperLucky.Gameplay.Interactables.FlipSwitchManager', 'fields': { " + platforms + @", 'Solution': [ true ], 'PuzzleReward': '@OddReward' } } ] },
                { 'name': 'Reward' }, { 'name': 'OddReward' },
                { 'name': 'Waves', 'components': [ { 'type': 'GroupActivationController', 'fields': { 'Groups': [ '@Wave1', '@Wave2' ], 'TriggerToSendOnComplete': 'waves_done' } } ] },
                { 'name': 'Wave1', 'children': [ { 'name': 'Bat1', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'flipped' } } ] } ] },
                { 'name': 'Wave2', 'children': [ { 'name': 'Bat2' } ] },
                { 'name': 'Gate', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'waves_done' } } ] },
                { 'name': 'Cube', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'transitions': [ { 'when': 'Clockwise', 'to': 'Turn' } ] },
                    { 'name': 'Turn', 'length': 2, 'events': [ { 'time': 0.2, 'function': 'AnimEvent' }, { 'time': 1.2, 'function': 'AnimEvent' } ] } ] } },
                    { 'type': 'Melbetix.Assets.SuperLucky.Gameplay.Interactables.MazeGiantCubeSwitch' } ], 'children': [ { 'name': 'Block', 'components': [ { 'type': 'UnityEngine.Rigidbody' } ] },
                    { 'name': 'Pole', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.ClimbingPole' } ] } ] },
                { 'name': 'Veggie', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Obstacles.VeggieMazeWall', 'fields': { 'Burrowable': true, 'Damaging': true,
                    'BottomBeam': '@VBottom', 'BurrowBeam': '@VBurrow', 'FruitToppers': '@VFruit', 'TopWallCollision': '@VTop' } } ], " + wall.Replace("{0}", "V") + @",
                { 'name': 'Plain', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Obstacles.VeggieMazeWall', 'fields': {
                    'BottomBeam': '@PBottom', 'BurrowBeam': '@PBurrow', 'FruitToppers': '@PFruit', 'TopWallCollision': '@PTop' } } ], " + wall.Replace("{0}", "P") + @" ] }").Start("Flip").Frames(2);

            Assert.False(SceneRun.Find("Reward").activeSelf);
            Assert.False(SceneRun.Find("Wave2").activeSelf);
            Assert.Equal(new object[] { false, true, true, false, 15 }, new object[] { SceneRun.Find("VBottom").activeSelf, SceneRun.Find("VBurrow").activeSelf, SceneRun.Find("VFruit").activeSelf, SceneRun.Find("VTop").activeSelf, SceneRun.Find("VTop").layer });
            Assert.Equal(new object[] { true, false, false, true, 0 }, new object[] { SceneRun.Find("PBottom").activeSelf, SceneRun.Find("PBurrow").activeSelf, SceneRun.Find("PFruit").activeSelf, SceneRun.Find("PTop").activeSelf, SceneRun.Find("PTop").layer });
            run.Frames(28);
            Assert.True(SceneRun.Find("Reward").activeSelf);
            Assert.False(SceneRun.Get<Animator>("Back").enabled);
            Assert.False(SceneRun.Find("OddReward").activeSelf);
            Assert.True(SceneRun.Logged("Length mismatch"));
            Assert.Null(SceneRun.Find("Bat1"));
            Assert.Equal(RigidbodyConstraints.FreezePosition, SceneRun.Get<Rigidbody>("Block").constraints);
            Assert.False(SceneRun.Get<Melbetix.SuperLucky.Gameplay.ClimbingPole>("Pole").enabled);
            run.Frames(100);
            Assert.True(SceneRun.Find("Wave2").activeSelf);
            Assert.False(SceneRun.Get<GroupActivationController>("Waves").IsComplete);
            Assert.Equal(RigidbodyConstraints.None, SceneRun.Get<Rigidbody>("Block").constraints);
            Assert.True(SceneRun.Get<Melbetix.SuperLucky.Gameplay.ClimbingPole>("Pole").enabled);
            Object.Destroy(SceneRun.Find("Bat2"));
            run.Frames(100);
            Assert.True(SceneRun.Get<GroupActivationController>("Waves").IsComplete);
            Assert.Null(SceneRun.Find("Gate"));
        }
    }
}
