/*
 * Describes a run of dialogue text that starts at a character index, with its animations, emotion
 * and rollout speed, and finds which run covers a given character.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Npc;

namespace Melbetix.SuperLucky.DialogueSystem
{
    public struct TextEffect
    {
        public string                TextToEffect;
        public int                   StartIndex;
        public List<TextAnimation>   TextAnimations;
        public VoiceProfile.Emotion  Emotion;
        public float                 RolloutSpeed;

        public TextEffect(string textToEffect, int startIndex, VoiceProfile.Emotion emotion, float rolloutSpeed, List<TextAnimation> textAnimations)
        {
            TextToEffect    = textToEffect;
            StartIndex      = startIndex;
            TextAnimations  = textAnimations;
            Emotion         = emotion;
            RolloutSpeed    = rolloutSpeed;
        }

        //Checks to see if there is a text effect at the given index
        public static bool GetTextEffectAt(int charIndex, List<TextEffect> textEffects, out TextEffect outEffect)
        {
            outEffect = new TextEffect();

            foreach (var effect in textEffects)
            {
                // The range is half-open: StartIndex 5 with "hello" covers indexes 5 to 9, so 10
                // misses. When runs overlap, the earliest in the list wins. On a miss, outEffect
                // stays a default struct with null text and list.
                if (effect.StartIndex <= charIndex &&
                    effect.StartIndex + effect.TextToEffect.Length > charIndex)
                {
                    outEffect = effect;
                    return true;
                }
            }

            return false;
        }
    }
}
