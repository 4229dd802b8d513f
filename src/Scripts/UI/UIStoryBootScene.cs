/*
 * Runs the story boot screen: it fades the camera in, waits for the progress key, then opens the
 * book and loads the next level. Start is a coroutine that waits until CameraMotor.Instance exists
 * and then for the end of a frame before fading in. Meanwhile _startedSequence makes Update ignore
 * input. The flag is set again once the key is pressed, so OpenBook is started only once.
 */
using UnityEngine;
using System.Collections;

using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Audio;

public class UIStoryBootScene : MonoBehaviour
{
    public Animator BookAnimator;
    public Transform BookTargetAnchor;

    public GameObject ProgressIndicator;

    public float MoveDuration = 1.0f;
    public float EffectDelay = 1.0f;
    public float FadeOutDelay = 0.25f;

    public GameObject ToActivateOnFadeOutBegin;

    private bool _startedSequence;

    public IEnumerator OpenBook()
    {
        if (this.BookAnimator == null)
        {
            yield break;
        }

        // Without a target anchor, the book moves and rotates toward the root transform.
        if (this.BookTargetAnchor == null)
        {
            this.BookTargetAnchor = this.transform.root;
        }

        BookAnimator.SetTrigger("Open");

        GenericTween.MoveTo(this.BookAnimator.transform, BookTargetAnchor.position, MoveDuration);
        GenericTween.RotateTo(this.BookAnimator.transform, BookTargetAnchor.rotation, MoveDuration);
        MelbetixAudio.PostEvent("BookOpen");


        yield return new WaitForSeconds(this.EffectDelay);

        if(this.ToActivateOnFadeOutBegin != null)
        {
            this.ToActivateOnFadeOutBegin.SetActive(true);
        }

        // With the default values, the fade begins 1.25 seconds after the key press (EffectDelay
        // 1.0 plus FadeOutDelay 0.25), and the next level load starts one second later, at 2.25
        // seconds.
        yield return new WaitForSeconds(this.FadeOutDelay);

        Melbetix.SuperLucky.Camera.CameraMotor.Instance.FadeOut(1.0f, 0.0f, true);
        yield return new WaitForSeconds(1.0f);

        yield return Game.LoadNextLevelAsync();
    }

    private IEnumerator Start()
    {
        this._startedSequence = true;

        while(Melbetix.SuperLucky.Camera.CameraMotor.Instance == null)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        Melbetix.SuperLucky.Camera.CameraMotor.Instance.FadeIn(0.75f, 0.0f, true);

        this._startedSequence = false;

    }

    private void Update()
    {
        if(this._startedSequence)
        {
            return;
        }

        if (GlobalInputManager.IsProgressKeyDown)
        {
            this._startedSequence = true;

            if (this.ProgressIndicator != null)
            {
                this.ProgressIndicator.SetActive(false);
            }

            StartCoroutine(this.OpenBook());
        }
    }
}
