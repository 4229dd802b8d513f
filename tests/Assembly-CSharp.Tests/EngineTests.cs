/*
 * Checks a trigger that releases a falling stalactite and an animator state behaviour that sets a
 * parameter, by building scenes from JSON, stepping frames and reading Rigidbody and Animator
 * state.
 */
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class EngineTests
    {
        // A body with a Rigidbody moving into a trigger collider sets off the first-commit StalagtiteFall, which then falls.
        [Fact]
        public void TriggerEnterReleasesStalactite()
        {
            // The stalactite's trigger box is 2 wide around x = 0 and its kinematic body holds it
            // in place. The walker starts at x = -6 with no gravity and moves at 4 a second.
            SceneRun run = new SceneRun().Scene("Cave", @"{
              'objects': [
                { 'name': 'Stalactite', 'position': [0, 5, 0], 'components': [
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [2, 10, 2] } },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true, 'useGravity': false } },
                    { 'type': 'StalagtiteFall' } ] },
                { 'name': 'Walker', 'tag': 'Player', 'position': [-6, 1, 0], 'components': [
                    { 'type': 'UnityEngine.CapsuleCollider' },
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [4, 0, 0] } } ] } ] }").Start("Cave").Frames(30);

            // After 30 frames the walker has not yet reached the trigger, so the body is still
            // kinematic.
            Assert.True(SceneRun.Get<Rigidbody>("Stalactite").isKinematic);
            run.Frames(60);
            // The release turns kinematic off, so gravity pulls the stalactite below its starting
            // height of 5.
            Assert.False(SceneRun.Get<Rigidbody>("Stalactite").isKinematic);
            Assert.True(SceneRun.Find("Stalactite").transform.position.y < 5f);
        }

        // A StateMachineBehaviour of the first commit runs when its animator enters the state, and its parameter moves the animator on.
        [Fact]
        public void StateBehaviourRunsOnStateEnter()
        {
            // The behaviour asset attached to Closed sets IsOpen to true on entry, which satisfies
            // Closed's only transition to Open.
            new SceneRun().Scene("Door", @"{
              'objects': [
                { 'name': 'Door', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Closed', 'behaviours': [ 'OpenOnEnter' ], 'transitions': [ { 'when': 'IsOpen', 'to': 'Open' } ] },
                    { 'name': 'Open' } ] } } ] } ],
              'assets': [ { 'name': 'OpenOnEnter', 'type': 'Melbetix.SuperLucky.Animators.SetBoolOnStateEnter', 'fields': { '_property': 'IsOpen', '_value': true } } ] }")
                .Start("Door").Frames(5);

            Animator animator = SceneRun.Get<Animator>("Door");
            // The parameter was set by the behaviour, since nothing else in the scene writes it.
            Assert.True(animator.GetBool("IsOpen"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        }
    }
}
