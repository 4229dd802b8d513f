using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class HazardTests
    {
        const string Box = "{ 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [1, 1, 1] } }";

        // J22: a rider standing on a moving platform is carried with it, one beside it is not; a submerged platform
        // rises, stays its time to live, sinks and is gone.
        [Fact]
        public void MovingPlatformCarriesItsRider()
        {
            string body = "{ 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'Melbetix.SuperLucky.Gameplay.Physics.StickToTrackablePlatforms' }";
            SceneRun run = new SceneRun().Scene("Lift", @"{ 'objects': [
                { 'name': 'Raft', 'position': [9, -1, 0], 'components': [ { 'type': 'SubmergedPlatform',
                    'fields': { '_riseHeightOffset': 2, '_riseDuration': 0.5, '_fallDuration': 0.5, '_timeToLive': 3 } } ] },
                { 'name': 'Lift', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 1, 4] } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } },
                    { 'type': 'MoveAlongLine', 'fields': { 'Direction': [1, 0, 0], 'Length': 3, 'Speed': 1, '_pingPong': false } },
                    { 'type': 'MoveTrackedObjectsWithMe', 'fields': { '_toAdd': [] } } ] },
                { 'name': 'Rider', 'position': [0, 1, 0], 'components': [ " + Box + ", " + body + @" ] },
                { 'name': 'Bystander', 'position': [0, 1, 6], 'components': [ " + Box + ", " + body + @" ] } ] }").Start("Lift").Frames(120);

            Assert.Equal(2f, SceneRun.Find("Lift").transform.position.x, 2);
            Assert.InRange(SceneRun.Find("Rider").transform.position.x, 1.8f, 2f);
            Assert.Equal(0f, SceneRun.Find("Bystander").transform.position.x, 3);
            Assert.InRange(SceneRun.Find("Raft").transform.position.y, 0.9f, 1f);
            run.Frames(45);
            Assert.InRange(SceneRun.Find("Raft").transform.position.y, -0.5f, 0.5f);
            run.Frames(25);
            Assert.Null(SceneRun.Find("Raft"));
        }

        // J35: switch tiles touched by the player turn on; the counter reveals its reward when all are on, and a tile
        // touched after that is left alone.
        [Fact]
        public void SwitchTilesRevealRewardWhenAllAreOn()
        {
            string tile = "{ 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Tile' } }, { 'type': 'UnityEngine.Animator' }, "
                + "{ 'type': 'SwitchPlatform', 'fields': { 'CounterObject': '@Counter/SwitchPlatformCounter' } }";
            SceneRun run = new SceneRun().Scene("Switches", @"{ 'objects': [
                { 'name': 'Counter', 'components': [ { 'type': 'SwitchPlatformCounter', 'fields': { 'CountValue': 2, 'Reward': '@Reward', 'Platforms': [ '@A/SwitchPlatform', '@B/SwitchPlatform' ] } } ] },
                { 'name': 'Reward' },
                { 'name': 'A', 'components': [ " + Box + ", " + tile + @" ] },
                { 'name': 'B', 'position': [3, 0, 0], 'components': [ " + Box + ", " + tile + @" ] },
                { 'name': 'C', 'position': [6, 0, 0], 'components': [ " + Box + ", " + tile + @" ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [-2, 0.9, 0], 'components': [ " + Box + @",
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [6, 0, 0] } } ] } ],
              'assets': [ { 'name': 'Tile', 'path': 'Materials/Tile', 'type': 'UnityEngine.Material', 'fields': { } } ] }").Start("Switches").Frames(1);

            Assert.False(SceneRun.Find("Reward").activeSelf);
            run.Frames(120);
            Assert.True(SceneRun.Find("Reward").activeSelf);
            Assert.True(SceneRun.Get<SwitchPlatformCounter>("Counter").Revealed);
            Assert.Equal(Color.green, SceneRun.Get<MeshRenderer>("B").material.color);
            Assert.Equal(Color.red, SceneRun.Get<MeshRenderer>("C").material.color);
        }
    }
}
