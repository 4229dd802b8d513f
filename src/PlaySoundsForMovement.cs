using UnityEngine;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;

/// <summary>
/// Keeps a looping roll sound on while the body touches something and moves sideways fast enough,
/// and plays a contact sound when a collision starts.
/// </summary>
public class PlaySoundsForMovement : MonoBehaviour
{
    public bool TriggersOnce = false;

    [SerializeField]
    private float _minSpeedToPlayCollision = 1.0f;
    [SerializeField]
    private float _minSpeedToPlayRoll = 1.0f;
    [SerializeField]
    private float _maxSpeedToPlaySlowContact = 2.0f;

    [SerializeField]
    private string _rollSound;
    [SerializeField]
    private string _contactSound;
    [SerializeField]
    private string _slowContactSound;
    [SerializeField]
    private string _contactSoundForSameType;
    public bool PlayContactSoundOnGameObject;

    [SerializeField]
    private string _objectType;

    [SerializeField]
    private float _durationToKeepContacts = .1f;
    [SerializeField]
    private float _soundCooldown = .015f;

    private bool _triggered = false;

    private const float MinDelayBeforePlayingSounds = .5f;
    private float _lastContact = 0;
    private float _lastTrigger = 0;
    private LoopingEffect _loopingEffect = null;
    private float _spawnTime = 0;
    

    public string ObjectType { get { return _objectType; } }
    /// <summary>
    /// Stays true for _durationToKeepContacts after the last contact: last contact at 10.00 s with
    /// 0.1 s keeps it true until 10.10 s.
    /// </summary>
    public bool HasContact { get { return Time.time <= _lastContact + _durationToKeepContacts; } }
    
    private void PlayRoll()
    {
        if (_loopingEffect == null)
        {
            // Created on first use and reused after that.
            _loopingEffect = LoopingEffect.Create(_rollSound, transform);
        }

        _loopingEffect.Play();
    }

    private void StopRoll()
    {
        if (_loopingEffect != null)
        {
            _loopingEffect.Stop(0f);
        }
    }

    void Start()
    {
        _spawnTime = Time.time;
    }

    private void OnDisable()
    {
        StopRoll();
    }

    void Update()
    {
        bool mustPlayRoll = false;

        if(HasContact == true)
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if(body != null)
            {
                Vector3 velocity = body.velocity;
                // Vertical speed is ignored, so falling or bouncing alone never starts the roll.
                velocity.y = 0;

                // Compared squared to skip the square root: a minimum of 1.0 means sqrMagnitude
                // must exceed 1.
                if(velocity.sqrMagnitude > (_minSpeedToPlayRoll * _minSpeedToPlayRoll))
                {
                    mustPlayRoll = true;
                }
            }
        }

        if (mustPlayRoll == true)
        {
            PlayRoll();
        }

        else
        {
            StopRoll();
        }
    }

    void OnCollisionStay()
    {
        _lastContact = Time.time;
    }

    // We need to cram everything into the collision callback
    // because on a mobile device, the collision processing is done 
    // in parallel with the main thread, meaning that if we decide what sound
    // to play in update, the velocity/collision data might not be valid
    // anymore when we get a chance to play the sound, meaning the sound
    // is completely missed.
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.contacts.Length < 1)
        {
            return;
        }

        // Collisions in the first 0.5 s after Start make no sound, so settling at spawn stays
        // silent.
        if (Time.time < (_spawnTime + MinDelayBeforePlayingSounds)) // spawn spike fix
        {
            return;
        }

        if (!HelperFunctions.ShouldVisuallySimulate(this))
        {
            return;
        }
        
        // The flag is set before the cooldown and speed checks, so the first collision that gets
        // this far uses up the single trigger even if too slow.
        if (TriggersOnce == true)
        {
            if(_triggered)
            {
                return;
            }
            else
            {
                _triggered = true;
            }
        }

        // At most one sound per 0.015 s by default.
        if (Time.time < (_lastTrigger + _soundCooldown))
        {
            return;
        }

        // If our collision velocity is high enough
        if (collision.relativeVelocity.sqrMagnitude > (_minSpeedToPlayCollision * _minSpeedToPlayCollision))
        {
            // check for the contact sound for same type possibility

            bool wasPlayed = false;

            // if we're supposed to check for the same type contact sound
            if (string.IsNullOrEmpty(_contactSoundForSameType) == false)
            {
                var sound = collision.transform.GetComponent<PlaySoundsForMovement>();

                if (sound != null)
                {
                    // Both objects must share an _objectType, compared ignoring case.
                    if (_objectType.Equals(sound._objectType, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A zero return counts as not played and falls back to the normal contact
                        // sound.
                        if (MelbetixAudio.PostEventAt(_contactSoundForSameType, collision.contacts[0].point, null) != 0)
                        {
                            wasPlayed = true;
                        }
                    }
                }
            }

            // The cooldown restarts only for collisions fast enough to make a sound.
            _lastTrigger = Time.time;

            // if we didn't play the same type contact sound, play the normal contact sound
            if (wasPlayed == false)
            {
                // get the right contact sound
                string soundToPlay;
                if (string.IsNullOrEmpty(_slowContactSound) == true)
                {
                    soundToPlay = _contactSound;
                }
                else
                {
                    // for now we'll go against velocity, but we can interpolate it too.
                    if (collision.relativeVelocity.sqrMagnitude < (_maxSpeedToPlaySlowContact * _maxSpeedToPlaySlowContact))
                    {
                        soundToPlay = _slowContactSound;
                    }
                    else
                    {
                        soundToPlay = _contactSound;
                    }
                }

                if (PlayContactSoundOnGameObject == true)
                {
                    MelbetixAudio.PostEventAttached(soundToPlay, gameObject.transform, null);
                }
                else
                {
                    MelbetixAudio.PostEventAt(soundToPlay, collision.contacts[0].point, null);
                }
            }
        }

        // Only collisions that pass every early return refresh the contact time here.
        OnCollisionStay();
    }
}
