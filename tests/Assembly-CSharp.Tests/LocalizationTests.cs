/*
 * Tests localization in scenes built from JSON: a sign that receives a localized term, a language
 * picker that switches the game's language, subtitles and voice events that follow that language,
 * and voice profiles whose events pass through a character's string replacements. Each test
 * describes a scene and starts it, and two of them also supply a language table as the
 * I2Languages.json streaming asset. The tests then drive the scene by direct calls, scheduled key
 * input and frame steps. Checks read TextMeshPro text, the I2 current language code and the run's
 * log.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class LocalizationTests
    {
        // J61: a door sends its localized term to the nearest sign, which shows it in the current language and
        // follows a language switch; a second send to a sign already set is refused.
        [Fact]
        public void SignShowsTermInCurrentLanguage()
        {
            // The door and both signs share one scene, placed 3 and 30 units from the door, so
            // that the send can only reach one of them by distance. Only the near sign carries an
            // I2 Localize component.
            SceneRun run = new SceneRun().Scene("Signs", @"{
              'objects': [
                { 'name': 'Door', 'position': [0, 0, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.AutoSignSender' } ] },
                { 'name': 'FarSign', 'position': [30, 0, 0], 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Ui.AutoSignReceiver' } ] },
                { 'name': 'Sign', 'position': [3, 0, 0], 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'I2.Loc.Localize' },
                  { 'type': 'Melbetix.SuperLucky.Ui.AutoSignReceiver' } ] } ] }");
            // Each term's Languages array follows the order of mLanguages, so 'Meadow' is the
            // English text and 'Wiese' the German one.
            run.StreamingAsset("I2Languages.json", @"{
              'mLanguages': [ { 'Name': 'English', 'Code': 'en-US' }, { 'Name': 'German', 'Code': 'de' } ],
              'mTerms': [ { 'Term': 'Door/Meadow', 'Languages': [ 'Meadow', 'Wiese' ] } ] }");
            run.Start("Signs").Frames(2);

            var door = SceneRun.Get<Melbetix.SuperLucky.Ui.AutoSignSender>("Door");
            door.TrySendAutoText("Door/Meadow");
            Assert.Equal("Meadow", SceneRun.Get<TextMeshPro>("Sign").text);
            // The far sign must not take the term, so the send reached only the nearest receiver.
            Assert.NotEqual("Door/Meadow", SceneRun.Get<TextMeshPro>("FarSign").text);

            LocalizationManager.CurrentLanguage = "German";
            // The sign now shows 'Wiese' with no second send, because its Localize component
            // follows the language switch.
            Assert.Equal("Wiese", SceneRun.Get<TextMeshPro>("Sign").text);

            door.TrySendAutoText("Door/Meadow");
            // The second send to an already set sign is refused, and the test sees this only
            // through the logged message naming the sender object.
            Assert.True(SceneRun.Logged("Unable to set text for AutoSignSender: Door"));
        }
    

        // J61: the language list shows each language in its own tongue around the picker; Down moves the picker to
        // German and a click on it switches the game's language, which signs and subtitles follow; a subtitle
        // sequence steps through its lines and stays on its last; a voice picks its German event, and falls back to
        // English where a language has none; a subtitle name with no sequence changes nothing.
        [Fact]
        public void LanguageListSwitchesTheLanguageThatSubtitlesAndVoicesFollow()
        {
            // Fields written as '@Object/Child/Type' point at a component on that scene object,
            // and '@asset:Name' points at an entry of the assets list. The input list schedules
            // DownArrow at frame 10 for two frames and Space at frame 30.
            SceneRun run = new SceneRun().Scene("Options", @"{
              'objects': [
                { 'name': 'Hud', 'components': [ { 'type': 'UnityEngine.Camera' }, { 'type': 'Melbetix.SuperLucky.Ui.FlatscreenHUDCamera' } ] },
                { 'name': 'Audio', 'components': [ { 'type': 'Melbetix.Unity.Audio.Wwise.MelbetixAudioEngineWwise' } ] },
                { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                { 'name': 'Languages', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UILanguageList', 'fields': { 'ListObjects': [ '@Languages/Picker' ],
                    '_visibleLabels': [ '@Languages/Far/TMPro.TextMeshPro', '@Languages/Below/TMPro.TextMeshPro', '@Languages/Picker/TMPro.TextMeshPro' ],
                    '_upArrow': '@Languages/Up/UnityEngine.Animator', '_downArrow': '@Languages/Down/UnityEngine.Animator',
                    '_activePickerButton': '@Languages/Picker/Melbetix.SuperLucky.Ui.UISwapLanguageOnClick' } } ],
                  'children': [
                    { 'name': 'Picker', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Ui.UISwapLanguageOnClick' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'Below', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },
                    { 'name': 'Far', 'components': [ { 'type': 'TMPro.TextMeshPro' } ] },
                    { 'name': 'Up', 'components': [ { 'type': 'UnityEngine.Animator' } ] },
                    { 'name': 'Down', 'components': [ { 'type': 'UnityEngine.Animator' } ] } ] },
                { 'name': 'Subtitles', 'components': [ { 'type': 'TMPro.TextMeshProUGUI' }, { 'type': 'I2.Loc.Localize' },
                    { 'type': 'Melbetix.SuperLucky.Ui.SubtitleSequenceManager', 'fields': { '_allSubtitles': [ '@asset:Intro' ],
                      '_subtitleTextField': '@Subtitles/TMPro.TextMeshProUGUI', '_localizer': '@Subtitles/I2.Loc.Localize' } } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration',
                  'fields': { 'Services': ['Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager'] } } ] }, { 'name': 'Voice', 'path': 'Voice', 'components': [ { 'type': 'Melbetix.SuperLucky.Audio.SoundEventLanguagePicker', 'fields': {
                  '_languageToEventList': [ { 'LanguageCode': 'en-US', 'EventName': 'VO_Hello_EN' }, { 'LanguageCode': 'de', 'EventName': 'VO_Hallo_DE' }, { 'LanguageCode': 'fr-FR', 'EventName': '' } ] } } ] } ],
              'assets': [
                { 'name': 'Line1', 'type': 'Melbetix.SuperLucky.DialogueSystem.NormalDialogue', 'fields': { 'DefaultDialogueLine': 'Intro/1' } },
                { 'name': 'Line2', 'type': 'Melbetix.SuperLucky.DialogueSystem.NormalDialogue', 'fields': { 'DefaultDialogueLine': 'Intro/2' } },
                { 'name': 'Intro', 'type': 'Melbetix.SuperLucky.DialogueSystem.DialogueStack', 'fields': { 'Dialogues': [ '@asset:Line1', '@asset:Line2' ] } } ],
              'input': [ { 'frame': 10, 'key': 'DownArrow', 'frames': 2 }, { 'frame': 30, 'key': 'Space' } ] }");
            // The language names are themselves terms keyed by language code, so each name is read
            // in its own language: index 0 of 'en-US', index 1 of 'de', index 2 of 'fr-FR'.
            run.StreamingAsset("I2Languages.json", @"{
              'mLanguages': [ { 'Name': 'English', 'Code': 'en-US' }, { 'Name': 'German', 'Code': 'de' }, { 'Name': 'French', 'Code': 'fr-FR' } ],
              'mTerms': [ { 'Term': 'en-US', 'Languages': [ 'English', 'Englisch', 'Anglais' ] }, { 'Term': 'de', 'Languages': [ 'German', 'Deutsch', 'Allemand' ] },
                { 'Term': 'fr-FR', 'Languages': [ 'French', 'Franzoesisch', 'Francais' ] }, { 'Term': 'Font', 'Languages': [ '', '', '' ] },
                { 'Term': 'Intro/1', 'Languages': [ 'Once upon a time', 'Es war einmal', 'Il etait une fois' ] },
                { 'Term': 'Intro/2', 'Languages': [ 'The end', 'Ende', 'Fin' ] } ] }");
            run.Start("Options").Frames(2);
            var subtitles = SceneRun.Get<Melbetix.SuperLucky.Ui.SubtitleSequenceManager>("Subtitles");
            subtitles.UpdateSubtitle("Intro");
            Assert.Equal("Once upon a time", SceneRun.Get<TextMeshProUGUI>("Subtitles").text);
            // The labels are listed as Far, Below, Picker. The picker shows the current language,
            // Below shows the next one and Far the one after it, here English, Deutsch, Francais.
            Assert.Equal("English", SceneRun.Get<TextMeshPro>("Picker").text);
            Assert.Equal("Deutsch", SceneRun.Get<TextMeshPro>("Below").text);
            Assert.Equal("Francais", SceneRun.Get<TextMeshPro>("Far").text);

            // This step passes the DownArrow press but not the Space press.
            run.Frames(15);
            Assert.Equal("Deutsch", SceneRun.Get<TextMeshPro>("Picker").text);
            Assert.Equal("Francais", SceneRun.Get<TextMeshPro>("Below").text);
            // After moving down one place, Far would need a fourth language. With only three, it
            // is empty.
            Assert.Equal(string.Empty, SceneRun.Get<TextMeshPro>("Far").text);
            // Moving the picker alone leaves the language at en-US. Only the Space click on the
            // picker button, reached in the next step, switches it.
            Assert.Equal("en-US", LocalizationManager.CurrentLanguageCode);
            run.Frames(20);
            Assert.Equal("de", LocalizationManager.CurrentLanguageCode);
            // The subtitle already on screen is shown again in German, still on its first line.
            Assert.Equal("Es war einmal", SceneRun.Get<TextMeshProUGUI>("Subtitles").text);

            // Together with the first call, Intro is now advanced three times. It has only two
            // lines, so it stays on 'Ende'. 'Outro' names no sequence and changes nothing.
            subtitles.UpdateSubtitle("Intro");
            subtitles.UpdateSubtitle("Intro");
            subtitles.UpdateSubtitle("Outro");
            Assert.Equal("Ende", SceneRun.Get<TextMeshProUGUI>("Subtitles").text);
            subtitles.EndSubtitles();
            // Ending the subtitles deactivates the Subtitles object itself.
            Assert.False(SceneRun.Find("Subtitles").activeSelf);

            // The first voice is created while German is current, so it should post its 'de'
            // event.
            Object.Instantiate(Resources.Load<GameObject>("Voice"));
            run.Frames(2);
            // French has an entry with an empty EventName, so the second voice must fall back to
            // the English event.
            LocalizationManager.CurrentLanguageCode = "fr-FR";
            Object.Instantiate(Resources.Load<GameObject>("Voice"));
            run.Frames(2);
            Assert.True(SceneRun.Logged("PostEvent VO_Hallo_DE"));
            Assert.True(SceneRun.Logged("PostEvent VO_Hello_EN"));
            // Neither voice may throw, including the one whose language entry is empty.
            Assert.False(SceneRun.Logged("Exception"));
        }

        // J61: a voice profile gives each emotion its voice event and falls back, with an error, to its default event for an
        // emotion it lacks (and reports a profile without a default); the character's animation effects play the event,
        // swapped by its string replacements (matched ignoring case), and one without a replacement unchanged.
        [Fact]
        public void VoiceProfileEventsPlayThroughTheCharactersStringReplacements()
        {
            // The frog's first replacement names 'vo_frog_happy' in lower case while the profile
            // event is 'VO_Frog_Happy', so a match depends on ignoring case. The second
            // replacement has an empty ToReplace. The Mute profile has no Default mapping.
            new SceneRun().Scene("Voices", @"{ 'objects': [ { 'name': 'Audio', 'components': [ { 'type': 'Melbetix.Unity.Audio.Wwise.MelbetixAudioEngineWwise' } ] },
                { 'name': 'Frog', 'components': [ { 'type': 'AnimationEffects' }, { 'type': 'StringReplacements', 'fields': { 'StringReplacementList': [
                    { 'ToReplace': 'vo_frog_happy', 'Replacement': 'VO_Frog_Happy_Old' }, { 'ToReplace': '', 'Replacement': 'VO_Nothing' } ] } } ] } ],
              'assets': [ { 'name': 'FrogVoice', 'path': 'FrogVoice', 'type': 'Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile', 'fields': { '_emotionSoundMappings': [
                    { '_emotion': 'Default', '_soundEvent': 'VO_Frog' }, { '_emotion': 'Happy', '_soundEvent': 'VO_Frog_Happy' }, { '_emotion': 'Sad', '_soundEvent': 'VO_Frog_Sad' } ] } },
                { 'name': 'Mute', 'path': 'Mute', 'type': 'Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile', 'fields': { '_emotionSoundMappings': [ { '_emotion': 'Greet', '_soundEvent': 'VO_Hi' } ] } } ] }")
                .Start("Voices").Frames(2);

            // Assets given a 'path' are loaded through Resources by that path.
            var frog = Resources.Load<Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile>("FrogVoice");
            var effects = SceneRun.Get<AnimationEffects>("Frog");
            // Sad has its own mapping, so no error is logged, as the next assertion checks.
            Assert.Equal("VO_Frog_Sad", frog.GetEventNameForEmotion(Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile.Emotion.Sad));
            Assert.False(SceneRun.Logged("Profile is missing"));
            // Mad has no mapping and yields the Default event 'VO_Frog' along with a logged error.
            Assert.Equal("VO_Frog", frog.GetEventNameForEmotion(Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile.Emotion.Mad));
            Assert.True(SceneRun.Logged("Profile is missing a matching event for emotion Mad"));
            // Greet is mapped, yet the profile still logs that it lacks a default event.
            Assert.Equal("VO_Hi", Resources.Load<Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile>("Mute").GetEventNameForEmotion(Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile.Emotion.Greet));
            Assert.True(SceneRun.Logged("Profile is missing a default event"));

            // 'VO_Frog_Happy' matches 'vo_frog_happy' ignoring case and is posted as
            // 'VO_Frog_Happy_Old'. 'VO_Frog_Sad' has no replacement and is posted unchanged.
            effects.PlaySound(frog.GetEventNameForEmotion(Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile.Emotion.Happy));
            effects.PlaySound(frog.GetEventNameForEmotion(Melbetix.SuperLucky.Gameplay.Npc.VoiceProfile.Emotion.Sad));
            Assert.True(SceneRun.Logged("PostEvent VO_Frog_Happy_Old") && SceneRun.Logged("PostEvent VO_Frog_Sad"));
            // The trailing space tells the unreplaced name apart from 'VO_Frog_Happy_Old', which
            // begins with the same characters.
            Assert.False(SceneRun.Logged("PostEvent VO_Frog_Happy ") || SceneRun.Logged("[Exception]"));
        }
    }
}
