/*
 * Lets a GameObject veto itself through an overridable check: an object with no ValidateInMode
 * counts as valid, and a null object as invalid.
 */
using UnityEngine;


public abstract class ValidateInMode : MonoBehaviour
{
    public virtual bool GetIsValid()
    {
        return true;
    }

    public static bool CheckObjectIsValid(GameObject go)
    {
        if (go == null)
            return false;
        var valid = go.GetComponent<ValidateInMode>();
        return (valid == null || valid.GetIsValid());
    }
}
