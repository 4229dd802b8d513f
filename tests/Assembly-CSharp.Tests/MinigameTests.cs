/*
 * Scene-driven tests for the game's minigames. Each test builds a scene from an inline JSON
 * description of objects, components, prefabs and scripted input, starts it and advances it a
 * counted number of frames. It then checks object state, children, positions and log lines. Frame
 * counts are the only clock, so every check depends on how many frames separate it from the
 * previous step. The PlayerAndFloor fragment is spliced into several scenes, sometimes edited with
 * string Replace to add or swap the player's components.
 */
using System.Linq;
using Melbetix.SuperLucky.Gameplay.Minigames;
using Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery;
using Melbetix.SuperLucky.Gameplay.Minigames.Tesla;
using Melbetix.SuperLucky.Interactions;
using TMPro;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    /// <summary>
    /// Timing checks below are counted in frames. Frames(n) advances the started scene n frames and
    /// returns the run, so counts add up across calls: the gallery's score check, for example,
    /// comes 10 + 160 = 170 frames in.
    /// </summary>
    public class MinigameTests
    {
        // J55: the minigame timer counts down and its text follows it to zero; a timer text left without its
        // TextMeshPro shows nothing and breaks nothing.
        [Fact]
        public void TimerTextCountsDown()
        {
            // The three objects hold no references to each other. The MinigameManager counts 3 s
            // down, Clock pairs the timer text with a TextMeshPro to write into, and BareClock has
            // the timer text alone. BareClock has no assertion, so it is covered only by the run
            // getting through all its frames. Start is given the same name as Scene here and in
            // every other test.
            SceneRun run = new SceneRun().Scene("Timer", @"{
              'objects': [
                { 'name': 'Timer', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameManager', 'fields': { '_duration': 3.0 } } ] },
                { 'name': 'Clock', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameTimerText' } ] },
                { 'name': 'BareClock', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameTimerText' } ] } ] }").Start("Timer").Frames(66);

            // The text shows whole seconds left: 66 frames in it must read 2, and after 150 more,
            // 216 frames in all, it must read 0.
            TextMeshPro clock = SceneRun.Get<TextMeshPro>("Clock");
            Assert.Equal("Time Remaining: 2", clock.text);
            run.Frames(150);
            Assert.Equal("Time Remaining: 0", clock.text);
        }

        // J54: a two-round shooting gallery with a 3 s minigame timer: each round its row spawner puts up a row of three
        // targets (1.5 apart); the player's action button fires the cannon (once its 1.5 s cooldown has passed), whose ball hits one target and the row
        // destroyer hits the other two: 3 x 5 points, the ammo goes 3 - 1 + 3 = 5; the time's end ends round one (the
        // row is cleared), round two brings a new row, and its end ends the minigame with a win. A row spawner
        // without its prefab pool reports it and spawns nothing.
        [Fact]
        public void ShootingGalleryRoundsSpawnRowsScoreHitsAndEndOnTime()
        {
            // Ball and Target are prefabs referenced as '@prefab:Name'. '@Cannon' points the ball
            // anchor at the cannon's own object at (0, 1, 0), so balls start there and fly, with
            // gravity off, under the 500 force. The target prefab names itself as its own spark
            // and flash effect. The only scripted input presses Action3 at frame 100. Rounds last
            // the Timer object's 3 s and are 1 s apart.
            SceneRun run = new SceneRun().Scene("Gallery", @"{ 'objects': [
                { 'name': 'Events', 'components': [ { 'type': 'Melbetix.Unity.Events.GlobalEvents' } ] },
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, -2], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Timer', 'components': [ { 'type': 'MinigameManager', 'fields': { '_duration': 3.0 } } ] },
                { 'name': 'Gallery', 'components': [ { 'type': 'ShootingGalleryManager', 'fields': { '_numRounds': 2, '_timeBetweenRounds': 1.0 } } ] },
                { 'name': 'Cannon', 'position': [0, 1, 0], 'components': [ { 'type': 'ShootingGalleryAmmoManager', 'fields': { '_ballCount': 3 } },
                    { 'type': 'ShootingGalleryCannon', 'fields': { '_ballPrefab': '@prefab:Ball', '_ballAnchor': '@Cannon', '_ballForce': 500.0 } } ] },
                { 'name': 'Row', 'position': [-1.5, 1, 6], 'components': [ { 'type': 'Melbetix.SuperLucky.Utilities.RandomPrefabPool', 'fields': { '_prefabPool': [ { '_prefab': '@prefab:Target', '_weight': 1.0 } ] } },
                    { 'type': 'ShootingGalleryTargetRowSpawner', 'fields': { '_targetSlots': [ { }, { }, { } ], '_unitsBetweenEachTarget': 1.5 } } ] },
                { 'name': 'BadRow', 'position': [-1.5, 1, 12], 'components': [ { 'type': 'ShootingGalleryTargetRowSpawner', 'fields': { '_targetSlots': [ { } ] } } ] } ],
              'prefabs': [ { 'name': 'Ball', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } },
                    { 'type': 'BallPhysics' }, { 'type': 'Melbetix.SuperLucky.Interactions.DamageInteractionSource' } ] },
                { 'name': 'Target', 'components': [ { 'type': 'UnityEngine.BoxCollider' }, { 'type': 'UnityEngine.ParticleSystem' }, { 'type': 'Melbetix.SuperLucky.Interactions.CollisionInteractionSource' },
                    { 'type': 'ShootingGalleryTarget', 'fields': { '_spark': '@prefab:Target', '_flash': '@prefab:Target' } }, { 'type': 'ShootingGalleryTargetRowDestroyer' } ] } ],
              'input': [ { 'frame': 100, 'press': 'Action3' } ] }").Start("Gallery").Frames(10);

            // Slots are laid from the row's own position along x. With the row at x -1.5 and a 1.5
            // gap, slot 2 sits at -1.5 + 2 × 1.5 = 1.5, keeping y 1 and z 6. BadRow has one slot
            // but no RandomPrefabPool, so it stays childless and logs the message checked below.
            Transform row = SceneRun.Find("Row").transform;
            Assert.Equal(3, row.childCount);
            Assert.Equal(new Vector3(1.5f, 1f, 6f), row.GetChild(2).position);
            Assert.Equal(0, SceneRun.Find("BadRow").transform.childCount);
            Assert.True(SceneRun.Logged("ShootingGalleryTargetRowSpawner[BadRow] is missing a RandomPrefabPool."));

            // At frame 170, after the press at frame 100, three targets at 5 points each make 15.
            // RoundNumber counts from 1, so the first round still reads 1 here.
            run.Frames(160);
            ShootingGalleryManager gallery = SceneRun.Get<ShootingGalleryManager>("Gallery");
            Assert.Equal(15, gallery.GetPointTotal());
            Assert.Equal(5, SceneRun.Get<ShootingGalleryAmmoManager>("Cannon").GetAmmoCount());
            Assert.Equal(1, gallery.RoundNumber);

            // By frame 200 the first round's time is up and its row is emptied. By frame 260 the 1
            // s gap has passed and round two has put up three new targets. Result stays null until
            // the minigame ends.
            run.Frames(30);
            Assert.Equal(0, row.childCount);
            run.Frames(60);
            Assert.Equal(2, gallery.RoundNumber);
            Assert.Equal(3, row.childCount);
            Assert.Null(SceneRun.Get<MinigameManager>("Timer").Result);

            // At frame 440 the second and last round (_numRounds 2) has run out, so the manager
            // ends with Win and the row is cleared once more.
            run.Frames(180);
            Assert.Equal(MinigameManager.MinigameEndResult.Win, SceneRun.Get<MinigameManager>("Timer").Result);
            Assert.Equal(0, row.childCount);
        }

        // The game's configuration and audio engine, a floor, and the player: body, capsule, input manager and controller.
        private const string PlayerAndFloor = @"
            { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' },
                { 'type': 'Melbetix.Unity.Audio.Wwise.MelbetixAudioEngineWwise' } ] },
            { 'name': 'Floor', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
            { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }";

        // J55: the ball matching puzzle, let in after a moment, spawns its balls of two colours (a spawn without a
        // prefab, which it skips, among them); all matched, the puzzle is complete and, when its timer runs out, the
        // win object shows, the win sound plays and the balls go. The tesla grid builds its arcs between the nodes; a
        // swipe stops before a rock, goes on to the end once the rock is gone, and the goal met sends the grid's trigger.
        [Fact]
        public void BallMatchingIsWonAndTeslaGridIsSolved()
        {
            // The Clock's VisualTimer starts paused with 4 s on it and writes into the same
            // object's TextMeshPro; the puzzle holds it as Timer. Spawns lists two red, one blue
            // and one entry with no prefab that is not a puzzle piece. The Tesla nodes A (z 0), B
            // (z 5) and C (z 10) run east along +z, and D at x 5 joins B as B's south neighbour.
            // The Rock marks C as obstructed. The Worlds asset is an empty RegionList loaded from
            // its resource path.
            SceneRun run = new SceneRun().Scene("Puzzles", @"{
              'objects': [
                " + PlayerAndFloor + @",
                { 'name': 'Clock', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'VisualTimer', 'fields': { 'Paused': true, 'TimeRemaining': 4, 'TimerText': '@Clock/TMPro.TextMeshPro' } } ] },
                { 'name': 'End' }, { 'name': 'Win', 'active': false },
                { 'name': 'Balls', 'components': [ { 'type': 'PuzzleElement', 'fields': { '_id': 'balls' } }, { 'type': 'BallMatchingPuzzle', 'fields': {
                    'SpawnAnchor': '@Balls', 'ObjectToActivateOnEnd': '@End', 'ObjectToActivateOnWin': '@Win', 'Timer': '@Clock/VisualTimer', 'Music': 'Music_BallMatch', 'SpawnDelays': [0.2],
                    'Spawns': [ { 'Count': 2, 'Prefab': '@prefab:Red', 'Prefix': 'red' }, { 'Count': 1, 'Prefab': '@prefab:Blue', 'Prefix': 'blue' }, { 'Count': 1, 'Prefix': 'none', 'IsPuzzlePiece': false } ] } } ] },
                { 'name': 'Starter', 'components': [ { 'type': 'Melbetix.SuperLucky.Startup.ActivateObjectAfterDelay', 'fields': { 'ToSetActive': '@Balls', 'DelayTime': 0.1 } } ] },
                { 'name': 'Grid', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.Tesla.TeslaGrid', 'fields': {
                    '_splinePrefab': '@prefab:Arc', 'AllNodes': ['@A', '@B', '@C', '@D'], 'Goals': ['@C'], '_completionTrigger': 'grid_done' } },
                    { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'grid_done', 'PlaySound': 'Grid_Done' } } ] },
                { 'name': 'A', 'position': [0, 0, 0], 'components': [ { 'type': 'TeslaGridNode', 'fields': { 'MyGrid': '@Grid', 'EastNeighbor': '@B' } } ] },
                { 'name': 'B', 'position': [0, 0, 5], 'components': [ { 'type': 'TeslaGridNode', 'fields': { 'MyGrid': '@Grid', 'WestNeighbor': '@A', 'EastNeighbor': '@C', 'SouthNeighbor': '@D' } } ] },
                { 'name': 'C', 'position': [0, 0, 10], 'components': [ { 'type': 'TeslaGridNode', 'fields': { 'MyGrid': '@Grid', 'WestNeighbor': '@B', 'IsGoalNode': true } } ] },
                { 'name': 'D', 'position': [5, 0, 5], 'components': [ { 'type': 'TeslaGridNode', 'fields': { 'MyGrid': '@Grid', 'NorthNeighbor': '@B' } } ] },
                { 'name': 'Rock', 'components': [ { 'type': 'TeslaObstruction', 'fields': { '_obstructedNode': '@C' } } ] } ],
              'prefabs': [ { 'name': 'Red' }, { 'name': 'Blue' }, { 'name': 'Arc', 'components': [ { 'type': 'UnityEngine.MeshFilter' }, { 'type': 'Melbetix.Spline' }, { 'type': 'Melbetix.SplineMesh' } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }")
                .Start("Puzzles").Frames(60);

            // Piece IDs are each spawn's prefix plus a count from 1, so Count 2 with prefix red
            // gives red_1 and red_2; the spawn without a prefab adds none. Sorting the IDs keeps
            // the check free of FindObjectsOfType's order.
            PuzzlePiece[] balls = Object.FindObjectsOfType<PuzzlePiece>();
            Assert.Equal(new[] { "blue_1", "red_1", "red_2" }, balls.Select(b => b.ID).OrderBy(id => id));
            // Audio is checked through the log, where each posted event appears as 'PostEvent'
            // followed by its name.
            Assert.True(SceneRun.Logged("PostEvent Music_BallMatch"));
            // Collect is called directly on every piece instead of moving the player to them.
            foreach (PuzzlePiece ball in balls)
            {
                ball.Collect();
            }
            Assert.True(SceneRun.Get<PuzzleElement>("Balls").IsCompleted);
            // Completing the puzzle does not show Win by itself. Win waits for the timer, which
            // the next 200 frames let run out from its 4 s.
            Assert.False(SceneRun.Find("Win").activeSelf);
            run.Frames(200);
            Assert.True(SceneRun.Find("Win").activeSelf && SceneRun.Find("End").activeSelf);
            Assert.True(SceneRun.Logged("PostEvent CollectObjective"));
            // After the win the balls are removed, leaving no PuzzlePiece in the scene.
            Assert.Empty(Object.FindObjectsOfType<PuzzlePiece>());

            TeslaGrid grid = SceneRun.Get<TeslaGrid>("Grid");
            TeslaGridNode a = SceneRun.Get<TeslaGridNode>("A"), c = SceneRun.Get<TeslaGridNode>("C");
            // Arcs are built per line of neighbours. A's east-west spline lists A, B, C from west
            // to east. D's north-south spline lists D then B, from D to its north neighbour.
            Assert.Equal(new[] { "A", "B", "C" }, a.EastWestSpline.Nodes.Select(n => n.name));
            Assert.Equal(new[] { "D", "B" }, SceneRun.Get<TeslaGridNode>("D").NorthSouthSpline.Nodes.Select(n => n.name));
            // Vector3.forward is +z, the direction in which A's east neighbours lie, so this swipe
            // from A points east.
            SwipeInteractionEvent east = new SwipeInteractionEvent(a, null, 1, 0, Vector3.forward, 1f, 1f);
            // With the Rock active, C is obstructed and the swipe stops at B, the node before it.
            // With the Rock inactive the swipe runs on to C, the end of the line.
            Assert.Equal("B", grid.FindDestinationOfSwipe(east, a).name);
            SceneRun.Find("Rock").SetActive(false);
            Assert.Same(c, grid.FindDestinationOfSwipe(east, a));
            // CheckComplete turns true once the goal node C is satisfied. One frame later the
            // grid_done trigger has reached PlaySoundOnSharedTrigger, which posts Grid_Done.
            Assert.False(grid.CheckComplete());
            c.IsSatisfied = true;
            Assert.True(grid.CheckComplete());
            run.Frames(1);
            Assert.True(SceneRun.Logged("PostEvent Grid_Done"));
        }

        // J55: the marble drops into the cannon, which holds it at its mouth and stops the board tilting; the jump
        // fires it and, a moment later, the board tilts with the stick again. The ghost grabs the rolled-up player,
        // sends its trigger and flings the player off on the same jump. The ghost mosh spawner fills its ground with
        // a row of ghosts each way; one left without its ghost prefab (its own check) spawns none.
        [Fact]
        public void MarbleCannonFiresAndGhostGrabsAndFlings()
        {
            // Replace swaps the plain PlayerController entry for a PlayerRollingMotor plus a
            // controller whose Default state uses that motor, and gives the player a Visual child.
            // The search string must match the constant's text exactly, or Replace leaves the
            // player unchanged. Ghost overlaps the player at the origin with a trigger of radius
            // 1. Marble starts inside the Cannon's 2-unit trigger at z 20. Input holds the stick
            // right from frame 1 for 200 frames and presses Action1 at frame 60 for 2 frames.
            SceneRun run = new SceneRun().Scene("Marble", @"{
              'objects': [ " + PlayerAndFloor.Replace("'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }", @"'Melbetix.SuperLucky.Gameplay.Player.PlayerRollingMotor' },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController', 'fields': { 'StateMotors': [ { 'State': 'Default', 'Motor': '@Player/Melbetix.SuperLucky.Gameplay.Player.PlayerRollingMotor' } ] } } ],
                  'children': [ { 'name': 'Visual', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController' } ] } ] }") + @",
                { 'name': 'Ghost', 'position': [0, 0.5, 0], 'components': [ { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'isTrigger': true, 'radius': 1 } },
                    { 'type': 'GhostGrab', 'fields': { '_grabPositionOverride': true, '_grabOverridePosition': '@Hand', '_triggerToSendOnGrab': 'grabbed' } },
                    { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'grabbed', 'PlaySound': 'Ghost_Grab' } } ],
                  'children': [ { 'name': 'Hand', 'position': [1, 0, 0] } ] },
                { 'name': 'Board', 'position': [0, 0, 20], 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.BallPlayerBoard' } ] },
                { 'name': 'Cannon', 'position': [0, 0, 20], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [2, 2, 2] } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.Marble.MarbleCannon', 'fields': { '_force': 10, '_reflect': false, '_bounceLayerMask': 1, '_launchPoint': '@Mouth', '_targetTime': 0.5 } } ],
                  'children': [ { 'name': 'Mouth', 'position': [0, 1, 0] } ] },
                { 'name': 'Marble', 'position': [0, 0.5, 20], 'components': [ { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.5 } }, { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.Marble.MarbleController' } ] },
                { 'name': 'Mosh', 'position': [100, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [13, 1, 13] } },
                    { 'type': 'GhostMoshSpawner', 'fields': { '_ghostCollider': '@Ghost/UnityEngine.CapsuleCollider', '_ghostPrefab': '@prefab:Spook' } } ] },
                { 'name': 'EmptyMosh', 'position': [-100, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [13, 1, 13] } },
                    { 'type': 'GhostMoshSpawner', 'fields': { '_ghostCollider': '@Ghost/UnityEngine.CapsuleCollider' } } ] } ],
              'prefabs': [ { 'name': 'Spook' } ],
              'input': [ { 'frame': 1, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 200 }, { 'frame': 60, 'press': 'Action1', 'frames': 2 } ] }").Start("Marble").Frames(50);

            // At frame 50 the marble is held at the mouth, (0, 0, 20) + (0, 1, 0) = (0, 1, 20),
            // with its body kinematic, and the board is flat despite the stick. The grabbed player
            // is parented to the Ghost and sits at its Hand: (0, 0.5, 0) + (1, 0, 0) = (1, 0.5,
            // 0).
            Transform marble = SceneRun.Find("Marble").transform, board = SceneRun.Find("Board").transform, player = SceneRun.Find("Player").transform;
            Assert.Equal(new Vector3(0f, 1f, 20f), marble.position);
            Assert.True(marble.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(Quaternion.identity, board.localRotation);
            Assert.Same(SceneRun.Find("Ghost").transform, player.parent);
            Assert.Equal(new Vector3(1f, 0.5f, 0f), player.position);
            Assert.True(SceneRun.Logged("PostEvent Ghost_Grab"));
            // At frame 110, after the Action1 jump at frame 60, the marble is dynamic again and
            // has left the mouth past z 21. The board's z angle lies between 300 and 350 degrees,
            // a tilt of 10 to 60 degrees the negative way. The player is unparented and thrown
            // beyond x 1.5.
            run.Frames(60);
            Assert.False(marble.GetComponent<Rigidbody>().isKinematic);
            Assert.True(marble.position.z > 21f);
            Assert.True(board.localRotation.eulerAngles.z > 300f && board.localRotation.eulerAngles.z < 350f);
            Assert.Null(player.parent);
            Assert.True(player.position.x > 1.5f);
            // Mosh's 13 by 13 ground gets four ghosts as children. EmptyMosh, with no ghost
            // prefab, gets none and logs the unset reference.
            Assert.Equal(4, SceneRun.Find("Mosh").transform.childCount);
            Assert.Equal(0, SceneRun.Find("EmptyMosh").transform.childCount);
            Assert.True(SceneRun.Logged("Ghost reference(s) unset"));
        }

        // J55: the player's tail swipes knock the puck's hit lights out one by one and it goes once the last is out;
        // a puck without hit lights (its own check) says so and stays. Fluffy, set playing through its linker by an action's
        // wired event, hops from node to node of its sequence and sends its trigger at the last; a linker without a Fluffy says so.
        [Fact]
        public void PuckIsKnockedOutAndFluffyHopsToTheEnd()
        {
            // The player stands at the origin facing the Puck, 1 unit ahead on z. Action3 is
            // pressed at frames 10 and 50, one swipe each. BarePuck has no hit indicators. The
            // Director's one sequence runs action 'go', which waits 1.65 s and then calls
            // SetIsPlaying(true) on both linkers through persistent calls. The linked one starts
            // Fluffy along Path's single sequence from N1 to N2.
            SceneRun run = new SceneRun().Scene("Hop", @"{
              'objects': [ " + PlayerAndFloor + @",
                { 'name': 'Puck', 'position': [0, 0.5, 1], 'components': [ { 'type': 'UnityEngine.BoxCollider' },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.HockeyPuck.PuckController', 'fields': { '_hitIndicators': ['@Light1', '@Light2'], '_delayBeforeDestroy': 0.5 } } ],
                  'children': [ { 'name': 'Light1' }, { 'name': 'Light2' } ] },
                { 'name': 'BarePuck', 'position': [1, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.HockeyPuck.PuckController' } ] },
                { 'name': 'Fluffy', 'position': [10, 0, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.BossBattle.FluffyController', 'fields': {
                    '_sequenceSelector': '@Path', '_jumpDuration': 0.5, '_jumpDelay': 0.2, '_triggerOnComplete': 'fluffy_done' } },
                    { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'fluffy_done', 'PlaySound': 'Fluffy_Done' } } ] },
                { 'name': 'Path', 'components': [ { 'type': 'Melbetix.SuperLucky.Sequences.NodeSequence', 'fields': { '_transforms': ['@N1', '@N2'] } },
                    { 'type': 'Melbetix.SuperLucky.Sequences.NodeSequenceSelector', 'fields': { '_sequences': ['@Path/Melbetix.SuperLucky.Sequences.NodeSequence'] } } ] },
                { 'name': 'N1', 'position': [10, 0, 5] }, { 'name': 'N2', 'position': [10, 0, 10] },
                { 'name': 'Linker', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.BossBattle.FluffyControllerLinker', 'fields': { '_fluffyController': '@Fluffy' } } ] },
                { 'name': 'BareLinker', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.BossBattle.FluffyControllerLinker' } ] },
                { 'name': 'Director', 'components': [ { 'type': 'UnityEngine.Animator' }, { 'type': 'Melbetix.SuperLucky.Sequences.AnimationActionController', 'fields': { '_triggers': [],
                    '_actions': [ { '_id': 'go', '_activationAction': { '_waitBefore': 1.65, '_action': { 'persistentCalls': [
                      { 'target': '@Linker/Melbetix.SuperLucky.Gameplay.BossBattle.FluffyControllerLinker', 'methodName': 'SetIsPlaying', 'argument': true },
                      { 'target': '@BareLinker/Melbetix.SuperLucky.Gameplay.BossBattle.FluffyControllerLinker', 'methodName': 'SetIsPlaying', 'argument': true } ] } }, '_responseActions': [] } ] } },
                  { 'type': 'Melbetix.SuperLucky.Sequences.AnimationActionSequenceController', 'fields': { '_sequences': [ { '_sequenceItems': [ { '_actionId': 'go' } ] } ] } } ] } ],
              'input': [ { 'frame': 10, 'press': 'Action3', 'frames': 2 }, { 'frame': 50, 'press': 'Action3', 'frames': 2 } ] }").Start("Hop").Frames(30);

            // At frame 30, after one swipe, the lights go out from the end of the list: Light2
            // goes before Light1.
            Assert.False(SceneRun.Find("Light2").activeSelf);
            Assert.True(SceneRun.Find("Light1").activeSelf);
            // At frame 60 both lights are out after the second swipe. By frame 100 the 0.5 s
            // destroy delay has passed and the Puck is gone. BarePuck, with no light to lose,
            // remains.
            run.Frames(30);
            Assert.False(SceneRun.Find("Light1").activeSelf);
            run.Frames(40);
            Assert.Null(SceneRun.Find("Puck"));
            Assert.NotNull(SceneRun.Find("BarePuck"));
            Assert.True(SceneRun.Logged("[PuckController] Missing REQUIRED 'Hit Indicators' for 'BarePuck'"));

            // At frame 140 the 1.65 s wait is over and both linkers have been called. Fluffy
            // stands at N1 (10, 0, 5), having left its start at (10, 0, 0), and has not finished.
            // By frame 200 it is at N2, the sequence's last node, and the fluffy_done trigger has
            // posted Fluffy_Done.
            run.Frames(40);
            Assert.True(SceneRun.Logged("can't SetIsPlaying because it's linked controller doesn't exist!"));
            Transform fluffy = SceneRun.Find("Fluffy").transform;
            Assert.True(Vector3.Distance(new Vector3(10f, 0f, 5f), fluffy.position) < 0.01f);
            Assert.False(SceneRun.Logged("PostEvent Fluffy_Done"));
            run.Frames(60);
            Assert.True(Vector3.Distance(new Vector3(10f, 0f, 10f), fluffy.position) < 0.01f);
            Assert.True(SceneRun.Logged("PostEvent Fluffy_Done"));
        }
    

        // J55: the basketball picked up and thrown by the player flies off, and goes back to its start once its reset
        // time has passed since the throw.
        [Fact]
        public void ThrownBasketballReturnsAfterItsResetTime()
        {
            // Replace adds a PickupController just before the player's controller. The ball is
            // tagged Carryable and floats, with gravity off, 1 unit ahead of the player, resetting
            // 1 s after being dropped. Action3 at frame 10 picks it up, and Action3 at frame 40
            // throws it.
            SceneRun run = new SceneRun().Scene("Court", @"{ 'objects': [ " + PlayerAndFloor.Replace("{ 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }",
                    "{ 'type': 'PickupController' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }") + @",
                { 'name': 'Ball', 'tag': 'Carryable', 'position': [0, 0.5, 1], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } },
                    { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } }, { 'type': 'ResetBasketballAfterDrop', 'fields': { '_resetDuration': 1 } } ] } ],
              'input': [ { 'frame': 10, 'press': 'Action3' }, { 'frame': 40, 'press': 'Action3' } ] }").Start("Court").Frames(30);

            // At frame 30 the ball is held, so it is parented to the player.
            Transform ball = SceneRun.Find("Ball").transform;
            Assert.Equal(SceneRun.Find("Player").transform, ball.parent);
            // At frame 70 it has been thrown: it is unparented and more than 2 units from its
            // start.
            run.Frames(40);
            Assert.Null(ball.parent);
            Assert.True(Vector3.Distance(new Vector3(0f, 0.5f, 1f), ball.position) > 2f);
            // At frame 130, 90 frames after the throw, the ball is back at exactly (0, 0.5, 1)
            // with zero velocity, so the reset also stops the body.
            run.Frames(60);
            Assert.Equal(new Vector3(0f, 0.5f, 1f), ball.position);
            Assert.Equal(Vector3.zero, ball.GetComponent<Rigidbody>().velocity);
        }
    }
}
