/*
 * Drives one game-mode entry in a UI list. ModeState (Invalid, Locked, Unlocked or Complete)
 * decides which icon, content object, progress object and label are active, and each real change
 * sends a StateChangedEvent. Start registers the select, click and select-attempt handlers,
 * instantiates the content prefabs and applies the current state. DoStateEffectRoutine animates
 * the move to NextState, waiting for Become2D with a two-second cap, and marks DoingRoutine while
 * it runs. Clicking a valid button activates the mode and plays the book's level. Select attempts
 * are cancelled unless NextState is Unlocked or Complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.Events;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using TMPro;
using UnityEngine;

public class UIGameModeButton : Element
{
    #region Variables

    //Basic UI
    public TextMeshPro TextMesh;
    public GameObject LockedIcon;
    public GameObject UnlockedIcon;
    public GameObject CompleteIcon;
    public GameObject ContentAnchor;
    public GameObject BloopAnchor;
    public GameObject IconAnchor;
    public string CompleteEffect;
    /// <summary>
    /// Not serialized, so it is set from code. OnHighlightChanged compares it case-insensitively
    /// against "normal".
    /// </summary>
    [System.NonSerialized] public string ModeID;
    /// <summary>
    /// Target state for DoStateEffectRoutine, and the gate that OnSelectAttemptEvent checks.
    /// </summary>
    public State NextState = State.Invalid;

    /// <summary>
    /// Renderers whose shared material ReplaceMedalMaterials overwrites; null entries are skipped.
    /// </summary>
    public List<Renderer> RenderersToReplaceForTimeTrialMedal;

    public Animator CheckmarkAnimator;
    public GameObject CheckmarkAnimatorRoot;
    public Animator LockAnimator;
    public GameObject CheckmarkIcon;

    public Transform IconEffectTransform;
    public float IconEffectScale = 1.5f;
    public float IconScaleDuration = 0.35f;

    public GameObject Highlight;
    /// <summary>
    /// Both beats are waits in seconds inside DoStateEffectRoutine.
    /// </summary>
    public float LongBeat = 1.0f;
    public float HalfBeat = 0.5f;

    public GameObject ContentPrefab;
    public GameObject LockedContentPrefab;
    public GameObject ProgressPrefab;
    public UIBook Book;

    /// <summary>
    /// Icon matching the current state, chosen by OnStateChanged; the HideIcon setter toggles it.
    /// </summary>
    private GameObject _activeIcon;
    private bool _highlight;
    private bool _hideIcon;
    private State _modeState;
    /// <summary>
    /// Set by Become2D and cleared before each animator trigger; it ends the routine's wait early.
    /// </summary>
    private bool _receivedBecome2D;
    #endregion

    #region Properties

    public bool CanBePooled { get; set; }

    public bool Highlighted
    {
        get
        {
            return _highlight;
        }
    }

    public bool HideIcon
    {
        get
        {
            return _hideIcon;
        }

        // Takes effect at once on the current icon and IconAnchor. OnStateChanged also honours
        // _hideIcon when it picks icons for later states.
        set
        {
            _hideIcon = value;

            if (_activeIcon != null)
            {
                _activeIcon.SetActive(!_hideIcon);
            }

            if (IconAnchor != null)
            {
                IconAnchor.SetActive(!_hideIcon);
            }
        }
    }

    /// <summary>
    /// True from the start to the end of DoStateEffectRoutine; it is never set when
    /// IconEffectTransform is null, because the routine exits before that.
    /// </summary>
    public bool DoingRoutine { get; private set; }

    public GameObject ContentObject { get; private set; }

    public GameObject ProgressObject { get; private set; }

    public GameObject LockedContentObject { get; private set; }


    public string Text
    {
        get
        {
            if (TextMesh != null)
            {
                return TextMesh.text;
            }

            return null;
        }

        set
        {
            if (TextMesh != null)
            {
                TextMesh.text = value;
            }
        }
    }

    public string UnlockedText { get; set; }
    public string LockedText { get; set; }

    public State ModeState
    {
        get
        {
            return _modeState;
        }

        set
        {
            // Assigning the same value does nothing. The event is built before the field changes
            // so it carries the old state, and visuals are refreshed before listeners hear of the
            // change.
            if (_modeState != value)
            {
                var args = new StateChangedEvent(_modeState, value, this);
                _modeState = value;
                OnStateChanged();
                Events.SendEvent(args);
            }
        }
    }
    #endregion

    #region Types
    public enum State
    {
        Invalid,
        Locked,
        Unlocked,
        Complete,
    }

    public class StateChangedEvent
    {
        public StateChangedEvent(State oldState, State newState, UIGameModeButton button)
        {
            PreviousState = oldState;
            NewState = newState;
            Button = button;
        }

        public State PreviousState { get; private set; }
        public State NewState { get; private set; }
        public UIGameModeButton Button { get; private set; }
    }

    public class ContentBloopingInEvent
    {
        public ContentBloopingInEvent(UIGameModeButton button)
        {
            Button = button;
        }

        public UIGameModeButton Button { get; private set; }
    }
    #endregion

    public bool IsValid
    {
        get
        {
            // Only Unlocked and Complete buttons respond to clicks.
            return ModeState == State.Unlocked || ModeState == State.Complete;
        }
    }

    #region Methods
    public void ReplaceMedalMaterials(Material mat)
    {
        if (mat == null || RenderersToReplaceForTimeTrialMedal == null || RenderersToReplaceForTimeTrialMedal.Count == 0)
        {
            return;
        }

        // replace all materials i specified in the editor
        for (var i = 0; i < RenderersToReplaceForTimeTrialMedal.Count; i++)
        {
            var r = RenderersToReplaceForTimeTrialMedal[i];

            if (r == null)
            {
                continue;
            }

            // Assigning sharedMaterial swaps the renderer's shared material without creating a
            // per-renderer copy.
            r.sharedMaterial = mat;
        }
    }

    private void Become2D()
    {
        _receivedBecome2D = true;
    }

    void SelectMe()
    {
        UIList list = this.FindComponentUpwards<UIList>();
        if (list != null)
        {
            list.SelectObject(gameObject);
        }
    }

    /// <summary>
    /// Runs in two phases. An unlock phase plays when NextState is Unlocked, then NextState is
    /// applied. A completion phase plays when the new state is Complete.
    /// </summary>
    public IEnumerator DoStateEffectRoutine()
    {
        if (IconEffectTransform == null)
        {
            yield break;
        }

        DoingRoutine = true;

        if (NextState == State.Unlocked)
        {
            if (LockAnimator != null)
            {
                _receivedBecome2D = false;

                LockAnimator.SetTrigger("Action");
                MelbetixAudio.PostEvent("UI_Mode_Unlock_Begin");

                // Waits for Become2D or 2 seconds, whichever comes first. If no call arrives, play
                // resumes 2 seconds after the trigger, followed by HalfBeat.
                float cancelTime = Time.time + 2.0f;
                while (!_receivedBecome2D && Time.time < cancelTime)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(HalfBeat);

                MelbetixAudio.PostEvent("UI_Mode_Unlock_End");
            }

            AnimationBloop.DoBloop(LockedIcon, AnimationBloop.BloopMode.Despawn);

            if (UnlockedIcon != null)
            {
                UnlockedIcon.SetActive(true);
                AnimationBloop.DoBloop(UnlockedIcon, AnimationBloop.BloopMode.SpawnSpringy);
                MelbetixAudio.PostEvent("UI_Mode_Unlocked_Icon_Bloop_In");
            }
        }

        // This assignment runs OnStateChanged, which resets icons and content for the new state
        // before the effects below.
        ModeState = NextState;

        if (ModeState == State.Unlocked)
        {
            MelbetixAudio.PostEvent("UI_Mode_Unlock_Content_Bloop_In");
        }
        else if (ModeState == State.Complete)
        {
            // OnStateChanged has just shown ContentObject for Complete. Showing ProgressObject
            // again keeps the old view during the checkmark, and the swap back further down plays
            // as a content change.
            if (ContentObject != null && ProgressObject != null)
            {
                ContentObject.SetActive(false);
                ProgressObject.SetActive(true);
            }

            if (CheckmarkAnimator != null)
            {
                if (CheckmarkIcon != null)
                {
                    CheckmarkIcon.SetActive(false);
                }

                _receivedBecome2D = false;

                if (CheckmarkAnimatorRoot != null)
                {
                    CheckmarkAnimatorRoot.SetActive(true);
                }

                CheckmarkAnimator.SetTrigger("Action");
                MelbetixAudio.PostEvent("UI_Mode_Complete_Check_Begin");

                float cancelTime = Time.time + 2.0f;
                // Same capped wait as the unlock phase, this time for the checkmark animation.
                while (!_receivedBecome2D && Time.time < cancelTime)
                {
                    yield return null;
                }

                MelbetixAudio.PostEvent("UI_Mode_Complete_Check_End");

                if (CheckmarkAnimatorRoot != null)
                {
                    CheckmarkAnimatorRoot.SetActive(false);
                }

                if (CheckmarkIcon != null)
                {
                    CheckmarkIcon.SetActive(true);
                }
            }

            MelbetixAudio.PostEvent("UI_Mode_Complete_Check_Impact");

            AnimationBloop.DoBloop(CompleteIcon, AnimationBloop.BloopMode.BloopVertical);

            yield return new WaitForSeconds(HalfBeat);

            EffectUtil.PlayEffect(transform, CompleteEffect);
            MelbetixAudio.PostEvent("UI_Mode_Complete_Effect");

            // With the default LongBeat of 1, this waits 2 seconds.
            yield return new WaitForSeconds(LongBeat * 2);

            if (ContentObject != null && ProgressObject != null)
            {
                MelbetixAudio.PostEvent("UI_Mode_Old_Content_Bloop_Out");
                AnimationBloop.DoBloop(ContentAnchor, AnimationBloop.BloopMode.Despawn);
                yield return new WaitForSeconds(HalfBeat);

                ContentObject.SetActive(true);
                ProgressObject.SetActive(false);

                MelbetixAudio.PostEvent("UI_Mode_New_Content_Bloop_In");
                AnimationBloop.DoBloop(ContentAnchor, AnimationBloop.BloopMode.SpawnFast);
                Events.SendEvent(new ContentBloopingInEvent(this));

                yield return new WaitForSeconds(HalfBeat);
            }

            // When icons are hidden, the complete icon still bloops in above and is then
            // bloop-despawned, and IconAnchor is switched off.
            if (HideIcon)
            {
                AnimationBloop.DoBloop(CompleteIcon, AnimationBloop.BloopMode.Despawn);
                yield return new WaitForSeconds(HalfBeat);
                if (IconAnchor != null)
                {
                    IconAnchor.SetActive(false);
                }
            }
        }

        DoingRoutine = false;
    }

    /// <summary>
    /// Applies ModeState to the visuals. Each icon is active only for its own state and only while
    /// icons are not hidden. ProgressObject shows only when Unlocked, and LockedContentObject only
    /// when Locked. Invalid hides every assigned object and clears the label.
    /// </summary>
    void OnStateChanged()
    {
        if (LockedIcon != null)
        {
            LockedIcon.SetActive(ModeState == State.Locked && !_hideIcon);
        }

        if (UnlockedIcon != null)
        {
            UnlockedIcon.SetActive(ModeState == State.Unlocked && !_hideIcon);
        }

        if (CompleteIcon != null)
        {
            CompleteIcon.SetActive(ModeState == State.Complete && !_hideIcon);
        }

        if (CheckmarkAnimatorRoot != null)
        {
            CheckmarkAnimatorRoot.SetActive(false);
        }

        if (ProgressObject != null)
        {
            bool activeAndShowing = (ModeState == State.Unlocked);
            ProgressObject.SetActive(activeAndShowing);
        }

        if (ContentObject != null)
        {
            // ContentObject shows for Complete, or for Unlocked when there is no ProgressObject.
            // For example, Unlocked with a progress prefab shows progress only.
            bool activeAndShowing = (ModeState == State.Unlocked && ProgressObject == null) || ModeState == State.Complete;
            ContentObject.SetActive(activeAndShowing);
        }

        if (LockedContentObject != null)
        {
            LockedContentObject.SetActive(ModeState == State.Locked);
        }

        switch (ModeState)
        {
            case State.Locked:
                _activeIcon = LockedIcon;
                break;
            case State.Unlocked:
                _activeIcon = UnlockedIcon;
                break;
            case State.Complete:
                _activeIcon = CompleteIcon;
                break;
            default:
                _activeIcon = null;
                break;
        }

        if (ModeState == State.Locked)
        {
            Text = LockedText;
        }
        else if (ModeState == State.Unlocked || ModeState == State.Complete)
        {
            Text = UnlockedText;
        }
        else
        {
            Text = string.Empty;
        }
    }
    #endregion

    public void OnClick()
    {
        // Ignored while the button is Locked or Invalid, or while the book is turning or running a
        // routine.
        if (IsValid && !UIBook.IsInstanceTurningOrDoingRoutine)
        {
            Game.Instance.SetActiveMode(ModeID);
            if (Book != null)
            {
                Book.PlayLevel();
            }
        }
    }
	
	public void EnsureContentObject()
    {
		// Each prefab is instantiated at most once, under ContentAnchor or else this transform.
		// Because SetParent uses worldPositionStays false, the zero spawn position becomes local
		// zero.
		if(ContentObject == null && ContentPrefab != null)
        {
			var contentGO = Instantiate(ContentPrefab, Vector3.zero, Quaternion.identity);

			var parent = (ContentAnchor != null) ? ContentAnchor.transform : this.transform;

			contentGO.transform.SetParent(parent, false);
			ContentObject = contentGO;
		}
		
		if(LockedContentObject == null && LockedContentPrefab != null)
        {
			var contentGO = Instantiate(LockedContentPrefab, Vector3.zero, Quaternion.identity);

			var parent = (ContentAnchor != null) ? ContentAnchor.transform : this.transform;

			contentGO.transform.SetParent(parent, false);
			LockedContentObject = contentGO;
		}
			
		if(ProgressObject == null && ProgressPrefab != null)
        {
			var contentGO = Instantiate(ProgressPrefab, Vector3.zero, Quaternion.identity);

			var parent = (ContentAnchor != null) ? ContentAnchor.transform : this.transform;

			contentGO.transform.SetParent(parent, false);
			ProgressObject = contentGO;
		}
	}

    public void OnHighlightChanged(bool value)
    {
        _highlight = value;
        if (Highlight != null)
        {
            Highlight.SetActive(value);
        }

        // Only the "normal" mode button broadcasts its highlight state to the root hierarchy.
        if (String.Equals(ModeID, "normal", StringComparison.OrdinalIgnoreCase))
        {
            transform.root.SendEvent(new UINormalModeContent.NormalButtonSelectedEvent(value));
        }
    }

    private void OnHighlightChangedEvent(UISelectEvent e)
    {
        OnHighlightChanged(e.Selected);
    }

    private void OnSelectAttemptEvent(UISelectAttemptEvent e)
    {
        // The check uses NextState rather than ModeState, so a button whose unlock is still
        // animating already accepts selection.
        if (NextState != State.Unlocked && NextState != State.Complete)
        {
            e.Cancel();

            if (LockAnimator != null)
            {
                LockAnimator.SetTrigger("Nope");
            }
            MelbetixAudio.PostEvent("UI_Mode_Button_Nope");
            AnimationBloop.DoBloop(BloopAnchor, AnimationBloop.BloopMode.None);

            // Starts a None bloop immediately and a Pulse bloop 0.1 seconds later on the same
            // anchor.
            HelperFunctions.DelayAction(this, () =>
            {
                AnimationBloop.DoBloop(BloopAnchor, AnimationBloop.BloopMode.Pulse);
            }, 0.1f);
        }
    }
    #region events
    void Start()
    {
        Events.RegisterEventHandler<UISelectEvent>(OnHighlightChangedEvent);
        Events.RegisterEventHandler<UIClickEvent>((e) => OnClick());
        Events.RegisterEventHandler<UISelectAttemptEvent>(OnSelectAttemptEvent);

        // Content objects must exist before OnStateChanged toggles them; otherwise the first state
        // would leave them unset.
        EnsureContentObject();

        OnStateChanged();

        // Takes the starting highlight from the store rather than waiting for a select event.
        _highlight = UIStoreHighlightChanged.IsObjectHighlighted(gameObject);
        OnHighlightChanged(_highlight);
    }
    #endregion
}
