/*
 * Drives a world-space fill bar whose horizontal scale is the fill fraction, and turns it to face
 * the camera every frame. AnimateToPercentage starts one coroutine per call, which moves the fill
 * toward a target in fixed 1/60 s steps. Targets above 1 wrap: the bar fills to full and restarts
 * from empty once for each whole unit. The bar that woke last is exposed as Instance.
 */
using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Camera;
using TMPro;

namespace Melbetix.SuperLucky.Ui
{
  public class UiProgressBar : MonoBehaviour
  {
    /// <summary>
    /// Set in Awake, so the latest bar to wake replaces any earlier one.
    /// </summary>
    public static UiProgressBar Instance { get; private set; }

    private const float FRAME_TIME = 1f / 60f;

    public GameObject Visuals;

    /// <summary>
    /// 0 to 1
    /// </summary>
    public float Percentage
    {
      get { return _fillBarTransform.localScale.x; }
      set { _fillBarTransform.localScale = new Vector3(value, 1, 1); }
    }
    [SerializeField]
    private RectTransform _fillBarTransform = null;

    [SerializeField]
    private TextMeshPro _text = null;
    public string Text
    {
      get { return _text.text; }
      set { _text.text = value; }
    }

    [SerializeField]
    private float _waitOnFull = 0.5f;

    public void AnimateToPercentage(float percentage, float animationTime = 0, System.Action<bool> statusCallback = null)
    {
      StartCoroutine(DoSequence(percentage, animationTime, statusCallback));
    }
    private IEnumerator DoSequence(float desiredPercentage, float animationTime, System.Action<bool> statusCallback)
    {
      // The rate comes from the distance to the unwrapped target. Example: going from 0.5 to 2.3
      // over 3 s gives 1.8 / 3 = 0.6 per second, or 0.01 per step. With no animation time the rate
      // is 1 per second, and a zero distance reports done at once.
      float totalPercentageChange = Mathf.Abs(desiredPercentage - Percentage);
      if (totalPercentageChange == 0)
      {
        if (statusCallback != null)
          statusCallback(true);
        yield break;
      }
      float percentFilledPerSecond = 1f;
      if (animationTime > 0)
      {
        percentFilledPerSecond = totalPercentageChange / animationTime;
      }

      int iterationCount = 1;
      // Example: a target of 2.3 gives three passes, filling to 1, then 1, then 0.3. Each full
      // pass reports false and resets the bar to 0 before the next pass starts.
      if (desiredPercentage > 1)
      {
        iterationCount += (int)desiredPercentage;
        desiredPercentage -= (iterationCount - 1);
      }
      for (int iteration = 0; iteration < iterationCount; ++iteration)
      {
        bool lastIteration = iteration == iterationCount - 1;
        float currentDesiredPercentage = lastIteration ? desiredPercentage : 1;
        // The loop can test for exact equality because the final step snaps to the target.
        while (Percentage != currentDesiredPercentage)
        {
          float delta = currentDesiredPercentage - Percentage;
          float maxDelta = percentFilledPerSecond * FRAME_TIME;
          if (Mathf.Abs(delta) > maxDelta)
          {
            delta = Mathf.Sign(delta) * maxDelta;
            Percentage += delta;
          }
          else
          {
            Percentage = currentDesiredPercentage;
            break;
          }
          // Steps wait in scaled game time, so the animation halts while the time scale is 0.
          yield return new WaitForSeconds(FRAME_TIME);
        }
        if (!lastIteration)
        {
          if (statusCallback != null)
            statusCallback(false);
          Percentage = 0;
        }
      }
      if (statusCallback != null)
        statusCallback(true);
    }

    void Awake()
    {
      Instance = this;
    }
    [SerializeField]
    private bool _billboardToCamera = true;
    void Update()
    {
      // CameraManager.Instance must exist while billboarding is turned on.
      if (_billboardToCamera)
        transform.LookAt(CameraManager.Instance.transform.position, Vector3.up);
    }
  }
}
