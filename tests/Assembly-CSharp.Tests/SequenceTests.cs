using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class SequenceTests
    {
        // J7: an AnimationActionSequenceController steps through its actions, waiting after each as set; an unknown action id is passed over.
        [Fact]
        public void ActionSequenceStepsThroughItsActions()
        {
            SceneRun run = new SceneRun().Scene("Seq", @"{
              'objects': [
                { 'name': 'Cat', 'components': [
                  { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Idle', 'transitions': [ { 'when': 'Hop', 'to': 'Hop' } ] },
                    { 'name': 'Hop', 'transitions': [ { 'when': 'Spin', 'to': 'Spin' } ] },
                    { 'name': 'Spin' } ] } },
                  { 'type': 'Melbetix.SuperLucky.Sequences.AnimationActionController', 'fields': { '_animator': '@Cat/UnityEngine.Animator', '_triggers': [],
                    '_actions': [ { '_id': 'hop', '_activationAction': { '_animationTrigger': 'Hop', '_waitAfter': 0.5 }, '_responseActions': [] },
                                  { '_id': 'spin', '_activationAction': { '_animationTrigger': 'Spin' }, '_responseActions': [] } ] } },
                  { 'type': 'Melbetix.SuperLucky.Sequences.AnimationActionSequenceController', 'fields': { '_sequences': [
                    { '_sequenceItems': [ { '_actionId': 'hop' }, { '_actionId': 'nap' }, { '_actionId': 'spin' } ] } ] } } ] } ] }").Start("Seq").Frames(10);

            Animator animator = SceneRun.Get<Animator>("Cat");
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Hop"));
            run.Frames(40);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Spin"));
        }
    }
}
