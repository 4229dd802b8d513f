/*
 * Keeps this component registered in MappedTransformDictionary under its group name over its
 * enabled lifetime.
 */
using UnityEngine;
using Melbetix.Unity.Debug;

// this class adds itself to the mapped transform dictionary under the groupName
public class MappedTransform : MonoBehaviour
{
    [SerializeField]
    private string _groupName = "default_group";

    public string GroupName
    {
        get
        {
            return _groupName;
        }
        set
        {
            // Removal runs while the old name is still set, and the add runs only after the new
            // name is stored; assigning the same name does nothing.
            if (_groupName != value)
            {
                MappedTransformDictionary.RemoveTransform(this);
                _groupName = value;
                MappedTransformDictionary.AddTransform(this);
            }
        }
    }

    // Use this for initialization
    void Awake()
    {
        // Unity runs Awake and then OnEnable on first activation, so AddTransform is called twice
        // here; on destruction OnDisable and then OnDestroy both call RemoveTransform.
        MappedTransformDictionary.AddTransform(this);
    }
    void OnEnable()
    {
        MappedTransformDictionary.AddTransform(this);
    }

    void OnDisable()
    {
        MappedTransformDictionary.RemoveTransform(this);
    }
    void OnDestroy()
    {
        MappedTransformDictionary.RemoveTransform(this);
    }
}
