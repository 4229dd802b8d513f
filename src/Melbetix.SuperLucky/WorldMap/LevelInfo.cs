/*
 * Serializable description of one level: its scene, presentation assets, text, requirements and
 * flags. Costly values are computed on first read and then cached. The two art textures load
 * through ResourceLoader and the display name comes from the localization manager. The shimmer and
 * special totals sum CoinTally counts over the level's own scene and its linked scenes.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Achievements;
using Melbetix.Unity.Storage;
using UnityEngine;

namespace Melbetix.SuperLucky.WorldMap
{
    [Serializable]
    public class LevelInfo
    {
        public string LocalizationKey;
        public string Scene;
        public Material MenuPreviewMaterial;
        public Material MenuPreviewTitleMaterial;
        public string Preview;
        public string LockedText;
        public string UnlockedText;
        public int Keys;
        public int NumberOfShamrocksInLevel;
        public string Art;
        public string RightPageArt;
        /// <summary>
        /// Returns true regardless of Keys.
        /// </summary>
        public bool HasSingleKey { get { return true; } }
        private Texture _artAsset;
        /// <summary>
        /// Set before loading, so a missing texture (null result) is not retried on later reads.
        /// </summary>
        private bool    _triedForArtAsset;
        public Texture  ArtAsset
        {
            get
            {
                if (!_triedForArtAsset)
                {
                    _triedForArtAsset = true;
                    _artAsset = ResourceLoader.Load(Art) as Texture;
                }
                return _artAsset;
            }
        }
        private Texture _artAssetRight;
        /// <summary>
        /// Same one-shot loading as the left-page art, applied to RightPageArt.
        /// </summary>
        private bool    _triedForArtAssetRight;
        public Texture  ArtAssetRight
        {
            get
            {
                if (!_triedForArtAssetRight)
                {
                    _triedForArtAssetRight = true;
                    _artAssetRight = ResourceLoader.Load(RightPageArt) as Texture;
                }
                return _artAssetRight;
            }
        }

        public bool     IsMain;
        public bool     IsBoss;
        public bool     IsStory;
        public bool     IsGate;

        public int      ShamrockCountRequirement;

        public string   SectionEnd;
        public string   GateText;
        public string   Subtitle;
        public AchievementTable.Achievements    AchievementToUnlockOnCompletion;

        private string  _localizedName;

        public List<string>     StoryText = new List<string>();

        public List<string>     LinkedScenes = new List<string>();

        public string           GetLocalizedName()
        {
            // An empty cached name counts as unset, so the lookup repeats on each call until a
            // non-empty name is stored.
            if (string.IsNullOrEmpty(_localizedName))
            {
                if (!I2.Loc.LocalizationManager.TryGetTermTranslation(LocalizationKey, out _localizedName))
                {
                    // Falling back to the key itself keeps the name non-empty whenever a key is
                    // set.
                    _localizedName = LocalizationKey;
                }
            }

            return _localizedName;
        }

        /// <summary>
        /// -1 marks the total as not yet computed. Once set it is never refreshed, so later changes
        /// to Scene or LinkedScenes are not seen.
        /// </summary>
        private int _maximumShimmers = -1;
        public int MaximumShimmers
        {
            get
            {
                if (_maximumShimmers < 0)
                    CalculateMaximumShimmers();

                return _maximumShimmers;
            }
        }

        private void            CalculateMaximumShimmers()
        {
            var coinTally = CoinTally.Instance;
            // Example: 30 coins in Scene plus linked scenes with 10 and 5 coins gives 45.
            _maximumShimmers = coinTally.GetCoinsForScene( Scene );
            for( int i = 0; i < LinkedScenes.Count; i++ )
                _maximumShimmers += coinTally.GetCoinsForScene( LinkedScenes[i] );
        }

        private int _maximumSpecials = -1;
        public int MaximumSpecials
        {
            get
            {
                if (_maximumSpecials < 0)
                    CalculateMaximumSpecials();

                return _maximumSpecials;
            }
        }

        /// <summary>
        /// Same summing as the shimmer total, using special-coin counts and the same -1 sentinel.
        /// </summary>
        private void            CalculateMaximumSpecials()
        {
            var coinTally = CoinTally.Instance;
            _maximumSpecials = coinTally.GetSpecialCoinsForScene(Scene);
            for (int i = 0; i < LinkedScenes.Count; i++)
                _maximumSpecials += coinTally.GetSpecialCoinsForScene(LinkedScenes[i]);
        }
    }
}
