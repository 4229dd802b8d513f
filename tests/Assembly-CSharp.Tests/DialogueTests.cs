/*
 * Checks the dialogue components by building scenes from JSON with SceneRun, starting one,
 * stepping a fixed number of frames and then asserting on the text shown, what is enabled and
 * where the bubble sits. The frame counts are what each assert is timed against, so a change to a
 * rate, hold time or line needs the counts beside it changed too. Objects are looked up by name
 * through SceneRun's static Get and Find. The last test initializes storage and the record manager
 * by hand and waits for them before it loads the scene it checks.
 */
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
            // Line1 points at its own text mesh and at Line2's component; Line2 starts disabled,
            // so it can only run once Line1 has enabled it.
            SceneRun run = new SceneRun().Scene("Text", @"{
              'objects': [
                { 'name': 'Line1', 'components': [
                  { 'type': 'TMPro.TextMeshPro' },
                  { 'type': 'SelfWritingText', 'fields': { 'Text': '@Line1/TMPro.TextMeshPro', 'CharacterFillRate': 10, 'FullText': 'Hello there', 'ToEnableOnComplete': '@Line2/SelfWritingText' } } ] },
                { 'name': 'Line2', 'components': [
                  { 'type': 'SelfWritingText', 'enabled': false, 'fields': { 'CharacterFillRate': 20, 'FullText': 'Bye' } } ] } ] }").Start("Text").Frames(33);

            // The asserts expect 33 frames at 10 characters a second to have written five
            // characters, "Hello", with Line1 not yet complete.
            Assert.Equal("Hello", SceneRun.Get<TextMeshPro>("Line1").text);
            // Line2 stays disabled because Line1 still has text left to write.
            Assert.False(SceneRun.Get<SelfWritingText>("Line2").enabled);

            // At 93 frames all 11 characters of "Hello there" are in, which is what marks Line1
            // complete.
            run.Frames(60);
            Assert.Equal("Hello there", SceneRun.Get<TextMeshPro>("Line1").text);
            Assert.True(SceneRun.Get<SelfWritingText>("Line1").IsComplete);
            run.Frames(20);
            // Line2 has no text mesh, so its progress is read from CurrentText; its 3 characters
            // at 20 a second fit into these 20 frames.
            Assert.Equal("Bye", SceneRun.Get<SelfWritingText>("Line2").CurrentText);
        }
    

        // J60: a text bubble sequence writes out each line in turn, moving the bubble to its speaker, keeps its place for a
        // line without one, and closes after the last; its formatting rules put the [keyword]'s term in bold and the
        // text animator waves the keyword's letters only.
        [Fact]
        public void BubbleSequencePagesThroughItsLines()
        {
            // The bubble's TextFormatting asset holds the Rules asset, whose one rule for the
            // keyword Gem adds bold tags and the Wave animation. The third sequence entry names no
            // Transform.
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
            // The language file maps the term Gem to "gem" in English, which is the text the first
            // line is expected to show. It is registered before Start.
            run.StreamingAsset("I2Languages.json", "{ 'mLanguages': [ { 'Name': 'English', 'Code': 'en-US' } ], 'mTerms': [ { 'Term': 'Gem', 'Languages': [ 'gem' ] } ] }");
            run.Start("Talk").Frames(5);

            TMPro.TextMeshPro text = SceneRun.Get<TMPro.TextMeshPro>("Bubble");
            Transform bubble = SceneRun.Find("Bubble").transform;
            // "[Gem] hi" becomes the localized term wrapped in the rule's BeginTag and EndTag,
            // followed by the rest of the line.
            Assert.Equal("<b>gem</b> hi", text.text);
            // After 5 frames the rollout is partway: at least one character is visible but not the
            // whole string.
            Assert.InRange(text.maxVisibleCharacters, 1, text.text.Length - 1);
            // Each character's quad takes four vertices, so vertices 0, 4 and 8 belong to the
            // three letters of "gem" and vertex 12 to the space after it.
            Vector3[] letters = text.mesh.vertices;
            // The wave has moved at least one of the keyword's letters off zero height.
            Assert.True(Mathf.Abs(letters[0].y) + Mathf.Abs(letters[4].y) + Mathf.Abs(letters[8].y) > 0.1f);
            // A character outside the keyword is left unmoved by the animator.
            Assert.Equal(0f, letters[12].y);
            run.Frames(20);
            Assert.Equal("Hi there", text.text);
            // The bubble sits 2 units above its speaker, the Fox at (5, 0, 0).
            Assert.Equal(new Vector3(5, 2, 0), bubble.position);
            run.Frames(25);
            Assert.Equal("Bye", text.text);
            // With a rollout speed of 100, all three characters of "Bye" are visible well within
            // 25 frames.
            Assert.Equal(3, text.maxVisibleCharacters);
            // The last entry has no Transform, so the bubble keeps the Fox's position.
            Assert.Equal(new Vector3(5, 2, 0), bubble.position);
            run.Frames(25);
            // An empty text after the last line's hold shows that the sequence has closed the
            // bubble.
            Assert.Equal(string.Empty, text.text);
        }

        // J60: after the records load, the fox's sequencer plays its dialogue stack's first line whose requirement is met
        // (the greeting, not the 'met_fox' line; again with the flag set: that line); the mole's bubble presents the top
        // quest of its stack whose prerequisites are met (not the boss quest) and its quest dialogue's intro, in-progress
        // and completed lines as the quest goes on; an interact bubble stays until advanced.
        [Fact]
        public void DialogueAndQuestStacksFollowTheGamesProgress()
        {
            // In the Boot scene the Worlds asset is given an empty region list. The Fox's stack
            // lists Again before Hello, and Again needs the blackboard string met_fox. The Mole's
            // quest stack lists BossQuest, which needs beat_boss, before ShovelQuest.
            SceneRun run = new SceneRun().Scene("Boot", @"{ 'objects': [ { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ] } ],
                'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }")
                .Scene("Village", @"{ 'objects': [
                { 'name': 'Fox', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.DialogueSystem.TextBubble', 'fields': { 'Text': '@Fox/TMPro.TextMeshPro', 'RolloutSpeed': 100 } },
                  { 'type': 'Melbetix.SuperLucky.DialogueSystem.TextBubbleSequencer', 'fields': { 'DialogueSequencerType': 'RegularDialogueStack', 'DialogueStack': '@asset:FoxTalk' } } ] },
                { 'name': 'Mole', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.DialogueSystem.TextBubble', 'fields': { 'Text': '@Mole/TMPro.TextMeshPro', 'QuestStack': '@asset:MoleQuests' } } ] } ],
              'assets': [ { 'name': 'Hello', 'type': 'Melbetix.SuperLucky.DialogueSystem.NormalDialogue', 'fields': { 'DefaultDialogueLine': 'Hello stranger' } },
                { 'name': 'Again', 'type': 'Melbetix.SuperLucky.DialogueSystem.NormalDialogue', 'fields': { 'DefaultDialogueLine': 'Welcome back', 'DialogueRequirements': [ { 'RequiredBlackboardString': 'met_fox' } ] } },
                { 'name': 'FoxTalk', 'type': 'Melbetix.SuperLucky.DialogueSystem.DialogueStack', 'fields': { 'Dialogues': [ '@asset:Again', '@asset:Hello' ] } },
                { 'name': 'BossLines', 'type': 'Melbetix.SuperLucky.DialogueSystem.QuestDialogue', 'fields': { 'QuestLineIntro': 'Beat the boss' } },
                { 'name': 'ShovelLines', 'type': 'Melbetix.SuperLucky.DialogueSystem.QuestDialogue', 'fields': { 'QuestLineIntro': 'Find my shovel', 'QuestLineInProgress': 'Still looking?', 'QuestLineCompleted': 'My shovel!' } },
                { 'name': 'BossQuest', 'type': 'Quest', 'fields': { 'Dialogue': '@asset:BossLines', 'QuestPrerequisites': [ { 'RequiredBlackboardString': 'beat_boss' } ] } },
                { 'name': 'ShovelQuest', 'type': 'Quest', 'fields': { 'Dialogue': '@asset:ShovelLines' } },
                { 'name': 'MoleQuests', 'type': 'Melbetix.SuperLucky.DialogueSystem.QuestStack', 'fields': { 'Quests': [ '@asset:BossQuest', '@asset:ShovelQuest' ] } } ] }").Start("Boot").Frames(1);
            // The storage manager is initialized before the record manager is.
            Melbetix.Unity.Config.TypeRegistry.Resolve<Melbetix.SuperLucky.Storage.IStorageManager>().Initialize();
            var records = Melbetix.SuperLucky.Records.SuperLuckyRecordManager.Instance;
            records.Initialize();
            // Each pass steps a frame and sleeps 5 ms, so the load gets real time as well as
            // frames; the cap of 200 keeps a load that never finishes from hanging the test.
            for (int i = 0; i < 200 && Melbetix.SuperLucky.Records.SuperLuckyRecordManager.GetState() == Melbetix.SuperLucky.Storage.InitializationState.Initializing; i++)
            {
                run.Frames(1);
                System.Threading.Thread.Sleep(5);
            }
            // The village is loaded only after the records are ready, so the dialogue requirements
            // read loaded state.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Village");
            run.Frames(3);
            // met_fox is not set, so Again is passed over and the stack falls through to Hello.
            Assert.Equal("Hello stranger", SceneRun.Get<TextMeshPro>("Fox").text);
            var mole = SceneRun.Get<Melbetix.SuperLucky.DialogueSystem.TextBubble>("Mole");
            string[] lines = { "Find my shovel", "Still looking?", "My shovel!" };
            // These are sent after the first and second showings, so the Mole moves from intro to
            // in-progress to completed lines.
            var progress = new[] { Melbetix.SuperLucky.QuestSystem.QuestInfo.QuestProgressInfo.InProgress, Melbetix.SuperLucky.QuestSystem.QuestInfo.QuestProgressInfo.Satisfied };
            for (int i = 0; i < 3; i++)
            {
                // Opens the Mole's bubble through a local event on its component.
                Melbetix.Events.LocalEventsComponentExtensions.SendEvent(mole, new Melbetix.SuperLucky.Events.TextBubbleEvent(null, false));
                run.Frames(120);
                Assert.Equal(lines[i], SceneRun.Get<TextMeshPro>("Mole").text);

                // The bubble stays open until it is advanced, and advancing it closes it.
                mole.Advance();
                Assert.False(mole.IsOpen);
                if (i < 2)
                    Melbetix.SuperLucky.QuestSystem.QuestManager.Instance.SendEvent(new Melbetix.SuperLucky.Events.QuestEvent("ShovelQuest", progress[i]));
            }
            // Sets met_fox and reloads the village, so the Fox's first entry, Again, now has its
            // requirement met.
            records.GlobalBlackboard.SetBool("met_fox", true, null);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Village");
            run.Frames(3);
            Assert.Equal("Welcome back", SceneRun.Get<TextMeshPro>("Fox").text);
            // Comparing the joined exception lines with an empty string makes a failure print
            // every logged exception.
            Assert.Equal("", string.Join("\n", System.Linq.Enumerable.Where(Engine.Log, line => line.Contains("[Exception]"))));
        }
    }
}
