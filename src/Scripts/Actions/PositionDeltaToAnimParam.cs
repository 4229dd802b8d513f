/*
 * Drives an animator float from the object's sideways movement. Each frame, the change in x picks
 * a goal of 1, -1 or 0, and the value eases toward that goal.
 */
using UnityEngine;

public class PositionDeltaToAnimParam : MonoBehaviour
{
    public Animator animator;
    public string paramName;
    public float lerpSpeed = 0.1f;
    Vector3 previousPosition;
    float paramValue = 0.0f;
    float paramGoal = 0.0f;

    void Start()
    {
        previousPosition = transform.position;
        paramValue = 0.0f;
        paramGoal = 0.0f;
    }

    void Update()
    {
        Vector3 currentPosition = transform.position;
        // This is a per-frame delta, not a per-second speed: moving 0.02 units right in one frame
        // exceeds the 0.01 threshold and sets the goal to 1.
        Vector3 velocity = currentPosition - previousPosition;
        float threshold = 0.01f;

        if (velocity.x > threshold)
            paramGoal = 1;
        else if (velocity.x < -threshold)
            paramGoal = -1;
        else
            paramGoal = 0;

        // Smoothly transition towards the goal
        if (Mathf.Abs(paramValue - paramGoal) > threshold)
        {
            paramValue = Mathf.Lerp(paramValue, paramGoal, lerpSpeed * Time.deltaTime);
        }
        else
        {
            // Snapping once within the threshold lets the value settle exactly on the goal.
            paramValue = paramGoal;
        }

        animator.SetFloat(paramName, paramValue);
        previousPosition = transform.position;
    }
}
