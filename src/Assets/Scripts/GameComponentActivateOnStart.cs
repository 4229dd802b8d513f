using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//-- This script with deactivate the Game Object it's attached to until after the first frame Awake (which is basically the first 2-3 frames)

public class DeactivateAndReorientOnStart : MonoBehaviour
{

    void Awake()
    {
        StaticCoroutine.Do(StartRoutine());
    }

    void OnEnable()
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    IEnumerator StartRoutine()
    {
        gameObject.SetActive(false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        gameObject.SetActive(true);
    }
}
