/*
 * Controls a breakable egg. It becomes primed once it loses its parent, and the next collision
 * shatters it. Start pre-instantiates an inactive broken-egg object and an inactive bird object.
 * Shatter removes the solid egg, moves and shows both, and starts one coroutine per fragment that
 * pushes it outward, may fade it, then destroys it. Update destroys the egg itself once
 * _activeFragments falls back to zero. On each change of parent it also turns the egg's collider
 * on or off, depending on whether a PlayerController is found in that hierarchy.
 */
using Melbetix;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using Melbetix.Unity.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BreakableEgg : MonoBehaviour
{
	public Transform LastTransform
	{
		get;
		private set;
	}

	public bool Shattered
	{
		get;
		private set;
	}

	public bool Primed
	{
		get;
		private set;
	}

	/// <summary>
	/// When true, each fragment tweens its material colour to transparent white after the solid
	/// duration.
	/// </summary>
	public bool FadeAlpha;

    [SerializeField]
	private GameObject _birdPrefab;

	[SerializeField]
    private GameObject _brokenEggPrefab;

    [SerializeField]
    private GameObject _solidEggToDestroy;

	[SerializeField] 
	private string _crackSound;

    [SerializeField]
    private float _fragmentSolidDuration = 2f;

    [SerializeField]
    private float _fragmentFadeDuration = 0.35f;

    [SerializeField]
    private float _fragmentExplodeVelocityRatio = 0.5f;

    [SerializeField]
	private Vector3 _localSpawnOffset = Vector3.up * 0.25f;

    [SerializeField]
    private string _fragmentColorType = "Color";

    private GameObject _brokenEggObject;
    private GameObject _birdObject;

    /// <summary>
    /// Number of HandleFragment coroutines still running; Update waits for this to reach zero
    /// before destroying a shattered egg.
    /// </summary>
    private int _activeFragments;

    public void Shatter()
	{
		if (Shattered == false)
		{
            Shattered = true;

            // Without a broken-egg prefab the egg is simply destroyed, with no bird and no sound.
            if (_brokenEggPrefab != null)
            {

                if (_solidEggToDestroy != null)
                {
                    Destroy(_solidEggToDestroy);
                }

                if (_brokenEggPrefab != null && _brokenEggObject != null)
                {
                    // Destroy is deferred to the end of the frame, so the solid egg's pose can
                    // still be read here; the scale comes from this object.
                    _brokenEggObject.transform.position = _solidEggToDestroy != null ? _solidEggToDestroy.transform.position : transform.position;
                    _brokenEggObject.transform.rotation = _solidEggToDestroy != null ? _solidEggToDestroy.transform.rotation : transform.rotation;
                    _brokenEggObject.transform.localScale = transform.localScale;

                    _brokenEggObject.SetActive(true);

                    foreach(Transform child in _brokenEggObject.transform)
                    {
                        StartCoroutine(HandleFragment(child.gameObject));
                    }
                }

                if (_birdObject != null)
                {
                    // TransformPoint applies the egg's rotation and scale: with the default offset
                    // and unit scale the bird appears a quarter unit along the egg's up axis.
                    _birdObject.transform.position = transform.TransformPoint(_localSpawnOffset);

                    _birdObject.SetActive(true);
                }
            
				if(string.IsNullOrEmpty(_crackSound) == false)
				{
					MelbetixAudio.PostEventAt(_crackSound, transform.position, null);
				}
            }
            else
            {
                Destroy(gameObject);
            }
		}
	}

    IEnumerator HandleFragment(GameObject fragment)
    {
        // StartCoroutine runs this up to the first yield at once, so the count rises before Update
        // can see zero and destroy the egg.
        ++_activeFragments;

        if (fragment.GetComponent<Rigidbody>() != null && GetComponent<Rigidbody>() != null)
        {
            float prevMagnitude = GetComponent<Rigidbody>().velocity.magnitude;

            // Blends the egg's velocity with an outward push of the same speed along the
            // fragment's local direction. With ratio 0.5, egg velocity (4,0,0) and a fragment at
            // local (0,1,0), the result is (2,0,0) + (0,2,0) = (2,2,0).
            fragment.GetComponent<Rigidbody>().velocity = (GetComponent<Rigidbody>().velocity * (1.0f - _fragmentExplodeVelocityRatio)) + (fragment.transform.localPosition.normalized * prevMagnitude * _fragmentExplodeVelocityRatio);
        }

        yield return new WaitForSeconds(_fragmentSolidDuration);

        if (FadeAlpha)
        {
            try
            {
                if (fragment.GetComponent<Renderer>() != null && fragment.GetComponent<Renderer>().sharedMaterial.HasProperty("_Color"))
                {
                    Go.to(fragment.transform, _fragmentFadeDuration, new GoTweenConfig().materialColor(new Color(1f, 1f, 1f, 0f), _fragmentColorType, false));
                }
            }
            catch (System.Exception err)
            {
                DebugMelbetix.LogException(err);
            }
        }

        // This wait runs whether or not a fade started, so each fragment lasts the solid duration
        // plus the fade duration: 2.35 seconds with the defaults.
        yield return new WaitForSeconds(_fragmentFadeDuration);

        if (fragment != null)
        {
            Destroy(fragment);
        }

        --_activeFragments;
    }

	void Start()
	{
		// Recording the current parent means Update reacts only to later re-parenting.
		LastTransform = transform.parent;
        
        _brokenEggObject = Instantiate(_brokenEggPrefab, Vector3.zero, Quaternion.identity);
        _brokenEggObject.SetActive(false);
    
		_birdObject = Instantiate(_birdPrefab, Vector3.zero, Quaternion.identity);
        _birdObject.SetActive(false);
	}

	void Update()
	{
		if(transform.parent != LastTransform)
		{
			LastTransform = transform.parent;

            // Primed is set the first time the egg has no parent and is never cleared, even if it
            // is parented again.
            if (LastTransform == null)
            {
                Primed = true;
            }

			// True when no PlayerController exists under the egg's top-level parent; the collider
			// is then enabled, and disabled while such a hierarchy holds the egg.
			bool isOnNPC = transform.TopLevelParent().GetComponentInChildren<PlayerController>() == null;

			var collidable = this.FindComponentInChildren<Collider>();

			if(collidable != null)
			{
				collidable.enabled = isOnNPC;
			}
		}

		if(Shattered && (_activeFragments == 0))
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Collisions are ignored until the egg has once been without a parent.
	/// </summary>
	void OnCollisionEnter()
	{
		if(Primed)
		{
			Shatter();
		}
	}
}
