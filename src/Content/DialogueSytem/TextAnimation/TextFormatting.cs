/*
 * Turns dialogue text containing bracketed keywords such as "[shout]" into rich text and builds a
 * list of effects that describe where each keyword's replacement starts. The replacement is made
 * of tags and localised words. Per-keyword data is combined across every TextFormatRules asset in
 * the list. Tags and animations are concatenated, emotion is the first non-default value, and
 * rollout speeds are multiplied. EvaluateFormatting rewrites the string in place while it scans,
 * so its index arithmetic depends on those lookups. RemoveTags strips angle-bracket tags
 * afterwards to recover plain text.
 */
using Melbetix.SuperLucky.Gameplay.Npc;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
    [CreateAssetMenu]
	public class TextFormatting : ScriptableObject
    {
        public static string Punctuations = ".,;:!?";
        public const char   RuleStartChar = '[';
        public const char   RuleEndChar   = ']';
        public const char   HtmlStartChar = '<';
        public const char   HtmlEndChar   = '>';

        [Header("Text Formatting Rules")]
        public List<TextFormatRules>   TextFormatRules = new List<TextFormatRules>();


        public string GetBeginFormattingTags(string keyword)
        {
            string result = string.Empty;
            foreach (var r in TextFormatRules)
            {
                result += r.GetBeginFormattingTags(keyword);
            }

            return result;
        }

        public string GetEndFormattingTags(string keyword)
        {
            string result = string.Empty;
            foreach (var r in TextFormatRules)
            {
                result += r.GetEndFormattingTags(keyword);
            }

            return result;
        }

        /// <summary>
        /// Assets are visited in list order, and within each asset rules are visited in order, so
        /// the result keeps that ordering and can contain nulls.
        /// </summary>
        public List<TextAnimation> GetAnimations(string keyword)
        {
            List<TextAnimation> animations = new List<TextAnimation>();
            foreach (var r in TextFormatRules)
            {
                foreach (var a in r.GetAnimations(keyword))
                {
                    animations.Add(a);
                }
            }

            return animations;
        }

        /// <summary>
        /// Skips assets whose matching rule leaves emotion at Default, so a later asset can still
        /// supply one.
        /// </summary>
        public VoiceProfile.Emotion GetEmotion(string keyword)
        {
            foreach (var r in TextFormatRules)
            {
                if (r.DoesRuleExist(keyword))
                {
                    VoiceProfile.Emotion emotion = r.GetEmotion(keyword);
                    if (emotion != VoiceProfile.Emotion.Default)
                        return emotion;
                }
            }

            return VoiceProfile.Emotion.Default;
        }

        /// <summary>
        /// Each asset contributes only its first matching rule. Speeds 2.0 and 0.5 from two assets
        /// give 1.0, and no match anywhere gives 1.0.
        /// </summary>
        public float GetRolloutSpeed(string keyword)
        {
            float speed = 1.0f;
            foreach (var r in TextFormatRules)
            {
                if (r.DoesRuleExist(keyword))
                {
                    speed *= r.GetRolloutSpeed(keyword);
                }
            }

            return speed;
        }

        public bool DoesRuleExist(string keyword)
        {
            foreach (var r in TextFormatRules)
            {
                if (r.DoesRuleExist(keyword))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Brackets and keyword are removed. If the keyword has a translation, it is replaced by
        /// beginTag + translation + endTag, the translation absorbs any punctuation right after the
        /// bracket, and a TextEffect is added. Otherwise only the empty tag pair is left. For
        /// example, "Hi [shout]!" with tags "&lt;b&gt;"/"&lt;/b&gt;", translation "HEY" and
        /// beginTagCharacterCount 0 gives "Hi &lt;b&gt;HEY!&lt;/b&gt;" and an effect ("HEY!", start
        /// 3).
        /// </summary>
        public static string EvaluateFormatting(string inputString, int beginTagCharacterCount, TextFormatting formatting, out List<TextEffect> textEffects)
        {
            textEffects = new List<TextEffect>();

            // textEffects is already assigned here, so callers get an empty list rather than null
            // on early return.
            if (string.IsNullOrEmpty(inputString) || formatting == null)
                return inputString;

            string          localString = inputString;
            string          keywordString = string.Empty;
            string          buildUp = string.Empty;
            // Counts tag characters that are not in the visible text; it starts at the caller's
            // prefix length and grows by every tag pair inserted, and is subtracted from effect
            // start positions.
            int             insertIndex = beginTagCharacterCount;
            bool            isInParentheses = false;
            // Counts characters from '<' through '>' met while scanning the input itself; inserted
            // tags are skipped by the index jump below and are covered by insertIndex instead.
            int             numFormatCharacters = 0;
            bool            isWithinHtmlTag = false;

            for (int i = 0; i < localString.Length; ++i)
            {
                char    input = localString[i];
                bool    isLastChar = i == localString.Length - 1;

                if (input == '<')
                {
                    isWithinHtmlTag = true;
                }

                if (isWithinHtmlTag)
                {
                    numFormatCharacters++; 
                }

                if (input == '>')
                {
                    isWithinHtmlTag = false;
                }

                if (input == RuleEndChar && isInParentheses)
                {
                    isInParentheses = false;

                    List<TextAnimation> animations = new List<TextAnimation>();
                    var emotion             = VoiceProfile.Emotion.Default;
                    var rolloutSpeed        = 1.0f;
                    var endTag              = formatting.GetEndFormattingTags(keywordString);
                    var beginTag            = formatting.GetBeginFormattingTags(keywordString);

                    // The closing bracket is swapped for the end tag first, so the keyword still
                    // sits directly before i and can be cut out by stepping back its length.
                    localString = localString.Remove(i, 1);
                    localString = localString.Insert(i, endTag);

                    i -= keywordString.Length;
                    localString = localString.Remove(i, keywordString.Length);

                    string localised;
                    // The raw keyword text is used as the localisation term; rule lookups use the
                    // same text.
                    bool containsLocTag = I2.Loc.LocalizationManager.TryGetTermTranslation(keywordString, out localised);

                    if (containsLocTag && !string.IsNullOrEmpty(localised))
                    {
                        int keyEnd = (i + endTag.Length);
                        // Punctuation glued to the keyword moves inside the tags, so "[shout]!"
                        // animates "HEY!" rather than leaving "!" outside.
                        while (keyEnd < localString.Length && Punctuations.Contains(localString[keyEnd].ToString()))
                        {
                            char c = localString[keyEnd];
                            localString = localString.Remove(keyEnd, 1);
                            localised += c;
                        }
                        localString = localString.Insert(i, localised);
                        animations  = formatting.GetAnimations(keywordString);
                        emotion     = formatting.GetEmotion(keywordString);
                        rolloutSpeed = formatting.GetRolloutSpeed(keywordString);
                        // Start index is the position in visible text: the string index minus
                        // inserted tag length, the caller's prefix and tag characters already
                        // scanned.
                        textEffects.Add(new TextEffect(localised, i - insertIndex - numFormatCharacters, emotion, rolloutSpeed, animations));
                    }

                    localString = localString.Insert(i, beginTag);
                    // Together with the decrement and the translation length added below, this
                    // leaves i on the last character of the end tag, so the loop's ++i resumes
                    // just after the rewritten span.
                    i          += beginTag.Length + endTag.Length;
                    insertIndex += beginTag.Length + endTag.Length;

                    i--; //Since the next evaluation will mark the beginning of the animated string
                    if (containsLocTag && !string.IsNullOrEmpty(localised))
                    {
                        i += localised.Length;
                    }
                    keywordString = string.Empty;
                }
                else
                {
                    // buildUp is reset at whitespace or the final character and is only
                    // accumulated, never read, in this method.
                    if ((isLastChar || char.IsWhiteSpace(input)) && !isInParentheses)
                    {
                        buildUp = string.Empty;
                    }

                    if (isInParentheses)
                    {
                        keywordString += input;
                    }
                    else
                    {
                        if (!char.IsWhiteSpace(input))
                        {
                            buildUp += input;
                        }
                    }

                    bool isValidBeginRule = input == RuleStartChar && !isInParentheses;

                    if (isValidBeginRule)
                    {
                        isInParentheses = true;

                        // The '[' was added to buildUp just above but never to keywordString,
                        // since isInParentheses was still false when the character was processed.
                        localString = localString.Remove(i, 1);
                        i--; //When we remove a character, we need to backtrack by 1, otherwise we'll miss a tag initially

                    }
                }
            }

            return localString;
        }

        /// <summary>
        /// Deletes every character from '&lt;' through the next '&gt;' inclusive, so
        /// "a&lt;b&gt;c&lt;/b&gt;" becomes "ac"; an unclosed '&lt;' removes the rest of the string.
        /// </summary>
        public static string RemoveTags(string stringWithTags)
        {
            string localString = stringWithTags;
            bool isWithinHtmlTag = false;

            for (int i = 0; i < localString.Length; ++i)
            {
                char input = localString[i];
                if (input == HtmlStartChar || isWithinHtmlTag)
                {
                    isWithinHtmlTag = true;

                    if (input == HtmlEndChar)
                    {
                        isWithinHtmlTag = false;
                    }

                    localString = localString.Remove(i, 1);
                    i--;
                }
            }

            return localString;
        }
	}
}
