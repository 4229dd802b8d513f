/*
 * Shows or hides a child object and plays named effects as two flags change, and the child is
 * active only while both On and Visible are true. Setting On refreshes the child, scales it in
 * when it becomes shown and plays the activate or deactivate effect. Setting Visible only
 * refreshes the child. Start finds a ScaleTo and an Animator among the children, then applies the
 * current flags, so values set before Start still reach the child.
 */
using Melbetix.SuperLucky.Effects;
using UnityEngine;

public class UIObjectContainer : MonoBehaviour
{
    private Animator _animator;

    public bool _on;

    [SerializeField]
    protected GameObject _toShow;

    [SerializeField]
    private string _onDeactivateEffect;

    [SerializeField]
    private string _onActivateEffect;

    public ScaleTo ScaleToComponent { get; private set; }

    public Animator    Animator     { get { return (_animator); } }
    public bool        On
    {
        get
        {
            return (_on);
        }
        set
        {
            // Only a real change re-runs the effects, so assigning the same value twice plays
            // nothing.
            if (_on != value)
            {
                _on = value;
                OnStateChange();
            }
        }
    }

    private bool _visible;

    public bool Visible
    {
        get { return _visible; }
        set
        {
            if (_visible != value)
            {
                _visible = value;
                OnVisibleChange();
            }
        }
    }

    protected virtual void OnVisibleChange()
    {
        CheckedDeactivate();
    }

    protected virtual void UpdateVisuals()
    {
    }

    protected virtual void Start()
    {
        if (ScaleToComponent == null)
        {
            ScaleToComponent = GetComponentInChildren<ScaleTo>();
        }

        _animator = GetComponentInChildren<Animator>();

        OnVisibleChange();

        UpdateVisuals();
    }

    protected virtual void OnStateChange()
    {
        CheckedDeactivate();
        DoEffects();
    }

    protected void CheckedDeactivate()
    {
        if (_toShow != null)
        {
            _toShow.SetActive(_on && _visible);
        }
    }

    protected GameObject DoEffects()
    {
        // Effects spawn on the shown child when one is assigned, otherwise on this object.
        Transform t = _toShow != null ? _toShow.transform : transform;
        if (_on && ScaleToComponent != null && _visible)
        {
            ScaleToComponent.DoScale(true);
        }

        string effectToCreate = _on ? _onActivateEffect : _onDeactivateEffect;
        if (!string.IsNullOrEmpty(effectToCreate))
        {
            return (EffectUtil.PlayEffect(t, effectToCreate));
        }

        return (null);
    }
}
