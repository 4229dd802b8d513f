using UnityEngine;

/// <summary>
/// Moves a platform up and down, doesn't change the initial position of the platform.
/// </summary>
public class PlatformSineBobbing : LT.Platform
{
    public bool UseObjectRotation;
	public bool AddRandomOffset;

    public float NonRandomOffset;
	
    public Transform EffectAnchor;

    // Initial position of the platform
    private Vector3 _initialPosition;

    private float _timeOffset;

    // How high the platform will bob
    public float BobHeight = 1;

    // How long a single bob takes (seconds)
    public float Interval = 1;

    // Is the platform moving up?
    private bool _movingUp = true;

    public bool isAdditive = true;

    public string EffectOnMoveUp = string.Empty;
    public string EffectOnMoveDown = string.Empty;

    public float EffectMaximumDistanceToPlay = 30.0f;
	
	public void ResetInitialPosition()
    {
        _initialPosition = transform.localPosition;
    }

    protected override void Start()
    {
        // Call base class Start
        base.Start();
        ResetInitialPosition();
        
		if (AddRandomOffset)
		{
			_timeOffset = Random.value * Interval;
		} else
		{
			_timeOffset = NonRandomOffset * Interval;
		}
    }

    public Vector3 GetYOffset()
    {
        float rads = (SimTime * Interval + _timeOffset);
        var dir = UseObjectRotation ? transform.up : Vector3.up;
        return dir * Mathf.Sin(rads) * BobHeight;
    }

    protected override void Simulate(float deltaTime)
    {
        // Figure out next position
        float rads = (SimTime * Interval + _timeOffset);

        var dir = UseObjectRotation ? transform.up : Vector3.up;
                
        Vector3 targetPosition = _initialPosition + dir * Mathf.Sin(rads) * BobHeight;

        if(transform.parent != null)
        {
			targetPosition = transform.parent.TransformPoint(targetPosition);
        }



        // Smoothly interpolate to that position (use deltaTime for smoothing)
        if (isAdditive)
        {
            if (UseObjectRotation)
            {
                transform.position = new Vector3(
                    transform.position.x + (targetPosition.x - transform.position.x) * deltaTime,
                    transform.position.y + (targetPosition.y - transform.position.y) * deltaTime,
                    transform.position.z + (targetPosition.z - transform.position.z) * deltaTime);
            }
            else
            {
                transform.position = new Vector3(
                    transform.position.x,
                    transform.position.y + (targetPosition.y - transform.position.y) * deltaTime,
                    transform.position.z);
            }
        }
        else
        {
            GetComponent<Rigidbody>().MovePosition(targetPosition);
        }

        // Is the platform moving up?
        bool movingUp = Mathf.Cos(rads) >= 0.0f;
        if (movingUp != _movingUp)
        {
            // Platform either started or stopped moving up, either way play effect
            _movingUp = movingUp;

            Transform anchor = transform;

            if (EffectAnchor != null)
            {
                anchor = EffectAnchor;
            }

            if (HelperFunctions.InRangeOfCamera(anchor, EffectMaximumDistanceToPlay))
            {
                // Play effects if necessary
                if (movingUp && !string.IsNullOrEmpty(EffectOnMoveUp))
                {
                    EffectUtil.PlayEffect(anchor, EffectOnMoveUp, true, false);
                }
                else if (!movingUp && !string.IsNullOrEmpty(EffectOnMoveDown))
                {
                    EffectUtil.PlayEffect(anchor, EffectOnMoveDown, true, false);
                }
            }
        }
    }
}
