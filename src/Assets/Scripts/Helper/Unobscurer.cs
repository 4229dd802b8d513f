/*
 * Hides or fades this object whenever it gets in the way of the view of the player. Each
 * LateUpdate it clears a _showing flag if its own collider lies on the straight line from the main
 * camera to the object tagged "Player", or if it sits within DistanceThreshold of the camera. It
 * then either moves the "_Color" alpha of every material one step toward fully opaque or toward
 * AlphaWhenObscuring, or simply switches the renderer on or off. The camera and the character are
 * looked up lazily and cached.
 */
using UnityEngine;

public class Unobscurer : MonoBehaviour
{

    public float DistanceThreshold = 4;
    public float AlphaWhenObscuring = 0.3f;
    public float AlphaFadeDuration = 0.15f;

    public bool CheckCameraDistance = true;
    public bool CheckCharacterOcclusion = true;
    public bool UseAlphaFade = true;

    private Camera _cachedCamera;
    private GameObject _cachedCharacter;

    /// <summary>
    /// Reads Camera.main only while the cache is null; a destroyed Unity object also compares equal
    /// to null, so the lookup runs again after the camera goes away.
    /// </summary>
    public Camera CachedCamera
    {
        get
        {
            if (_cachedCamera == null)
            {
                _cachedCamera = Camera.main;
            }
            return _cachedCamera;
        }
    }

    public GameObject CachedCharacter
    {
        get
        {
            if (_cachedCharacter == null)
            {
                _cachedCharacter = GameObject.FindWithTag("Player");
            }
            return _cachedCharacter;
        }
    }

    bool _showing = true;
    Color _transparentColor;
    Ray _cachedRay;
    Renderer _renderer;

    void Awake()
    {
        _transparentColor = Color.white;
        _transparentColor.a = AlphaWhenObscuring;
        _cachedRay = new Ray();
        _renderer = GetComponent<Renderer>();
    }

    RaycastHit _cachedHit;
    void LateUpdate()
    {
        // Without both a camera and a character there is no line of sight to test, so the whole
        // frame is skipped and the materials stay as they are.
        if (CachedCamera == null || CachedCharacter == null) { return; }

        // Starts each frame as visible; either check below can clear it, and nothing sets it back
        // within the frame.
        _showing = true;

        //Check if character occluded with a raycast
        if (CheckCharacterOcclusion)
        {
            Vector3 diff = CachedCharacter.transform.position - CachedCamera.transform.position;
            _cachedRay.direction = diff.normalized;
            _cachedRay.origin = CachedCamera.transform.position;
            // The ray length is capped at the camera-to-character distance, so the object counts
            // only when its collider is hit between the two, not behind the character.
            if (GetComponent<Collider>().Raycast(_cachedRay, out _cachedHit, diff.magnitude))
            {
                _showing = false;
            }
        }
        if (CheckCameraDistance)
        {
            float camSqrDist = (transform.position - CachedCamera.transform.position).sqrMagnitude;
            // Squared distances avoid a square root. With the default threshold of 4, the object
            // hides when it is closer than 4 units, a squared distance below 16.
            if (camSqrDist < DistanceThreshold * DistanceThreshold)
            {
                _showing = false;
            }
        }
        if (UseAlphaFade)
        {
            Material[] materials = _renderer.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                //Lerp Alpha
                Color targetColor = materials[i].GetColor("_Color");
                float currentAlpha = targetColor.a;
                if (_showing)
                {
                    // Alpha moves 1/AlphaFadeDuration per second. With 0.15 and a frame of 0.015
                    // s, each frame changes it by 0.1, so going from 1 down to 0.3 takes 7 frames.
                    // The clamp keeps it between AlphaWhenObscuring and 1.
                    currentAlpha = Mathf.Clamp(currentAlpha + Time.deltaTime / AlphaFadeDuration, AlphaWhenObscuring, 1f);
                }
                else
                {
                    currentAlpha = Mathf.Clamp(currentAlpha - Time.deltaTime / AlphaFadeDuration, AlphaWhenObscuring, 1f);
                }
                targetColor.a = currentAlpha;
                materials[i].SetColor("_Color", targetColor);
            }
        }
        else
        {
            // With fading off, visibility changes at once and the material colours are left
            // untouched.
            _renderer.enabled = _showing;
        }
    }

}
