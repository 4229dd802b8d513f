using System.Collections;
using System.Collections.Generic;
using System.IO;
using Melbetix.Unity.Events;
using TMPro;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class SequenceTests
    {
        // J7: an AnimationActionSequenceController steps through its actions, waiting after each as set; an unknown action id is passed over.
        // Subtitles started by their trigger change on their times, and rolling credits scroll to their target, say so, and on
        // the reset trigger go back and roll again.
        [Fact]
        public void ActionSequenceSubtitlesAndCreditsRunOnTime()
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
                    { '_sequenceItems': [ { '_actionId': 'hop' }, { '_actionId': 'nap' }, { '_actionId': 'spin' } ] } ] } } ] },
                { 'name': 'Subtitles', 'components': [ { 'type': 'UnityEngine.Canvas' }, { 'type': 'TMPro.TextMeshProUGUI' }, { 'type': 'I2.Loc.Localize' },
                  { 'type': 'Melbetix.SuperLucky.Sequences.AnimaticSubtitleSequence', 'fields': { '_subtitleScreenCanvas': '@Subtitles/UnityEngine.Canvas',
                    '_subtitleText': '@Subtitles/TMPro.TextMeshProUGUI', '_subtitleTextLoc': '@Subtitles/I2.Loc.Localize', '_beginSubtitlesOnTrigger': 'animatic',
                    'Subtitles': [ { 'StringToDisplay': 'Sub/Once', 'StartTime': 0.2, 'Duration': 0.5 }, { 'StringToDisplay': 'Sub/Then', 'StartTime': 1.0, 'Duration': 0.5 } ] } } ] },
                { 'name': 'Top', 'position': [0, 10, 0] },
                { 'name': 'Credits', 'components': [ { 'type': 'RollingCredits', 'fields': { 'MoveTarget': '@Top', 'MoveDuration': 1.0, 'ResetDuration': 0.5,
                  'MoveTrigger': 'roll', 'ResetTrigger': 'rewind', 'CompleteTrigger': 'credits_done' } } ] },
                { 'name': 'Usher', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'credits_done' } } ] } ] }");
            Directory.CreateDirectory(Application.streamingAssetsPath);
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "I2Languages.json"), @"{ 'mLanguages': [ { 'Name': 'English', 'Code': 'en' } ],
              'mTerms': [ { 'Term': 'Sub/Once', 'Languages': [ 'Once upon a time' ] }, { 'Term': 'Sub/Then', 'Languages': [ 'Then a cat' ] } ] }".Replace('\'', '"'));
            run.Start("Seq").Frames(10);

            Animator animator = SceneRun.Get<Animator>("Cat");
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Hop"));
            Canvas canvas = SceneRun.Get<Canvas>("Subtitles");
            TextMeshProUGUI subtitle = SceneRun.Get<TextMeshProUGUI>("Subtitles");
            Assert.False(canvas.enabled);
            SharedTrigger.Send("animatic", null);
            SharedTrigger.Send("roll", null);
            run.Frames(30);
            Assert.True(canvas.enabled);
            Assert.Equal("Once upon a time", subtitle.text);
            Transform credits = SceneRun.Find("Credits").transform;
            Assert.InRange(credits.position.y, 3f, 7f);
            run.Frames(40);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Spin"));
            Assert.Equal("Then a cat", subtitle.text);
            Assert.Equal(10f, credits.position.y, 2);
            Assert.Null(SceneRun.Find("Usher"));

            SharedTrigger.Send("rewind", null);
            run.Frames(30);
            Assert.Equal("", subtitle.text);
            Assert.False(canvas.enabled);
            Assert.InRange(credits.position.y, 0f, 1f);
            run.Frames(30);
            Assert.InRange(credits.position.y, 3f, 7f);
        }
    }
}
