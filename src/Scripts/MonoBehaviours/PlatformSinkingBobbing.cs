/*
 * Makes a platform bob at idle, bounce and sink while the player stands on it, and rise back once
 * contact stops. Player enter and stay callbacks stamp touch times through OnTouch. Simulate reads
 * those times each step to choose between the landing bounce, the sunk wobble and plain bobbing,
 * then moves the local position toward the result. _initialPosition, captured in Start, is the
 * rest point every target is built from.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class PlatformSinkingBobbing : LT.Platform
{
    public float RiseDelay = 0.1f;
    public float BobSpeed = 3f;
    public float BobDelay = 0.1f;

    public float BobLandHeight = 0.15f;
    public float BobSineHeight = 0.1f;

    public float BobOffset = 0.1f;
    public float BaseLerpSpeed = 4f;
    public float BobLerpSpeed = 0.5f;
    public float MaxBobMoveSpeed = 0.1f;

    public float LandWobbleDuration = 3f;
    public float LandWobbleHeight = 0.2f;
    public float LandWobbleFrequency = 2f;

    public Vector3 SinkOffset = Vector3.down * 0.25f;

    private float _sinkTime = -1f;

    private Vector3 _initialPosition;
    private Vector3 _bobOffsetTarget;
    private Vector3 _bobOffset;
    private float _initialLand;

    private float _timeOffset;

    protected override void Start()
    {
        base.Start();

        _initialPosition = transform.localPosition;
        _timeOffset = UnityEngine.Random.value * BobSpeed;
    }

    private void OnTouch()
    {
        // A new landing starts only after both the rise delay since the last touch and the landing
        // phase have passed, so standing still (a touch every frame) keeps _sinkTime fresh without
        // restarting the bounce; e.g. with a last touch at 5.0 and defaults, this needs a time
        // after 5.1.
        if (Time.time > Mathf.Max(_sinkTime + RiseDelay, _initialLand + BobDelay))
        {
            _initialLand = Time.time;
        }

        _sinkTime = Time.time;
    }

    protected override void OnPlayerEnter(PlayerController player)
    {
        OnTouch();
    }

    protected override void OnPlayerStay(PlayerController player)
    {
        OnTouch();
    }

    void OnCollisionStay(Collision collision)
    {
        EvaluateCollisionStay(collision);
    }

    // This is only run in sim mode.
    protected override void Simulate(float delta)
    {
        // Outside the landing phase this is the current position, so the final lerp eases toward
        // targetBase at BaseLerpSpeed per second.
        var targetPos = transform.localPosition;

        var targetBase = _initialPosition;

        

        // Calculate the sine wave of the bob.
        float bobAmount;

        // Maps the sine to 0..1, so idle height ranges from the rest height up to BobSineHeight
        // above it; with BobSpeed 3 one cycle takes 2/3 s.
        bobAmount = (Mathf.Sin(BobSpeed * (Time.time + _timeOffset) * Mathf.PI) + 1) * 0.5f;

        targetBase.y += BobSineHeight * bobAmount ;

        // Calculate the random bob offset.
        if ((_bobOffsetTarget - _bobOffset).sqrMagnitude < 0.01f)
        {
            // Once within 0.1 units of the target (squared distance under 0.01), a new horizontal
            // drift target within BobOffset of the rest point is picked.
            _bobOffsetTarget = UnityEngine.Random.insideUnitSphere * BobOffset;
            _bobOffsetTarget.y = 0f;
        }
        else
        {
            var speed = (_bobOffsetTarget - _bobOffset).magnitude;
            // Drift speed scales with the remaining distance but is capped at MaxBobMoveSpeed
            // units per second.
            speed = Mathf.Min(speed * BobLerpSpeed, MaxBobMoveSpeed);

            _bobOffset = Vector3.MoveTowards(_bobOffset, _bobOffsetTarget, speed * Time.deltaTime);
        }

        targetBase += _bobOffset;

        // Special logic for initial landing.
        if (Time.time < _initialLand + BobDelay)
        {
            float normalised = (Time.time - _initialLand) / BobDelay;
            if (normalised < 0.4f)
            {
                // Dividing by 0.8 maps 0..0.4 to 0..0.5, so the sine only climbs to its peak: the
                // platform reaches BobLandHeight exactly at the 40% mark, where the other branch
                // starts from that same height.
                normalised = normalised / 0.8f;
                float landBob = Mathf.Sin(normalised * Mathf.PI);
                targetBase.y += BobLandHeight * landBob;
            }
            else
            {
                // The remaining 60% is rescaled to 0..1 and eased from the peak down to
                // SinkOffset.y, so the landing ends at sunk depth.
                normalised = (normalised - 0.4f) / 0.6f;
                float ease = HelperFunctions.CalculateSineLerpProgress(normalised);
                float sinkAmount = Mathf.Lerp(BobLandHeight, SinkOffset.y, ease);
                targetBase.y += sinkAmount;
            }

            if (PlayerController.Instance.JumpType == PlayerController.JumpTypes.HighJump)
            {
                Vector3 v = PlayerController.Instance.GetComponent<Rigidbody>().velocity;
                v.y = 0f;
                PlayerController.Instance.GetComponent<Rigidbody>().velocity = v;
            }

            // Lerping between two equal points returns that point, so during landing the platform
            // follows the curve exactly.
            targetPos = targetBase;
        }
        else if (Time.time < _sinkTime + RiseDelay)
        {
            // Sink a bit.
            targetBase += SinkOffset;

            float refTime = _initialLand + BobDelay;
            if (Time.time < refTime + LandWobbleDuration)
            {
                // The wobble fades linearly to zero over LandWobbleDuration after landing; with
                // frequency 2 it completes one cycle per second.
                float influence = 1f - (Time.time - refTime) / LandWobbleDuration;
                float phase = (Time.time - refTime) * LandWobbleFrequency * Mathf.PI;

                targetBase.y += LandWobbleHeight * Mathf.Sin(phase) * influence;
            }
        }

        // Lerp the actual local position towards the adjusted position.
        Vector3 usedtargetPos = Vector3.Lerp(targetPos, targetBase, BaseLerpSpeed * Time.deltaTime);

        SetLocalPosition(usedtargetPos);
    }
}
