/*
 * Acts as a switch flipped by PlayerBonkEvent. Each bonk either toggles On, when CanToggleOff is
 * set, or latches it on, and the On setter runs OnStateChange only on a real change. A change bobs
 * the object up by _tweenDistance and back from its Start position, plays _bonkEffect and recolors
 * its renderers, which Start gave private material copies.
 */
using Melbetix.Events;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay.Player;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// switch which is moved by the player hitting it with experience orb
/// </summary>
public class BonkableButton : MonoBehaviour
{
    #region vars

    [SerializeField]
    Color _onColor = Color.green;
    [SerializeField]
    Color _offColor = Color.red;
    [SerializeField]
    float _tweenDuration = 0.25f;
    [SerializeField]
    float _tweenDistance = 0.25f;

    bool _on;
    public bool On
    {
        get { return _on; }
        set
        {
            if (_on != value)
            {
                _on = value;
                OnStateChange();
            }
        }
    }
    public bool CanToggleOff;
    bool _wasOn;

    Vector3 _initialPosition;

    [SerializeField]
    string _bonkEffect = "Bonk Block";

    #endregion

    #region privateMethods

    List<Renderer> _renderers = new List<Renderer>();

    void OnBonk(PlayerBonkEvent e)
    {
        bool toggle = true;

        if (CanToggleOff)
        {
            On ^= toggle;
        }
        else
        {
            // Without CanToggleOff, later bonks set true again, which the setter ignores, so the
            // button stays on.
            On = true;
        }
    }


    void OnStateChange()
    {
        if (_wasOn != _on)
        {
            _wasOn = _on;

            // Two PingPong iterations move up to _initialPosition plus _tweenDistance and back, so
            // the tween ends where it began.
            Go.to(transform, _tweenDuration, new GoTweenConfig()
                .position(_initialPosition + Vector3.up * _tweenDistance).setIterations(2, GoLoopType.PingPong));

            EffectUtil.PlayEffect(this, _bonkEffect);
        }

        foreach (var renderer in _renderers)
        {
            // Colors are only written here, so renderers keep their original color until the first
            // state change.
            renderer.sharedMaterial.color = (On) ? _onColor : _offColor;
        }
    }

    void Start()
    {
        _initialPosition = transform.position;
        this.RegisterEventHandler<PlayerBonkEvent>(OnBonk, true);

        var renderers = HelperFunctions.FindComponentsInChildren<Renderer>(this);

        foreach (var renderer in renderers)
        {
            // Copying the material keeps the color change from reaching other objects that share
            // the original material.
            renderer.sharedMaterial = new Material(renderer.sharedMaterial);
            _renderers.Add(renderer);
        }

    }

    #endregion
}
