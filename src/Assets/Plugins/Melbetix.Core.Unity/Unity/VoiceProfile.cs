/*
 * Maps emotions to sound event name strings through a list of pairs edited on a ScriptableObject
 * asset. Lookup falls back to the Default entry and logs when entries are missing.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc
{
  using UnityEngine;
  using System.Collections.Generic;
  using Melbetix.Unity.Debug;

  [CreateAssetMenu]
  public class VoiceProfile : ScriptableObject
  {
    public enum Emotion
    {
      Default,
      Greet,
      Happy,
      Sad,
      Mad,
    }

    [System.Serializable]
    private class EmotionSoundMapping
    {
      public Emotion _emotion;
      public string _soundEvent;
    }

    [SerializeField]
    private List<EmotionSoundMapping> _emotionSoundMappings = new List<EmotionSoundMapping>();

    /// <summary>
    /// Returns the event of the first entry for emotion. With no match it logs and returns the last
    /// Default entry's event, or null if there is none.
    /// </summary>
    public string GetEventNameForEmotion(Emotion emotion)
    {
      string defaultSound = null;
      string soundForEmotion = null;
      // The break ends the scan at the first match, so defaultSound holds only Default entries at
      // or before it. When emotion is Default, both values come from that same entry.
      for ( int i = 0; i < _emotionSoundMappings.Count; i++ )
      {
        EmotionSoundMapping sound = _emotionSoundMappings[i];
        Emotion testEmotion = sound._emotion;
        if ( testEmotion == Emotion.Default )
        {
          defaultSound = sound._soundEvent;
        }
        if ( _emotionSoundMappings[i]._emotion == emotion )
        {
          soundForEmotion = _emotionSoundMappings[i]._soundEvent;
          break;
        }
      }

      if ( soundForEmotion == null )
      {
        DebugMelbetix.LogError( "Profile is missing a matching event for emotion " + emotion.ToString() );
        soundForEmotion = defaultSound;
      }

      if ( defaultSound == null )
      {
        DebugMelbetix.LogError( "Profile is missing a default event" );
      }

      return soundForEmotion;
    }


  }
}
