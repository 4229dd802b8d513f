/*
 * Relays Unity pre-cull callbacks as events on GlobalEvents.Node. Every pre-cull sends
 * CameraPreCullEvent. The first pre-cull in each frame sends RequestCameraReorientEvent and then
 * FirstCameraPreCullEvent before that.
 */
using UnityEngine;
using Melbetix.Unity.Events;

public class FirstCameraPreCullEvent
{
    public FirstCameraPreCullEvent(Camera activeCamera)
    {
        ActiveCamera = activeCamera;
    }

    public Camera ActiveCamera { get; private set; }
}

public class CameraPreCullEvent
{
    public CameraPreCullEvent(Camera activeCamera)
    {
        ActiveCamera = activeCamera;
    }

    public Camera ActiveCamera { get; private set; }
}

public class RequestCameraReorientEvent
{

}

public class GlobalCameraEvents : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by all instances; it records which frame has already sent its
    /// first-camera events.
    /// </summary>
    private static int _lastFrame;

    private void OnPreCull()
    {
        if(Time.frameCount != _lastFrame)
        {
            _lastFrame = Time.frameCount;
            GlobalEvents.Node.SendEvent(new RequestCameraReorientEvent());
            GlobalEvents.Node.SendEvent(new FirstCameraPreCullEvent(GetComponent<Camera>()));
        }

        GlobalEvents.Node.SendEvent(new CameraPreCullEvent(GetComponent<Camera>()));
    }
}
