/*
 * Plays Curve once per enable as a vertical offset from the local position the object has on its
 * first animated frame, stopping at the curve's last key time.
 */
using UnityEngine;

public class OffsetByCurve : MonoBehaviour
{
    public AnimationCurve Curve;

    Vector3 _initialPosition;
    float _time;
    float _finalTime;
    int _enableCount;

    void Awake()
    {
        _finalTime = 0f;
    }

    void OnEnable()
    {
        _enableCount++;
        _time = 0f;
        // Recomputed on each enable, so re-enabling replays the curve; a missing or empty curve
        // gives 0, and then Update does nothing.
        _finalTime = FinalTime();
    }

    float FinalTime()
    {
        if (Curve == null || Curve.length == 0)
            return 0f;
        else
            return Curve.keys[Curve.length - 1].time;
    }

    void UpdatePosition(float t)
    {
        float y = Curve.Evaluate(t);
        Vector3 offset = new Vector3(0, y, 0);
        transform.localPosition = _initialPosition + offset;
    }

    void Update()
    {
        if (_time >= _finalTime)
            return;
        if (_time == 0f)
            _initialPosition = transform.localPosition;
        _time += Time.deltaTime;
        // Clamps the last step to the end. For example, a 1.5 s curve reached at 1.52 s is sampled
        // at 1.5, so the object settles on the final key's value.
        float sampleTime = Mathf.Min(_time, _finalTime);
        UpdatePosition(sampleTime);

        if (_time >= _finalTime)
            OnFinished();
    }

    void OnDisable()
    {
    }

    void OnFinished()
    {
    }
}
