/*
 * Loads a single scene of small effect components and checks them at frame 20 and again at frame
 * 60 of the same run. Spinner turns, Follower starts as its child, Blinker turns itself off after
 * a timer, and Spawner clones a prefab under itself.
 */
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class StartTests
    {
        // J1: the player loads a scene of first-commit components and runs their messages frame by frame.
        [Fact]
        public void SceneComponentsRunFrameByFrame()
        {
            SceneRun run = new SceneRun().Scene("Start", @"{
              'objects': [
                { 'name': 'Spinner', 'components': [ { 'type': 'Melbetix.Unity.Effects.AutoRotate', 'fields': { '_rotationalSpeedDegrees': [0, 90, 0] } } ] },
                { 'name': 'Follower', 'parent': 'Spinner', 'position': [2, 0, 0],
                  'components': [ { 'type': 'FollowPositionAsIfChild', 'fields': { 'ToFollow': '@Spinner', 'BreakOwnership': true } } ] },
                { 'name': 'Blinker', 'components': [ { 'type': 'DisableAfterTimerOnEnable', 'fields': { 'Duration': 0.5 } } ] },
                { 'name': 'Spawner', 'position': [3, 0, 0], 'components': [ { 'type': 'InstantiateAtStart', 'fields': { 'ObjectToInstantiate': '@prefab:Coin' } } ] } ],
              'prefabs': [ { 'name': 'Coin', 'components': [ ] } ] }").Start("Start").Frames(20);

            Assert.True(SceneRun.Find("Blinker").activeSelf);
            // The clone is looked up as the Spawner's first child, so it must be parented to the
            // spawner and placed at its x of 3.
            Transform coin = SceneRun.Find("Spawner").transform.GetChild(0);
            Assert.Equal("Coin(Clone)", coin.name);
            Assert.Equal(3f, coin.position.x, 3);

            run.Frames(40);
            Assert.False(SceneRun.Find("Blinker").activeSelf);
            Assert.Equal(90f, SceneRun.Find("Spinner").transform.eulerAngles.y, 0);
            Transform follower = SceneRun.Find("Follower").transform;
            Assert.Null(follower.parent);
            // Spinner's 90 degree turn about y carries the local point (2, 0, 0) to world (0, 0,
            // -2), so a z of -2 with no parent shows Follower still tracks it.
            Assert.Equal(-2f, follower.position.z, 2);
        }
    }
}
