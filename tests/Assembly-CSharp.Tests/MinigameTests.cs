using System.Linq;
using Melbetix.SuperLucky.Gameplay.Minigames.Tesla;
using Melbetix.SuperLucky.Interactions;
using TMPro;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class MinigameTests
    {
        // J55: the minigame timer counts down and its text follows it to zero; a timer text left without its
        // TextMeshPro shows nothing and breaks nothing.
        [Fact]
        public void TimerTextCountsDown()
        {
            SceneRun run = new SceneRun().Scene("Timer", @"{
              'objects': [
                { 'name': 'Timer', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameManager', 'fields': { '_duration': 3.0 } } ] },
                { 'name': 'Clock', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameTimerText' } ] },
                { 'name': 'BareClock', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameTimerText' } ] } ] }").Start("Timer").Frames(66);

            TextMeshPro clock = SceneRun.Get<TextMeshPro>("Clock");
            Assert.Equal("Time Remaining: 2", clock.text);
            run.Frames(150);
            Assert.Equal("Time Remaining: 0", clock.text);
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
              'prefabs': [ { 'name': 'Red' }, { 'name': 'Blue' }, { 'name': 'Arc', 'components': [ { 'type': 'UnityEngine.MeshFilter' }, { 'type': 'Melbetix.Spline' }, { 'type': 'Melbetix.SplineMesh' } ] } ] }")
                .Start("Puzzles").Frames(60);

            PuzzlePiece[] balls = Object.FindObjectsOfType<PuzzlePiece>();
            Assert.Equal(new[] { "blue_1", "red_1", "red_2" }, balls.Select(b => b.ID).OrderBy(id => id));
            Assert.True(SceneRun.Logged("PostEvent Music_BallMatch"));
            foreach (PuzzlePiece ball in balls)
            {
                ball.Collect();
            }
            Assert.True(SceneRun.Get<PuzzleElement>("Balls").IsCompleted);
            Assert.False(SceneRun.Find("Win").activeSelf);
            run.Frames(200);
            Assert.True(SceneRun.Find("Win").activeSelf && SceneRun.Find("End").activeSelf);
            Assert.True(SceneRun.Logged("PostEvent CollectObjective"));
            Assert.Empty(Object.FindObjectsOfType<PuzzlePiece>());

            TeslaGrid grid = SceneRun.Get<TeslaGrid>("Grid");
            TeslaGridNode a = SceneRun.Get<TeslaGridNode>("A"), c = SceneRun.Get<TeslaGridNode>("C");
            Assert.Equal(new[] { "A", "B", "C" }, a.EastWestSpline.Nodes.Select(n => n.name));
            Assert.Equal(new[] { "D", "B" }, SceneRun.Get<TeslaGridNode>("D").NorthSouthSpline.Nodes.Select(n => n.name));
            SwipeInteractionEvent east = new SwipeInteractionEvent(a, null, 1, 0, Vector3.forward, 1f, 1f);
            Assert.Equal("B", grid.FindDestinationOfSwipe(east, a).name);
            SceneRun.Find("Rock").SetActive(false);
            Assert.Same(c, grid.FindDestinationOfSwipe(east, a));
            Assert.False(grid.CheckComplete());
            c.IsSatisfied = true;
            Assert.True(grid.CheckComplete());
            run.Frames(1);
            Assert.True(SceneRun.Logged("PostEvent Grid_Done"));
        }
    }
}
