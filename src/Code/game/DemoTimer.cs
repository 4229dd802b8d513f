/*
 * Ends a timed demo run. A coroutine started in Start waits DemoTimeInSeconds, runs the time-up
 * step, and waits FadeDelayInSeconds. It then fades the camera out over 1.5 seconds, waits
 * ExitDelayInSeconds and quits the application.
 */
using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Camera;

public class DemoTimer : MonoBehaviour
{
    public GameObject SpawnOnTimeUp;
    public float DemoTimeInSeconds = 120;
    public float ExitDelayInSeconds = 5;
    public float FadeDelayInSeconds = 10;
    public bool OnlyFadeOut = true;
    
    void Start()
    {
        StartCoroutine(DemoTimerCallback());
    }

    IEnumerator DemoTimerCallback()
    {
        // With the default values the fade starts 130 seconds after Start, and the quit follows 5
        // seconds later.
        yield return new WaitForSeconds(DemoTimeInSeconds);

        NotifyTimesUp();

        yield return new WaitForSeconds(FadeDelayInSeconds);

        HelperFunctions.FadeCamera(CameraMotor.eFadeDirection.Out, 1.50f);

        yield return new WaitForSeconds(ExitDelayInSeconds);

        Application.Quit();
    }

    void NotifyTimesUp()
    {
        // With OnlyFadeOut set (the default), the time-up step does nothing, and the demo just
        // fades and quits.
        if(!OnlyFadeOut)
        {
            if(SpawnOnTimeUp != null)
            {
                Instantiate(SpawnOnTimeUp, PlayerController.Instance.Position, Quaternion.identity);
            }

            PlayerController.Instance.Input.InputEnabled = false;

            Melbetix.Unity.Events.GlobalEvents.Node.SendStringEvent("e3hack_player_wave");
        }
    }
}
