/*
 * Hides its GameObject while another directional light exists, rechecking on each
 * BookSceneChangeEvent after Start registers the handler.
 */
using UnityEngine;
using static Melbetix.Unity.Events.GlobalEvents;

public class DisableIfOtherLightsArePresent : MonoBehaviour
{
    public DisableIfOtherLightsArePresent()
    {
    }

    private void Check()
    {
        bool lightsFound = false;
        var lights = GameObject.FindObjectsOfType<Light>();
        for (int i = 0; i < lights.Length; ++i)
        {
            var light = lights[i];
            // Only directional lights on a different GameObject count, so a light on this object
            // never hides it.
            if (light.gameObject != gameObject && light.type == LightType.Directional)
            {
                lightsFound = true;
                break;
            }
        }

        gameObject.SetActive(!lightsFound);
    }

    private void OnBookSceneChangeEvent(BookSceneChangeEvent e)
    {
        Check();
    }

    private void Start()
    {
        // No check runs here, so the object keeps its state until the first scene-change event.
        Node.RegisterEventHandler<BookSceneChangeEvent>(OnBookSceneChangeEvent);
    }
}
