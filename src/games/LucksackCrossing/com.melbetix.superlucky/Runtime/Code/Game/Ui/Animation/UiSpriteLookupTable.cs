/*
 * Maps string keys to sprites set in the inspector and serves them through a static lookup on the
 * most recently awakened instance. Awake builds the dictionary from the serialized pairs.
 * GetSprite returns null before any instance has awoken, and for empty or unknown keys.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melbetix.SuperLucky.Ui
{
  public class UiSpriteLookupTable : MonoBehaviour
  {
    [System.Serializable]
    private class SpritePair
    {
      [SerializeField]
      private string _key;
      [SerializeField]
      private Sprite _sprite;

      public string Key { get { return _key; } }
      public Sprite Sprite { get { return _sprite; } }
    }

    private static UiSpriteLookupTable _instance;

    [SerializeField]
    private List<SpritePair> _sprites = new List<SpritePair>();

    private Dictionary<string, Sprite> _spritesByKey = new Dictionary<string, Sprite>();

    private Sprite GetSpriteInternal(string key)
    {
      if (string.IsNullOrEmpty(key))
      {
        return null;
      }

      _spritesByKey.TryGetValue(key, out Sprite result);
      return result;
    }

    public static Sprite GetSprite(string key)
    {
      if (_instance == null)
      {
        return null;
      }

      return _instance.GetSpriteInternal(key);
    }

    private void Awake()
    {
      _instance = this;

      for (int i = 0; i < _sprites.Count; ++i)
      {
        SpritePair pair = _sprites[i];
        if (string.IsNullOrEmpty(pair.Key))
        {
          continue;
        }

        // Pairs with an empty key are skipped, and a repeated key keeps the sprite of the last
        // pair that has it.
        _spritesByKey[pair.Key] = pair.Sprite;
      }
    }
  }
}
