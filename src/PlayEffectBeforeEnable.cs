using System.Collections;
using UnityEngine;

// For an object kept inactive until its turn: DoTheThing plays Effect where it stands, then enables it after Delay.
public class PlayEffectBeforeEnable : MonoBehaviour
{
    public string Effect;
    public float Delay = 0.5f;

    private class Runner : MonoBehaviour
    {
    }

    public void DoTheThing()
    {
        if (!string.IsNullOrEmpty(Effect))
            EffectUtil.PlayEffect(this, Effect, false);
        if (Delay <= 0f)
        {
            gameObject.SetActive(true);
            return;
        }
        var runner = new GameObject("PlayEffectBeforeEnable").AddComponent<Runner>();
        runner.StartCoroutine(EnableLater(runner.gameObject));
    }

    private IEnumerator EnableLater(GameObject runner)
    {
        yield return new WaitForSeconds(Delay);
        if (this != null)
            gameObject.SetActive(true);
        Destroy(runner);
    }
}
