using System.IO;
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
        // line without one, and closes after the last; its formatting rules put the [keyword]'s term in bold and the
        // text animator waves the keyword's letters only.
        [Fact]
        public void BubbleSequencePagesThroughItsLines()
        {
            SceneRun run = new SceneRun().Scene("Talk", @"{
              'objects': [
                { 'name': 'Bear', 'position': [0, 0, 0] },
                { 'name': 'Fox', 'position': [5, 0, 0] },
                { 'name': 'Bubble', 'components': [ { 'type': 'TMPro.TextMeshPro' },
                  { 'type': 'Melbetix.SuperLucky.DialogueSystem.TextAnimator' },
                  { 'type': 'Melbetix.SuperLucky.DialogueSystem.TextBubble', 'fields': { 'Text': '@Bubble/TMPro.TextMeshPro', 'RolloutSpeed': 100, 'HoldTime': 0.25,
                    'TextAnimator': '@Bubble/Melbetix.SuperLucky.DialogueSystem.TextAnimator', 'TextFormatting': '@asset:Formatting' } },
                  { 'type': 'Melbetix.SuperLucky.DialogueSystem.TextBubbleSequencer', 'fields': { 'SequencedDialogueInfos': [
                    { 'Term': '[Gem] hi', 'Transform': '@Bear' }, { 'Term': 'Hi there', 'Transform': '@Fox' }, { 'Term': 'Bye' } ] } } ] } ],
              'assets': [ { 'name': 'Wave', 'type': 'Melbetix.SuperLucky.DialogueSystem.TextAnimation', 'fields': { 'Intensity': 100 } },
                { 'name': 'Rules', 'type': 'Melbetix.SuperLucky.DialogueSystem.TextFormatRules', 'fields': { 'Rules': [ { 'Keyword': 'Gem', 'BeginTag': '<b>', 'EndTag': '</b>', 'TextAnimation': '@asset:Wave' } ] } },
                { 'name': 'Formatting', 'type': 'Melbetix.SuperLucky.DialogueSystem.TextFormatting', 'fields': { 'TextFormatRules': [ '@asset:Rules' ] } } ] }");
            Directory.CreateDirectory(Application.streamingAssetsPath);
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "I2Languages.json"), "{ 'mLanguages': [ { 'Name': 'English', 'Code': 'en-US' } ], 'mTerms': [ { 'Term': 'Gem', 'Languages': [ 'gem' ] } ] }".Replace('\'', '"'));
            run.Start("Talk").Frames(5);

            TMPro.TextMeshPro text = SceneRun.Get<TMPro.TextMeshPro>("Bubble");
            Transform bubble = SceneRun.Find("Bubble").transform;
            Assert.Equal("<b>gem</b> hi", text.text);
            Vector3[] letters = text.mesh.vertices;
            Assert.True(Mathf.Abs(letters[0].y) + Mathf.Abs(letters[4].y) + Mathf.Abs(letters[8].y) > 0.1f);
            Assert.Equal(0f, letters[12].y);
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
