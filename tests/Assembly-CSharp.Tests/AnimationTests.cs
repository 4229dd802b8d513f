using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class AnimationTests
    {
        // J50: a timed trigger moves the animator into a state whose behaviours set a bool and turn a layer off; a behaviour left without its property name sets nothing.
        [Fact]
        public void StateBehavioursActWhenTheirStateIsEntered()
        {
            SceneRun run = new SceneRun().Scene("Anim", @"{
              'objects': [
                { 'name': 'Frog', 'components': [
                  { 'type': 'UnityEngine.Animator', 'fields': { 'layers': ['Base Layer', 'Blink'], 'states': [
                    { 'name': 'Idle', 'transitions': [ { 'when': 'Go', 'to': 'Wave' } ] },
                    { 'name': 'Wave', 'behaviours': [ 'SetWaving', 'SetNothing', 'TurnOffLayerOnStateEnter' ] },
                    { 'name': 'Blinking', 'layer': 1 } ] } },
                  { 'type': 'Melbetix.Unity.Animator.DelayedAnimationTrigger',
                    'fields': { 'AnimationTrigger': 'Go', 'AnimationIntName': 'Mood', 'AnimationInt': 3, 'RandomDelay': { 'MinValue': 0.5, 'MaxValue': 0.5 } } } ] } ],
              'assets': [
                { 'name': 'SetWaving', 'type': 'Melbetix.SuperLucky.Animators.SetBoolOnStateEnter', 'fields': { '_property': 'Waving', '_value': true } },
                { 'name': 'SetNothing', 'type': 'Melbetix.SuperLucky.Animators.SetBoolOnStateEnter', 'fields': { '_value': true } } ] }").Start("Anim").Frames(20);

            Animator animator = SceneRun.Get<Animator>("Frog");
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
            Assert.Equal(1f, animator.GetLayerWeight(1));

            run.Frames(30);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
            Assert.Equal(3, animator.GetInteger("Mood"));
            Assert.True(animator.GetBool("Waving"));
            Assert.False(animator.GetBool(""));
            Assert.Equal(0f, animator.GetLayerWeight(1));
        }
    }
}
