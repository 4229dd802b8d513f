using Melbetix.SuperLucky.Camera;
using System.Collections;
using UnityEngine;

/**
 * When applied and the object comes into existence immediately
 * override the camera orientation and replace it with this one.
 * This is removed upon deletion.
 */
public class OrientCameraOnStart : MonoBehaviour
{
    Quaternion _oldOrientation;
    bool _hadOrientation = false;

    IEnumerator Start()
    {
        while (CameraMotor.Instance == null)
            yield return null;

        var camMotor = CameraMotor.Instance;
        _oldOrientation = camMotor.transform.rotation;
        _hadOrientation = true;
        camMotor.transform.rotation = this.transform.rotation;
    }

    void OnDestroy()
    {
        if (_hadOrientation)
        {
            var camMotor = CameraMotor.Instance;
            if (camMotor != null)
            {
                camMotor.transform.rotation = _oldOrientation;
            }
        }
    }
}
