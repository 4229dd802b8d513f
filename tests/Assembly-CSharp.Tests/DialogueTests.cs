using TMPro;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class DialogueTests
    {
        // J60: self-writing text fills in at its rate, then enables the next one; the next one has no text mesh (a check the code makes) and still writes.
        [Fact]
        public void SelfWritingTextWritesAtItsRateThenHandsOn()
        {
            SceneRun run = new SceneRun().Scene("Text", @"{
              'objects': [
                { 'name': 'Line1', 'components': [
                  { 'type': 'TMPro.TextMeshPro' },
                  { 'type': 'SelfWritingText', 'fields': { 'Text': '@Line1/TMPro.TextMeshPro', 'CharacterFillRate': 10, 'FullText': 'Hello there', 'ToEnableOnComplete': '@Line2/SelfWritingText' } } ] },
                { 'name': 'Line2', 'components': [
                  { 'type': 'SelfWritingText', 'enabled': false, 'fields': { 'CharacterFillRate': 20, 'FullText': 'Bye' } } ] } ] }").Start("Text").Frames(33);

            Assert.Equal("Hello", SceneRun.Get<TextMeshPro>("Line1").text);
            Assert.False(SceneRun.Get<SelfWritingText>("Line2").enabled);

            run.Frames(60);
            Assert.Equal("Hello there", SceneRun.Get<TextMeshPro>("Line1").text);
            Assert.True(SceneRun.Get<SelfWritingText>("Line1").IsComplete);
            run.Frames(20);
            Assert.Equal("Bye", SceneRun.Get<SelfWritingText>("Line2").CurrentText);
        }
    

        // J60: a text bubble sequence shows each line in turn, moving the bubble to its speaker, keeps its place for a
        // line without one, and closes after the last.
        [Fact]
        public void BubbleSequencePagesThroughItsLines()
        {
            SceneRun run = new SceneRun().Scene("Talk", @"{
              'objects': [
                { 'name': 'Bear', 'position': [0, 0, 0] },
                { 'name': 'Fox', 'position': [5, 0, 0] },
                { 'name': 'Bubble', 'components': [ { 'type': 'TMPro.TextMeshPro' },
                  { 'type': 'Melbetix.SuperLucky.DialogueSystem.TextBubble', 'fields': { 'Text': '@Bubble/TMPro.TextMeshPro', 'RolloutSpeed': 100, 'HoldTime': 0.25 } },
                  { 'type': 'Melbetix.SuperLucky.DialogueSystem.TextBubbleSequencer', 'fields': { 'SequencedDialogueInfos': [
                    { 'Term': 'Hello', 'Transform': '@Bear' }, { 'Term': 'Hi there', 'Transform': '@Fox' }, { 'Term': 'Bye' } ] } } ] } ] }").Start("Talk").Frames(5);

            TMPro.TextMeshPro text = SceneRun.Get<TMPro.TextMeshPro>("Bubble");
            Transform bubble = SceneRun.Find("Bubble").transform;
            Assert.Equal("Hello", text.text);
            run.Frames(20);
            Assert.Equal("Hi there", text.text);
            Assert.Equal(new Vector3(5, 2, 0), bubble.position);
            run.Frames(25);
            Assert.Equal("Bye", text.text);
            Assert.Equal(new Vector3(5, 2, 0), bubble.position);
            run.Frames(25);
            Assert.Equal(string.Empty, text.text);
        }
    }
}
