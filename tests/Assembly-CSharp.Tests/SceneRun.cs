using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperLucky.Tests
{
    // Loads scene files with the player's own loader and frame loop, in-process, each run in a fresh folder.
    internal sealed class SceneRun
    {
        /// <summary>
        /// A new folder per run, never reused, so no run reads another's files unless a test points
        /// it there.
        /// </summary>
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "superlucky-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs share the engine's statics, which is why the assembly runs its tests one at a time;
        /// each construction resets them.
        /// </summary>
        internal SceneRun()
        {
            Directory.CreateDirectory(Folder);
            // Loaded before the reset and the lookups below, which find the game's types by name.
            Assembly.Load("Assembly-CSharp");
            Assembly.Load("Assembly-CSharp-firstpass");
            Engine.Reset();
            PlayerPrefs.Unload();
            // The engine seeds its random numbers from the clock; a test run seeds them the same each time.
            UnityEngine.Random.InitState(1);
            // Each run is a fresh start of the program: the game's static service registries and time modifiers start empty, and the
            // statics that outlive a level load (game, mode, time-trial flags, settings, unlock tracker, costumes) are not set yet.
            ClearStatic("Melbetix.Unity.Config.TypeRegistry", "Types");
            ClearStatic("Melbetix.SuperLucky.Global.GameConfiguration", "RegisteredServices");
            ClearStatic("TimeController", "_modifiers");
            // Steam lists no DLC until the run says one is there (the Steam stand-in keeps its list in statics).
            ClearStatic("Steamworks.SteamApps", "_dlcs");
            ClearStatic("Steamworks.SteamApps", "_installed");
            foreach (var (type, name) in new[] { ("Game", "_instance"), ("Game", "<ActiveMode>k__BackingField"), ("TimeTrialFlag", "<First>k__BackingField"),
                ("TimeTrialFlag", "<Last>k__BackingField"), ("TimeTrialFlag", "<Current>k__BackingField"), ("PersistentSettings", "_instance"),
                ("Melbetix.SuperLucky.UnlockTracking.UnlockTracker", "Instance"), ("Melbetix.SuperLucky.Player.PlayerCostumeManager", "_instance") })
            {
                Engine.FindType(type).GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, null);
            }
            // No checkpoint, death or level is known yet (the checkpoint manager's statics all start at their defaults).
            foreach (FieldInfo field in Engine.FindType("CheckpointManager").GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                // Constants cannot be set, and readonly statics are left as their type set them.
                if (!field.IsInitOnly && !field.IsLiteral)
                {
                    // Value types go back to their zero value, reference types to null.
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
            // Set last, so every run writes into its own folder. A test wanting an earlier run's
            // data sets DataFolder again after constructing.
            Application.DataFolder = Path.Combine(Folder, "data");
            Application.StreamingAssetsFolder = Path.Combine(Folder, "StreamingAssets");
        }

        static void ClearStatic(string type, string field)
        {
            // The field must hold a collection with a parameterless Clear; a null field throws
            // here.
            object collection = Engine.FindType(type).GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
            collection.GetType().GetMethod("Clear").Invoke(collection, null);
        }

        internal SceneRun Scene(string name, string json)
        {
            // Every single quote becomes a double quote, so the scene text can hold no apostrophe.
            File.WriteAllText(Path.Combine(Folder, name + ".json"), json.Replace('\'', '"'));
            return this;
        }

        // Writes a data file that the plug-in stand-ins read from the run's StreamingAssets (single quotes stand for double).
        internal SceneRun StreamingAsset(string name, string content)
        {
            string path = Path.Combine(Application.streamingAssetsPath, name);
            // A fresh run has no StreamingAssets folder until its first file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content.Replace('\'', '"'));
            return this;
        }

        internal SceneRun Start(string name)
        {
            SceneLoader.Start(Path.Combine(Folder, name + ".json"));
            return this;
        }

        internal SceneRun Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // One Step is one frame. Scene input is keyed to frame numbers, so the counts in
                // tests line up with it.
                Engine.Step();
            }
            return this;
        }

        // The end of a run, as the player ends it: OnApplicationQuit, then every object is destroyed.
        internal SceneRun Quit()
        {
            Engine.Quit();
            return this;
        }

        internal static GameObject Find(string name)
        {
            // Only live objects are searched, and the first of a name wins. Null means none, which
            // Get then throws on.
            return Engine.LiveObjects().FirstOrDefault(go => go.name == name);
        }

        internal static T Get<T>(string name) where T : Component
        {
            return Find(name).GetComponent<T>();
        }

        internal static bool Logged(string text)
        {
            // A substring match, so a short text matches any longer line that contains it.
            return Engine.Log.Any(line => line.Contains(text));
        }
    }
}
