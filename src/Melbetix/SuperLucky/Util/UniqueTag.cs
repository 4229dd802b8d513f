using System.Collections.Generic;
using UnityEngine;

// Names its object with a tag unique in the loaded scenes, so code can find it by that name.
public class UniqueTag : MonoBehaviour
{
    private static readonly Dictionary<string, UniqueTag> _tagged = new Dictionary<string, UniqueTag>();

    public string Tag;

    private void Awake()
    {
        if (!string.IsNullOrEmpty(Tag))
        {
            _tagged[Tag] = this;
        }
    }

    private void OnDestroy()
    {
        UniqueTag current;
        if (!string.IsNullOrEmpty(Tag) && _tagged.TryGetValue(Tag, out current) && current == this)
        {
            _tagged.Remove(Tag);
        }
    }

    public static GameObject GetObject(string tag)
    {
        UniqueTag found;
        return tag != null && _tagged.TryGetValue(tag, out found) && found != null ? found.gameObject : null;
    }

    public static Transform GetTransform(string tag)
    {
        GameObject go = GetObject(tag);
        return go != null ? go.transform : null;
    }
}
