/*
 * Holds an editable list of keyword rules, each pairing a keyword with rich-text tags, a rollout
 * speed, a voice emotion and an optional text animation. Every lookup is a linear scan of Rules.
 * The tag and animation getters gather every rule whose keyword matches. The emotion and speed
 * getters stop at the first match and fall back to Default and 1.0.
 */
using Melbetix.SuperLucky.Gameplay.Npc;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
    [System.Serializable]
    [CreateAssetMenu]
    public class TextFormatRules : ScriptableObject
	{
        [System.Serializable]
		public struct Rule
		{
			/// <summary>
			/// Key matched against the word written inside square brackets in dialogue text.
			/// </summary>
			public string           Keyword;
			public string           BeginTag;
			public string           EndTag;
            public float            RolloutSpeed;
            public VoiceProfile.Emotion Emotion;
			public TextAnimation           TextAnimation;

			/// <summary>
			/// Optional arguments give neutral values: speed 1.0, Default emotion and no animation.
			/// </summary>
			public Rule(string keyword, string begin, string end, float rolloutSpeed = 1.0f, VoiceProfile.Emotion emotion = VoiceProfile.Emotion.Default, TextAnimation textAnimation = null)
			{
				Keyword        = keyword;
				BeginTag       = begin;
				EndTag         = end;
                RolloutSpeed   = rolloutSpeed;
                Emotion        = emotion;
				TextAnimation  = textAnimation;
			}
		}

		public List<Rule> Rules = new List<Rule>();

        /// <summary>
        /// Matches ignoring case, while the getters below compare with case-sensitive
        /// current-culture equality, so a keyword differing only in case passes this check but gets
        /// only fallback values from them.
        /// </summary>
        public bool DoesRuleExist(string keyword)
        {
            foreach (var r in this.Rules)
            {
                if (string.Equals(r.Keyword, keyword, System.StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

		/// <summary>
		/// Concatenates the begin tags of all matching rules in list order; two "shout" rules with
		/// "&lt;b&gt;" and "&lt;i&gt;" give "&lt;b&gt;&lt;i&gt;", and no match gives an empty
		/// string.
		/// </summary>
		public string GetBeginFormattingTags(string keyword)
		{
			string result = string.Empty;
			foreach (var r in this.Rules)
			{
                if (string.Equals(r.Keyword, keyword, System.StringComparison.CurrentCulture))
				    result += r.BeginTag;
			}

			return result;
		}

		/// <summary>
		/// Appends end tags in the same list order as the begin tags, not reversed, so the example
		/// above gives "&lt;/b&gt;&lt;/i&gt;".
		/// </summary>
		public string GetEndFormattingTags(string keyword)
        {
            string result = string.Empty;
            foreach (var r in this.Rules)
            {
                if (string.Equals(r.Keyword, keyword, System.StringComparison.CurrentCulture))
				    result += r.EndTag;
            }

            return result;
        }

        /// <summary>
        /// Adds one entry per matching rule, including a null when that rule has no animation.
        /// </summary>
        public List<TextAnimation> GetAnimations(string keyword)
        {
            List<TextAnimation> animations = new List<TextAnimation>();
            foreach (var r in this.Rules)
            {
                if (string.Equals(r.Keyword, keyword, System.StringComparison.CurrentCulture))
                    animations.Add(r.TextAnimation);
            }

            return animations;
        }

        /// <summary>
        /// The first matching rule wins even when its emotion is Default, so later rules with the
        /// same keyword are never consulted here.
        /// </summary>
        public VoiceProfile.Emotion GetEmotion(string keyword)
        {
            foreach (var r in this.Rules)
            {
                if (string.Equals(r.Keyword, keyword, System.StringComparison.CurrentCulture))
                    return r.Emotion;
            }

            return VoiceProfile.Emotion.Default;
        }

        public float GetRolloutSpeed(string keyword)
        {
            foreach (var r in this.Rules)
            {
                if (string.Equals(r.Keyword, keyword, System.StringComparison.CurrentCulture))
                    return r.RolloutSpeed;
            }

            return 1.0f;
        }
	}
} 
