using System.IO;
using System.Threading;
using Melbetix.SuperLucky.Storage;
using Melbetix.SuperLucky.Storage.Steam;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class SaveTests
    {
        // J14 (storage part): the Steam storage manager writes the save file and a second run reads it back equal,
        // through the Steam call results run in the frame loop; a missing file is read as null (a new save).
        [Fact]
        public void SteamStorageWritesSaveAndReadsItBackInASecondRun()
        {
            const string scene = "{ 'objects': [ { 'name': 'Ground', 'components': [ ] } ] }";
            SceneRun first = new SceneRun().Scene("Save", scene).Start("Save").Frames(1);
            string data = Application.DataFolder;
            var writer = new SteamStorageManager();
            writer.Initialize();
            Assert.Equal(InitializationState.Initialized, writer.GetState());
            byte[] missing = new byte[] { 1 };
            writer.Read("Other", s => missing = s == null ? null : new byte[0]);
            Assert.Null(missing);
            writer.Write("SaveFile", new MemoryStream(new byte[] { 7, 8, 9 }));
            for (int i = 0; i < 100 && writer.GetState() == InitializationState.Initialized && !File.Exists(Path.Combine(Application.persistentDataPath, "SteamRemoteStorage", "SaveFile.dat")); i++)
            {
                Thread.Sleep(10);
            }
            first.Frames(2);

            SceneRun second = new SceneRun();
            Application.DataFolder = data;
            second.Scene("Save", scene).Start("Save").Frames(1);
            var reader = new SteamStorageManager();
            reader.Initialize();
            byte[] read = null;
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
            var level = new LevelProgressionRecord { HighScore = 1200, BestTime = 61.5f, LevelComplete = true, New = false };
            level.CollectItem("key_2");
            level.SetValue("deaths", 3);
            string path = JSONPersistenceRecord.ConvertToSavePath("Level1.json");
            GameDB.SaveJSONWithPath(Serialization.SerializeObject(level), path);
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
            Assert.Null(damaged);
        }
    }
}
