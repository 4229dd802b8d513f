/*
 * Swaps chosen scene materials for fade replacements and animates a fade value between 0 and 1.
 * CaptureScene runs at Start and attaches a MaterialFade to each enabled renderer whose shared
 * material matches a pair with a Replacement, then records it. Fade, FadeIn and FadeOut set a
 * direction and speed that Update integrates each frame. SetFade applies the replacements below 1,
 * reverts them at 1, and pushes the global fade value.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SceneMaterialFadeController : MonoBehaviour
{
    [Serializable]
    public class MaterialPair
    {
        public Material ToReplace;
        public Material Replacement;
    }

    public enum FadeDirection
    {
        None,
        In,
        Out
    }

    public List<MaterialPair> Replacements = new List<MaterialPair>();
    List<MaterialFade> _replacedMaterials = new List<MaterialFade>();

    float _fadeSpeed = 0.0f;

    public float CurrentFade { get; private set; }
    public FadeDirection Direction { get; private set; }

    /// <summary>
    /// Scans every renderer in the scene at call time and uses only the first usable matching pair
    /// per renderer. A renderer already recorded is not reassigned, so calling again only adds
    /// newly matching renderers.
    /// </summary>
    public void CaptureScene()
    {
        var renderers = FindObjectsOfType<Renderer>();

        foreach (Renderer r in renderers)
        {
            if (!r.enabled || r.sharedMaterial == null)
            {
                continue;
            }

            for (int i = 0; i < Replacements.Count; ++i)
            {
                var pair = Replacements[i];

                // A pair with no Replacement is skipped, so a later pair with the same ToReplace
                // can still match.
                if (pair.Replacement == null)
                {
                    continue;
                }

                if (r.sharedMaterial == pair.ToReplace)
                {
                    var mf = HelperFunctions.EnsureComponent<MaterialFade>( r );

                    // this renderer has already been added to our list
                    // stop looking for replacements
                    if (_replacedMaterials.Contains(mf) == true)
                    {
                        break;
                    }

                    mf.MaterialOverride = pair.Replacement;
                    _replacedMaterials.Add(mf);
                    break;
                }
            }
        }
    }

    // determine whether all our registered material fades are applied or not.
    void SetFadeMaterial( bool state )
    {
        // Only fades whose Applied state differs are toggled. Entries destroyed since capture
        // compare equal to null and are skipped.
        for (int i = 0; i < _replacedMaterials.Count; ++i)
        {
            MaterialFade mf = _replacedMaterials[i];
            if (mf == null)
            {
                continue;
            }

            if (mf.Applied != state)
            {
                if (state == true)
                {
                    mf.Apply();
                }
                else
                {
                    mf.Revert();
                }
            }
        }
    }

    void Start()
    {
        // Starts at 1, the value at which SetFade leaves the replacements reverted.
        CurrentFade = 1.0f;
        CaptureScene();
    }

    // Fade value is in the range [0..1]
    public void SetFade(float fadeValue)
    {
        // Example: 0.25 applies the replacements and sets the global fade amount to 0.75. At 1 or
        // above the replacements are reverted and the global value is left untouched.
        if(fadeValue >= 1.0f)
        {
            // if fade is equal to 1, we should remove the fade mat
            SetFadeMaterial( false );
        }
        else
        {
            // otherwise, we should apply the fade material
            SetFadeMaterial( true );

            // we should set the global fade to -fadeValue + 1 because we want it to scale from light to dark
             MaterialFade.SetGlobalFade(new Color(1.0f, 1.0f, 1.0f, 0.0f), 1.0f - Mathf.Clamp01(fadeValue));
        }
    }

    void Update()
    {
        // A zero speed means no Fade call has happened yet.
        if (Direction == FadeDirection.None || _fadeSpeed == 0.0f)
        {
            return;
        }

        float directionMod = 0.0f;

        switch(Direction)
        {
            case FadeDirection.In:
                directionMod = 1.0f;
                break;
            case FadeDirection.Out:
                directionMod = -1.0f;
                break;
        }

        // Example: FadeOut(2) gives speed 0.5, so at 60 fps CurrentFade drops about 0.0083 per
        // frame and reaches 0 after about 2 seconds. It is then clamped and the direction resets
        // to None.
        CurrentFade += directionMod * _fadeSpeed * Time.deltaTime;

        if(Direction == FadeDirection.In && CurrentFade >= 1.0f)
        {
            CurrentFade = 1.0f;
            Direction = FadeDirection.None;
        }
        else if (Direction == FadeDirection.Out && CurrentFade <= 0.0f)
        {
            CurrentFade = 0.0f;
            Direction = FadeDirection.None;
        }

        // Runs on the finishing frame too, so the clamped end value is applied.
        SetFade(CurrentFade);
    }

    public void Fade( FadeDirection direction, float duration )
    {
        if ( duration <= 0.0f )
        {
            // A zero or negative duration uses a huge speed, so the next Update jumps to the end
            // value and clamps.
            _fadeSpeed = 100000.0f;
            Direction = direction;
            return;
        }

        _fadeSpeed = 1.0f / duration;
        Direction = direction;
    }

    public void FadeOut( float duration )
    {
        Fade( FadeDirection.Out, duration );
    }

    public void FadeIn( float duration )
    {
        Fade( FadeDirection.In, duration );
    }
}
