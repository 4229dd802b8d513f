using Melbetix.SuperLucky.Effects;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class RenderingTests
    {
        // J47: motion and material effects move and change their objects frame by frame; scrolling UVs on an object with no renderer does nothing.
        [Fact]
        public void MotionEffectsMoveTheirObjects()
        {
            SceneRun run = new SceneRun().Scene("Motion", @"{
              'objects': [
                { 'name': 'Bob', 'position': [0, 0, 0], 'components': [ { 'type': 'SineOffset', 'fields': { 'Axis': [0, 1, 0], 'Frequency': 3.14159, 'Amplitude': 2 } } ] },
                { 'name': 'Ball', 'components': [
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [3, 0, 0] } },
                    { 'type': 'Melbetix.Unity.Effects.OrientToVelocity' } ] },
                { 'name': 'Log', 'components': [
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [0, 0, 2] } },
                    { 'type': 'Melbetix.SuperLucky.Effects.RollByVelocity' } ] },
                { 'name': 'Shaker', 'position': [0, 5, 0], 'components': [ { 'type': 'ObjectShake' } ] },
                { 'name': 'River', 'components': [
                    { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Water' } },
                    { 'type': 'Melbetix.SuperLucky.Effects.AnimatedUVs', 'fields': { 'RandomDirection': false, 'uvAnimationRate': [0.5, 0] } } ] },
                { 'name': 'Mist', 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.AnimatedUVs' } ] } ],
              'assets': [ { 'name': 'Water', 'path': 'Materials/Water', 'type': 'UnityEngine.Material' } ] }").Start("Motion").Frames(30);

            // Half a second: sin(pi * 0.5) * 2 lifts the bob by 2.
            Assert.Equal(2f, SceneRun.Find("Bob").transform.position.y, 1);
            Transform ball = SceneRun.Find("Ball").transform;
            Assert.True(ball.position.x > 1f);
            Assert.Equal(-1f, ball.forward.x, 2);
            Assert.True(Vector3.Angle(Vector3.up, SceneRun.Find("Log").transform.up) > 30f);
            Assert.Equal(0.25f, SceneRun.Get<Renderer>("River").materials[0].GetTextureOffset("_MainTex").x, 2);
            Assert.False(SceneRun.Logged("Exception"));

            ObjectShake.DoShake(2f);
            run.Frames(3);
            Assert.True(SceneRun.Find("Shaker").transform.position.y < 5f);
        }
    }
}
