using System.IO;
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
            SceneRun run = new SceneRun().Scene("Signs", @"{
              'objects': [
                { 'name': 'Door', 'position': [0, 0, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.AutoSignSender' } ] },
                { 'name': 'FarSign', 'position': [30, 0, 0], 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Ui.AutoSignReceiver' } ] },
                { 'name': 'Sign', 'position': [3, 0, 0], 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'I2.Loc.Localize' },
                  { 'type': 'Melbetix.SuperLucky.Ui.AutoSignReceiver' } ] } ] }");
            string shared = Application.StreamingAssetsFolder;
            Application.StreamingAssetsFolder = Path.Combine(run.Folder, "StreamingAssets");
            Directory.CreateDirectory(Application.streamingAssetsPath);
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "I2Languages.json"), @"{
              'mLanguages': [ { 'Name': 'English', 'Code': 'en-US' }, { 'Name': 'German', 'Code': 'de' } ],
              'mTerms': [ { 'Term': 'Door/Meadow', 'Languages': [ 'Meadow', 'Wiese' ] } ] }".Replace('\'', '"'));
            try
            {
                run.Start("Signs").Frames(2);

                var door = SceneRun.Get<Melbetix.SuperLucky.Ui.AutoSignSender>("Door");
                door.TrySendAutoText("Door/Meadow");
                Assert.Equal("Meadow", SceneRun.Get<TextMeshPro>("Sign").text);
                Assert.NotEqual("Door/Meadow", SceneRun.Get<TextMeshPro>("FarSign").text);

                LocalizationManager.CurrentLanguage = "German";
                Assert.Equal("Wiese", SceneRun.Get<TextMeshPro>("Sign").text);

                door.TrySendAutoText("Door/Meadow");
                Assert.True(SceneRun.Logged("Unable to set text for AutoSignSender: Door"));
            }
            finally
            {
                Application.StreamingAssetsFolder = shared;
            }
        }
    }
}
