using System.Collections;
using UnityEngine;

// Put on an object that starts hidden: DoTheThing plays the effect where it stands, then shows the object once the
// effect has had Delay seconds (its own object is inactive, so a short-lived helper object runs the wait).
public class PlayEffectBeforeEnable : MonoBehaviour
{
    public string Effect;
    public float Delay = 0.5f;

    public void DoTheThing()
    {
        EffectUtil.PlayEffect(this, Effect, false);
        if (Delay <= 0f)
        {
            gameObject.SetActive(true);
            return;
        }
        var runner = new GameObject(name + " (before enable)").AddComponent<PlayEffectBeforeEnable>();
        runner.StartCoroutine(EnableAfterDelay(runner.gameObject));
    }

    private IEnumerator EnableAfterDelay(GameObject runner)
    {
        yield return new WaitForSeconds(Delay);
        if (this != null)
        {
            gameObject.SetActive(true);
        }
        Destroy(runner);
    }
}
