using System.IO;
using System.Linq;
using System.Threading;
using Melbetix.SuperLucky.Storage;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Storage.Steam;
using Melbetix.Unity.Config;
using Melbetix.Unity.Cryptography;
using Melbetix.Unity.Persist;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    /// <summary>
    /// Each test starts every run with a new SceneRun, which points the data folder at a fresh
    /// folder. A later run sees an earlier run's files only where the test sets
    /// Application.DataFolder back by hand.
    /// </summary>
    public class SaveTests
    {
        // J14 (storage part): the Steam storage manager writes the save file and a second run reads it back equal,
        // through the Steam call results run in the frame loop; a missing file is read as null (a new save).
        [Fact]
        public void SteamStorageWritesSaveAndReadsItBackInASecondRun()
        {
            const string scene = "{ 'objects': [ { 'name': 'Ground', 'components': [ ] } ] }";
            SceneRun first = new SceneRun().Scene("Save", scene).Start("Save").Frames(1);
            // Kept so the second run can be pointed back at this run's folder. Without it the
            // second reader would find no file and read null.
            string data = Application.DataFolder;
            var writer = new SteamStorageManager();
            writer.Initialize();
            Assert.Equal(InitializationState.Initialized, writer.GetState());
            // Starts non-null, so the assert below fails if the callback never runs, not only if
            // it is passed a stream.
            byte[] missing = new byte[] { 1 };
            // Any stream at all turns the value into an empty array, so only a null stream leaves
            // it null.
            writer.Read("Other", s => missing = s == null ? null : new byte[0]);
            Assert.Null(missing);
            writer.Write("SaveFile", new MemoryStream(new byte[] { 7, 8, 9 }));
            // Waits up to 100 × 10 ms, about a second, for the file to reach disk. The loop also
            // stops if the manager leaves the Initialized state, and the frames after it let
            // pending call results finish.
            for (int i = 0; i < 100 && writer.GetState() == InitializationState.Initialized && !File.Exists(Path.Combine(Application.persistentDataPath, "SteamRemoteStorage", "SaveFile.dat")); i++)
            {
                Thread.Sleep(10);
            }
            first.Frames(2);

            // The constructor sets a fresh data folder, so the restore must come after it and
            // before Start. The other order would read from an empty folder.
            SceneRun second = new SceneRun();
            Application.DataFolder = data;
            second.Scene("Save", scene).Start("Save").Frames(1);
            var reader = new SteamStorageManager();
            reader.Initialize();
            byte[] read = null;
            // The callback takes the stream as non-null, so a missing file would throw here. read
            // stays null until the frames below run the call result.
            reader.Read("SaveFile", s => { read = new byte[s.Length]; s.Read(read, 0, read.Length); });
            second.Frames(3);
            Assert.Equal(new byte[] { 7, 8, 9 }, read);
        }

        // J14 (JSON part): a level's progress record (ints, floats, bools, collected items, extra data) is written
        // through the game's JSON serializer to the save folder and read back equal in a second run; a damaged
        // file is met as GameDB meets it (logged, read as nothing), leaving a record at its defaults.
        [Fact]
        public void LevelProgressReadsBackEqualInASecondRunAndADamagedFileReadsAsNothing()
        {
            const string scene = "{ 'objects': [ { 'name': 'Ground', 'components': [ ] } ] }";
            new SceneRun().Scene("Save", scene).Start("Save").Frames(1);
            string data = Application.DataFolder;
            // Unlocked is left at its default, which the read-back checks as false.
            var level = new LevelProgressionRecord { HighScore = 1200, BestTime = 61.5f, LevelComplete = true, New = false };
            level.CollectItem("key_2");
            level.SetValue("deaths", 3);
            // Computed once, in the first run. The second run restores the data folder, so the
            // same path still names this file.
            string path = JSONPersistenceRecord.ConvertToSavePath("Level1.json");
            GameDB.SaveJSONWithPath(Serialization.SerializeObject(level), path);
            // Cut off inside an array, so the text is not valid JSON.
            File.WriteAllText(JSONPersistenceRecord.ConvertToSavePath("Level2.json"), "{ \"HighScore\": [ 1200, ");

            new SceneRun().Scene("Save", scene).Start("Save").Frames(1);
            Application.DataFolder = data;
            var read = (LevelProgressionRecord)Serialization.CreateObject(GameDB.LoadJSONFromPath(path), typeof(LevelProgressionRecord));
            Assert.Equal(1200, read.HighScore);
            Assert.Equal(61.5f, read.BestTime);
            Assert.True(read.LevelComplete && !read.New && !read.Unlocked);
            Assert.True(read.HasCollectedItem("key_2") && !read.HasCollectedItem("key_1"));
            Assert.Equal(3, read.GetValue<int>("deaths"));
            JSONNode damaged = GameDB.LoadJSONFromPath(JSONPersistenceRecord.ConvertToSavePath("Level2.json"));
            // The damaged file yields null rather than an exception, which lets a broken file
            // count as no save.
            Assert.Null(damaged);
        }

        private const string RecordScene = "{ 'objects': [ { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ] } ],"
            + " 'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }";

        // Starts a run as the title screen does: the storage manager, then the record manager reading the save.
        private static SuperLuckyRecordManager StartRecords(SceneRun run)
        {
            run.Scene("Records", RecordScene).Start("Records").Frames(1);
            // Resolved only after the scene has run a frame, since the registry is cleared
            // whenever a run is made.
            IStorageManager storage = TypeRegistry.Resolve<IStorageManager>();
            // The storage is initialized before the record manager, which reads the save through
            // it.
            storage.Initialize();
            SuperLuckyRecordManager.Instance.Initialize();
            // Up to 200 frames with a 5 ms pause each. The loop ends as soon as the state leaves
            // Initializing, and the assert then catches both a failed start and a time-out.
            for (int i = 0; i < 200 && SuperLuckyRecordManager.GetState() == InitializationState.Initializing; i++)
            {
                run.Frames(1);
                Thread.Sleep(5);
            }
            Assert.Equal(InitializationState.Initialized, SuperLuckyRecordManager.GetState());
            return SuperLuckyRecordManager.Instance;
        }

        // J14 (records): profile stats (numbers, a string), a level's collected item and its end-of-level stats are
        // written through the binary record serializer and the platform storage, and read back equal in a second
        // run; a damaged save file is met as the binary reader meets it (its version is refused; the profile starts afresh).
        [Fact]
        public void RecordsOfProfileAndLevelReadBackEqualInASecondRunAndADamagedSaveStartsAfresh()
        {
            var first = new SceneRun();
            string data = Application.DataFolder;
            SuperLuckyRecordManager records = StartRecords(first);
            records.ProfileStats.TotalLives.SetValue(5);
            records.ProfileStats.LastVisitedHub.SetValue("SkyHub");
            records.SetActiveLevelContainer("Level1");
            records.LevelStats.TotalCoins.SetValue(40);
            records.LevelStats.CollectItem("lucky_letter_l");
            records.SaveEndOfLevel();
            string file = Path.Combine(Application.persistentDataPath, "SteamRemoteStorage", "SaveFile.dat");
            // Waits up to 200 frames for the save to reach disk before the second run reads it.
            for (int i = 0; i < 200 && !File.Exists(file); i++)
            {
                first.Frames(1);
                Thread.Sleep(5);
            }
            first.Frames(2);

            var second = new SceneRun();
            Application.DataFolder = data;
            records = StartRecords(second);
            Assert.Equal(5, records.ProfileStats.TotalLives.GetIntValue());
            Assert.Equal("SkyHub", records.ProfileStats.LastVisitedHub.GetValue());
            // The end-of-level save carries the level's 40 coins into the profile as pending coins
            // and counts the one completed level.
            Assert.Equal(40, records.ProfileStats.PendingCoins.GetIntValue());
            Assert.Equal(1, records.ProfileStats.TotalLevelsCompleted.GetIntValue());
            SuperLuckyLevelStats level = records.GetLevelStats("Level1");
            Assert.True(level.WasLevelComplete() && level.HasCollectedItem("lucky_letter_l") && !level.HasCollectedItem("lucky_letter_u"));

            // No data folder is restored here, so this run's fresh folder holds only the damaged
            // file written below.
            var third = new SceneRun();
            // Combining with a dummy name and taking the directory gives the SteamRemoteStorage
            // folder itself, which a fresh folder lacks.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Application.persistentDataPath, "SteamRemoteStorage", "x")));
            // Six bytes that the binary reader refuses on its version check, as the log assert
            // shows.
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "SteamRemoteStorage", "SaveFile.dat"), new byte[] { 9, 0, 0, 0, 1, 2 });
            records = StartRecords(third);
            Assert.True(SceneRun.Logged("Version mismatch in binary save file"));
            // Zero is the default, not the 5 saved earlier: the damaged save is dropped and the
            // profile starts afresh.
            Assert.Equal(0, records.ProfileStats.TotalLives.GetIntValue());
        }

        // J15: the profile menu creates a slot button per profile name under its list; Space on the delete button asks
        // in the yes/no dialogue and Yes deletes the save through the storage manager; Down twice and Space select the
        // second slot as the persistent settings' save profile, and the menu goes. A menu whose slot prefab lacks
        // UISelectProfileOnClick reports it and makes no slots.
        [Fact]
        public void ProfileSlotsAreCreatedTheSaveDeletedAndASlotSelected()
        {
            // Input is keyed to frames. Space at 10 opens the delete dialogue and Space at 30
            // confirms Yes. Down at 60 and 75 moves from Delete to the second slot, and Space at
            // 90 picks it.
            SceneRun run = new SceneRun().Scene("Profiles", @"{ 'objects': [
                { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager',
                  'Melbetix.SuperLucky.Storage.Steam.SteamStorageManager' ] } }, { 'type': 'SuperLuckyRecordManager' }, { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                { 'name': 'Menu', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': [ '@Menu/Delete' ], 'LayoutStart': '@Menu/Slots', 'LayoutOffset': [0, -1, 0] } },
                    { 'type': 'UISaveProfileMenu', 'fields': { 'ProfilePrefab': '@prefab:Slot', 'ProfileNames': [ 'Lucky', 'Clover' ] } } ],
                  'children': [ { 'name': 'Delete', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiDeleteSaveFile' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] }, { 'name': 'Slots' } ] },
                { 'name': 'BadMenu', 'components': [ { 'type': 'UIList' }, { 'type': 'UISaveProfileMenu', 'fields': { 'ProfilePrefab': '@prefab:Plain', 'ProfileNames': [ 'Odd' ] } } ] } ],
              'prefabs': [ { 'name': 'Slot', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'UISelectProfileOnClick', 'fields': { 'ProfileText': '@prefab:Slot' } },
                  { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] }, { 'name': 'Plain' },
                { 'name': 'UiDialogueBoxYesNo', 'path': 'Prefabs/UI/UiDialogueBoxYesNo', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': [ '@UiDialogueBoxYesNo/Yes', '@UiDialogueBoxYesNo/No' ] } },
                    { 'type': 'Melbetix.SuperLucky.Ui.UiDialogueBox', 'fields': { '_confirmButton': '@UiDialogueBoxYesNo/Yes/Melbetix.SuperLucky.Ui.UiDialogueBoxButton', '_cancelButton': '@UiDialogueBoxYesNo/No/Melbetix.SuperLucky.Ui.UiDialogueBoxButton' } } ],
                  'children': [ { 'name': 'Yes', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiDialogueBoxButton' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'No', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiDialogueBoxButton' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] } ] } ],
              'input': [ { 'frame': 10, 'key': 'Space' }, { 'frame': 30, 'key': 'Space' }, { 'frame': 60, 'key': 'DownArrow' }, { 'frame': 75, 'key': 'DownArrow' }, { 'frame': 90, 'key': 'Space' } ] }").Start("Profiles").Frames(2);
            // Written after the first two frames and before the Space at frame 10, so there is a
            // save for Yes to delete.
            string save = Path.Combine(Application.persistentDataPath, "SteamRemoteStorage", "SaveFile.dat");
            Directory.CreateDirectory(Path.GetDirectoryName(save));
            File.WriteAllBytes(save, new byte[] { 1, 2, 3 });
            UIList menu = SceneRun.Get<UIList>("Menu");
            // Delete plus one slot per profile name: 1 + 2 = 3.
            Assert.Equal(3, menu.ListObjects.Count);
            // Slot files are numbered from 1 in name order (Lucky is Profile_1, Clover is
            // Profile_2), not named after the profile.
            Assert.Equal(new[] { "Profile_1", "Profile_2" }, new[] { menu.ListObjects[1], menu.ListObjects[2] }.Select(b => b.GetComponent<UISelectProfileOnClick>().ProfileFile));
            Assert.Equal("Clover", menu.ListObjects[2].GetComponent<TMPro.TextMeshPro>().text);
            Assert.True(SceneRun.Logged("Buttons don't have UISelectProfileOnClick component!"));
            Assert.Empty(SceneRun.Get<UIList>("BadMenu").ListObjects);

            // Forty frames take the run past frames 10 and 30, the ask and the Yes.
            run.Frames(40);
            Assert.False(File.Exists(save));
            // Sixty more frames reach about frame 102, past both Down presses and the Space at 90.
            run.Frames(60);
            Assert.Null(SceneRun.Find("Menu"));
            Assert.Equal("Profile_2", PersistentSettings.Instance.CurrentSaveProfile);
        }

        // J14 (object state): a box's RememberPosition (level records) brings the box back, after a life lost and the
        // level loaded again, where it was at the checkpoint (not where it was at the death nor in the scene); the scene's persistence (ScenePersistence over a Persistence jar and
        // its lid) finds its objects and restores the jar's place and active state from its written stream; save data
        // encrypted by Cryptography decrypts back equal, and a key too short for the cipher gives nothing.
        [Fact]
        public void RememberedPositionAndScenePersistenceRestoreObjectsAndSaveDataDecryptsBackEqual()
        {
            const string scene = "{ 'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ] } ],"
                + " 'objects': [ { 'name': 'Box', 'position': [2, 0, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Records.RecordRootComponent', 'fields': { '_objectTypeID': 'box' } },"
                + "   { 'type': 'Melbetix.SuperLucky.Records.Helpers.RememberPosition' } ] },"
                + " { 'name': 'Persist', 'components': [ { 'type': 'Melbetix.Unity.Persist.ScenePersistence' } ] },"
                + " { 'name': 'Jar', 'position': [1, 0, 0], 'components': [ { 'type': 'Melbetix.Unity.Persist.Persistence' } ],"
                + "   'children': [ { 'name': 'Lid', 'position': [0, 0.5, 0], 'components': [ { 'type': 'Melbetix.Unity.Persist.Persistence' } ] } ] } ],"
                + " 'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } } ] }";
            // The run holds two scene files. StartRecords starts Records to bring up the record
            // manager, and Level1 is then loaded over it.
            var run = new SceneRun().Scene("Level1", scene);
            StartRecords(run);
            CheckpointManager.LoadSaveData("Level1");
            UnityEngine.SceneManagement.SceneManager.LoadScene("Level1");
            run.Frames(3);
            // Moved away from its scene place (2, 0, 0) before the checkpoint is taken.
            SceneRun.Find("Box").transform.position = new Vector3(6, 1, 0);
            run.Frames(2);
            SuperLuckyRecordManager.Instance.SaveCheckpoint();
            run.Frames(2);
            // Moved again after the checkpoint; this is the place at the death.
            SceneRun.Find("Box").transform.position = new Vector3(9, 0, 0);
            run.Frames(2);
            SuperLuckyRecordManager.Instance.ClearCheckpointPermanence();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Level1");
            run.Frames(3);
            // (6, 1, 0) is the checkpoint place, neither the death place (9, 0, 0) nor the scene's
            // (2, 0, 0).
            Assert.Equal(new Vector3(6, 1, 0), SceneRun.Find("Box").transform.position);
            Assert.False(SceneRun.Logged("[Exception]"));

            var jar = SceneRun.Get<Persistence>("Jar");
            // Objects are keyed by name and world position to two decimals.
            Assert.Same(jar.gameObject, ScenePersistence.Instance.FindPersistenceObject("Jar 1.00 0.00 0.00"));
            // The lid's local (0, 0.5, 0) under the jar at (1, 0, 0) gives the world (1, 0.5, 0)
            // in its key.
            Assert.Same(SceneRun.Find("Lid").transform, ScenePersistence.Instance.RecursivelyFindObject("Lid 1.00 0.50 0.00"));
            // Serialized into here; its bytes then feed the reading stream below.
            var written = new Melbetix.Unity.Persist.Stream(true, null);
            ScenePersistence.Instance.Serialize(null, written);
            // Changed after serializing, so the restore below is seen to undo both.
            jar.transform.position = new Vector3(7, 0, 0);
            jar.gameObject.SetActive(false);
            ScenePersistence.Instance.Deserialize(null, new Melbetix.Unity.Persist.Stream(false, written.ToArray()));
            Assert.Equal(new Vector3(1, 0, 0), jar.transform.position);
            Assert.True(jar.gameObject.activeSelf);

            byte[] save = System.Text.Encoding.UTF8.GetBytes("TotalLives=5;Hub=SkyHub");
            const string config = "7f3c2a10-5b9e-4d2f-a1c8-3e6b9d0f4a21", title = "5A3C1B09";
            byte[] secret = Cryptography.EncryptData(save, config, title, "lucky_player");
            Assert.NotNull(secret);
            // Only the input's length is compared. The check shows the data is not kept as plain
            // text.
            Assert.NotEqual(save, secret.Take(save.Length));
            // The decrypted output may carry bytes beyond the input, so only the input's length is
            // compared.
            Assert.Equal(save, Cryptography.DecryptData(secret, config, title, "lucky_player").Take(save.Length));
            // A key too short for the cipher makes EncryptData return null rather than throw.
            Assert.Null(Cryptography.EncryptData(save, "short", title, "lucky_player"));
        }
    }
}
