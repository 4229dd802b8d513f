using System;
using UnityEngine;

// A serialized reference to the object carrying a UniqueTag of this name.
[Serializable]
public class UniqueTagField
{
    public string Tag;

    public Transform TaggedTransform
    {
        get { return UniqueTag.GetTransform(Tag); }
    }
}
