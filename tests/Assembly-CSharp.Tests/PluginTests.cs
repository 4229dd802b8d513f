/*
 * Checks that MoveToTargetOnStart with ShouldTween moves the mover toward the target at x = 4 over
 * its duration, first reading its position partway through and then at the end.
 */
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class PluginTests
    {
        // A first-commit component drives the GoKit replacement: the tween really moves the object over its duration.
        [Fact]
        public void MoveToTargetTweensThroughGoKit()
        {
            SceneRun run = new SceneRun().Scene("Tween", @"{
              'objects': [
                { 'name': 'Target', 'position': [4, 0, 0] },
                { 'name': 'Mover', 'components': [ { 'type': 'MoveToTargetOnStart', 'fields': { 'MoveTarget': '@Target', 'ShouldTween': true, 'Duration': 1.0 } } ] } ] }")
                .Start("Tween").Frames(30);

            float halfway = SceneRun.Find("Mover").transform.position.x;
            // The range only requires the mover to have left x = 0 without reaching 4.
            Assert.InRange(halfway, 0.5f, 3.5f);
            run.Frames(45);
            // The third argument compares to three decimal places.
            Assert.Equal(4f, SceneRun.Find("Mover").transform.position.x, 3);
        }
    }
}
