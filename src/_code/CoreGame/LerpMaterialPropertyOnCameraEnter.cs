/*
 * Blends a float shader property toward InsideValue while the camera eye is inside this trigger,
 * and back toward OutsideValue after it leaves. Start swaps each listed renderer's shared material
 * for a copy so the change stays on these renderers, and Update runs a small state machine.
 * CameraInside moves the value and can hide the renderers once it arrives; CameraOutside moves it
 * back and then drops to None, where Update does nothing.
 */
using Melbetix.Events;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.Interactions;
using System.Collections.Generic;
using UnityEngine;


public class LerpMaterialPropertyOnCameraEnter : TriggerOnCameraEyeTrigger
{
    public enum State
    {
        None,
        CameraInside,
        CameraOutside
    }

    public string MaterialPropertyName;

    [Tooltip("Lerps to this value when the camera is inside")]
    public float InsideValue        = 1.0f;
    public float InsideChangeSpeed  = 1.0f;

    [Tooltip("Lerps to this value when the camera is outside")]
    public float OutsideValue        = 0.0f;
    public float OutsideChangeSpeed  = 1.0f;

    [Tooltip("Visible for debugging. Is set to InitialValue on start.")]
    public float CurrentValue   = 0.0f;

    [Tooltip("Will attempt to set MaterialProperty on these renderers. Only works for single-material renderers.")]
    public List<Renderer> Renderers = new List<Renderer>();

    [Tooltip("Will hide the renderers after the blend has finished on inside.")]
    public bool HideOnInside = false;

    public State CameraState
    {
        get { return _state; }
        private set { _state = value; }
    }

    private State _state = State.None;
    private List<Material> _materials = new List<Material>();


    private void UpdateMaterialProperty ()
    {
        // Nothing is written when no property name is set.
        if (string.IsNullOrEmpty (MaterialPropertyName)) return;
        for (int i=0; i<_materials.Count; i++)
        {
            Material mat = _materials [i];
            if (mat != null) mat.SetFloat (MaterialPropertyName, CurrentValue);
        }
    }

    protected override void OnFirstEyeEnter()
    {
        CameraState = State.CameraInside;
    }


    protected override void OnLastEyeExit()
    {
        CameraState = State.CameraOutside;
        // Renderers hidden on arrival are shown again as soon as the camera leaves, before the
        // value has blended back.
        if (HideOnInside) EnableRenderers (true);
    }


    private void EnableRenderers (bool enabled)
    {
        for (int i=0; i<Renderers.Count; i++)
        {
            Renderer rend = Renderers [i];
            if (rend != null) rend.enabled = enabled;
        }
    }


    private void UpdateCameraInside()
    {
        // MoveTowards never overshoots, so exact equality is reached; from 0 to 1 at speed 1 and
        // 60 fps that takes about 60 frames. The state stays CameraInside, so hiding repeats every
        // frame after arrival.
        if (CurrentValue != InsideValue)
        {
            CurrentValue = Mathf.MoveTowards (CurrentValue, InsideValue, InsideChangeSpeed*Time.deltaTime);
            UpdateMaterialProperty();
        }
        else if (HideOnInside) {
            EnableRenderers (false);
        }
    }


    private void UpdateCameraOutside ()
    {
        // Once OutsideValue is reached the state returns to None and updates stop.
        if (CurrentValue != OutsideValue) {
            CurrentValue = Mathf.MoveTowards (CurrentValue, OutsideValue,
                OutsideChangeSpeed * Time.deltaTime);
            UpdateMaterialProperty();
        }
        else CameraState = State.None;
    }


    private void Start()
    {
        for (int i=0; i<Renderers.Count; i++)
        {
            Renderer rend = Renderers [i];
            if (rend == null) continue;
            // Only skips a renderer already using one of the copies, such as one listed twice;
            // renderers sharing an original material each get their own copy.
            if (_materials.Contains(rend.sharedMaterial)) continue;

            Material mat = new Material (rend.sharedMaterial);
            rend.sharedMaterial = mat;

            _materials.Add (mat);
        }

        // Starts from OutsideValue whatever the inspector holds, and writes it to the copies at
        // once.
        CurrentValue = OutsideValue;
        UpdateMaterialProperty();
    }


    private void Update()
    {
        switch (CameraState)
        {
            case State.CameraInside:
                UpdateCameraInside ();
                break;
            case State.CameraOutside:
                UpdateCameraOutside ();
                break;
        }
    }
}
