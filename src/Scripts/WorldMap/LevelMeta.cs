/*
 * ScriptableObject holding a level's metadata: its type, LevelInfo, time-trial settings, supported
 * modes, presents, download requirement and front-end sprite. The static loaders read these assets
 * from Resources under LevelMetaFolder. They load either one asset by scene name or every asset in
 * a subfolder, and log an error when nothing comes back.
 */
using Melbetix.SuperLucky.DownloadableContent;
using Melbetix.SuperLucky.Ui;
using Melbetix.Unity.Debug;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.WorldMap
{
    [CreateAssetMenu(fileName = "LevelMeta", menuName = "Level Meta Asset", order = 1)]
    public class LevelMeta : ScriptableObject
    {
        public const string LevelMetaFolder    = "Prefabs/LevelMeta/";
        public const string HadPresentPrefix   = "had_book_";

        public Melbetix.SuperLucky.Config.LevelSettings.LevelType levelType;

        public LevelInfo LevelInfo;

        public bool SupportsTimeTrial;
        public TimeTrialInfo TimeInfo;
        public List<string> Modes = new List<string>();
        public List<string> Presents = new List<string>();

        public DownloadableContentStateManager.DlcPackageId DlcRequirement;

        public Sprite FrontEndSprite;

        public bool HasMode(string mode)
        {
            if (string.IsNullOrEmpty(mode))
                return false;

            // "normal" counts as supported by every level whether or not it is in Modes. Other
            // modes are compared ignoring case.
            if (string.Equals(mode, "normal", StringComparison.OrdinalIgnoreCase))
                return true;

            for (int i = 0; i < Modes.Count; i++)
            {
                if( string.Equals( Modes[i], mode, StringComparison.OrdinalIgnoreCase ) )
                    return true;
            }

            return false;
        }

        public static LevelMeta Load(string sceneName)
        {
            // The asset must sit at the scene name under LevelMetaFolder, so scene "x" loads from
            // "Prefabs/LevelMeta/x".
            var levelMeta = Resources.Load<LevelMeta>(LevelMetaFolder + sceneName);
            if (levelMeta == null)
            {
                DebugMelbetix.LogError("No level meta object for " + sceneName);
                return null;
            }
            return levelMeta;
        }

        public static LevelMeta[] LoadAllInSubDirectory(string subDirectory)
        {
            // A region's level assets live under LevelMetaFolder followed by the subdirectory
            // name.
            var directory = Resources.LoadAll<LevelMeta>(LevelMetaFolder + subDirectory);
            if (directory == null)
            {
                DebugMelbetix.LogError("No level meta for subdirectory " + subDirectory);
                return null;
            }
            return directory;
        }
    }
}
