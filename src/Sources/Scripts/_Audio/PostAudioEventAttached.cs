/*
 * Posts an audio event attached to the animator when a state is entered, and can stop it with a
 * fade on exit. Enter stores the returned sound id, and exit uses it, so the two calls must pair
 * on the same instance.
 */
using Melbetix.Unity.Audio;
using UnityEngine;
using UnityEngine.Serialization;

public class PostAudioEventAttached : StateMachineBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("stateEnterEventName")]
    private string _stateEnterEventName;

    [Tooltip("Check this box to enable string replacements.")]
    [SerializeField]
    private bool _useReplacementEventNames = false;

    private uint _soundId;

    [SerializeField]
    private bool _stopSoundOnExit = true;
    
    [SerializeField]
    private float _fadeAmount = 0.2f;

    private string GetReplacementEventNameFor(StringReplacements replacements, string eventName)
    {
        // Without a StringReplacements component, the name is used unchanged.
        if (!replacements)
            return eventName;

        return replacements.TryReplaceString(eventName);
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (string.IsNullOrEmpty(_stateEnterEventName))
            return;

        if (_useReplacementEventNames)
            _soundId = MelbetixAudio.PostEventAttached(GetReplacementEventNameFor(animator.gameObject.GetComponent<StringReplacements>(), _stateEnterEventName), animator.transform);
        else
            _soundId = MelbetixAudio.PostEventAttached(_stateEnterEventName, animator.transform);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // An id of 0 means nothing was posted, so there is nothing to stop.
        if (_soundId == 0 || !_stopSoundOnExit)
            return;

        // The id is not cleared afterwards, so a later exit without a new post stops the same id
        // again.
        MelbetixAudio.Stop(_soundId, _fadeAmount);
    }
}
