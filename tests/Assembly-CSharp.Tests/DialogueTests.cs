using TMPro;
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
    }
}
