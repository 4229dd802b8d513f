/*
 * Plays a book-opening intro each time the object is enabled. After a short wait it enables the
 * camera animator and starts the camera and book pivot clips, then opens the book. About 1.35
 * seconds of scaled time after enabling, it shows World and enables depth of field on the main
 * camera. Hide only deactivates World.
 */
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.PostProcess;
using Melbetix.SuperLucky.Storage;
using Melbetix.Unity.Config;
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    using Camera = UnityEngine.Camera;
    public class UiBookAnimator : MonoBehaviour
    {
        [SerializeField]
        Animator cameraAnimator;
        [SerializeField]
        Animator bookPivotAnimator;
        [SerializeField]
        Animator bookAnimator;
        [SerializeField]
        GameObject World;

        public void Hide()
        {
            World.SetActive(false);
        }

        IEnumerator RotateAndBegin()
        {
            yield return new WaitForSeconds(.05f);
            cameraAnimator.enabled = true;
            cameraAnimator.Play("SuperBookCameraStart");
            bookPivotAnimator.Play("OpenBook");
            yield return new WaitForSeconds(.8f);
            bookAnimator.Play("Open");
            yield return new WaitForSeconds(.5f);

            World.SetActive(true);
            Camera.main.gameObject.GetComponent<PostProcessDOF>().enabled = true;
        }

        void OnEnable()
        {
            StartCoroutine(RotateAndBegin());
        }

        void Update()
        {

        }

    }
}
