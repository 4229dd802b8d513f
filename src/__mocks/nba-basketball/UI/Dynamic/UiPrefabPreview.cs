/*
 * Shows a static copy of a prefab under an anchor and titles it with the prefab's name. The copy
 * is scaled so that its largest rendered side equals a set size. SetPreviewPrefab, or Start when
 * nothing is shown yet, calls RefreshVisual. RefreshVisual replaces the single instance held in
 * _currentVisual, makes the copy inert and measures its renderers. It then parents, scales and
 * optionally centres the copy.
 */
using UnityEngine;
using TMPro;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Records;

namespace Melbetix.SuperLucky.Ui
{
  public class UiPrefabPreview : MonoBehaviour
  {

    [SerializeField]
    private GameObject _prefabToPreview = null;
    [SerializeField]
    private Transform _previewAnchor = null;
    /// <summary>
    /// The one live preview instance; each refresh destroys it before building the next one.
    /// </summary>
    private GameObject _currentVisual = null;

    [SerializeField]
    private TextMeshPro _title = null;


    [SerializeField]
    private float _previewSize = 1;
    [SerializeField]
    private bool _centerPreview = true;
    public GameObject GetPrefabToPreview() { return _prefabToPreview; }
    private void SetTitle(string text)
    {
      if (_title == null)
        return;
      _title.text = text;
    }
    private void RefreshVisual()
    {
      // Unity's Destroy takes effect at the end of the frame, so the old copy can still be seen
      // for that frame.
      if (_currentVisual != null)
        Destroy(_currentVisual);

      if (_prefabToPreview == null)
      {
        SetTitle(string.Empty);
        return;
      }
      else
      {
        SetTitle(_prefabToPreview.name);
      }
      GameObject newVisual = _currentVisual = Instantiate(_prefabToPreview);

      {
        // Scripts, colliders and physics are switched off so the copy is only shown and cannot run
        // logic, collide or fall.
        Behaviour[] behaviours = newVisual.GetComponentsInChildren<Behaviour>();
        for (int i = 0; i < behaviours.Length; ++i)
        {
          behaviours[i].enabled = false;
        }
      }

      {
        Collider[] colliders = newVisual.GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; ++i)
        {
          colliders[i].enabled = false;
        }
      }

      {
        Rigidbody[] rigidbodies = newVisual.GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < rigidbodies.Length; ++i)
        {
          rigidbodies[i].isKinematic = true;
        }
      }

      {
        // Rotation is reset before measuring, because renderer bounds are axis-aligned boxes in
        // world space and would grow with any spin.
        Bounds bounds = default(Bounds);
        newVisual.transform.rotation = Quaternion.identity;
        Renderer[] meshRenderers = newVisual.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < meshRenderers.Length; ++i)
        {
          if (meshRenderers[i] is ParticleSystemRenderer)
            continue;
          // The default Bounds sits at the origin, so the first measured box replaces it instead
          // of being merged; merging would stretch the box out to the origin. Particle renderers
          // are left out of the measurement.
          if (Mathf.Approximately(bounds.size.sqrMagnitude, 0))
            bounds = meshRenderers[i].bounds;
          else
            bounds.Encapsulate(meshRenderers[i].bounds);
        }
        // Example: a _previewSize of 1 and bounds of 2 by 4 by 1 give 1 / 4 = 0.25.
        float previewScaleModifier = _previewSize / Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
        // Centring moves the pivot opposite to the bounds centre, scaled by the modifier: pivot at
        // the origin, centre at (0, 2, 0) and modifier 0.25 give a local position of (0, -0.5, 0).
        // The position is set before parenting with worldPositionStays false, so it becomes the
        // offset under the anchor.
        if (_centerPreview)
          newVisual.transform.localPosition = (newVisual.transform.position - bounds.center) * previewScaleModifier;
        else
          newVisual.transform.localPosition = Vector3.zero;

        // Falls back to this component's own transform when no anchor reference is set.
        newVisual.transform.SetParent(_previewAnchor ?? transform, false);
        newVisual.transform.localScale = newVisual.transform.localScale * previewScaleModifier;
        newVisual.transform.localRotation = Quaternion.identity;
      }
    }


    public void SetPreviewPrefab(GameObject prefab)
    {
      // Passing the prefab that is already shown does nothing, so the preview is not rebuilt.
      if (_prefabToPreview == prefab)
        return;
      _prefabToPreview = prefab;
      RefreshVisual();
    }

    void Start()
    {
      // Builds only if no earlier SetPreviewPrefab call has already produced a visual.
      if (_currentVisual == null && _prefabToPreview != null)
        RefreshVisual();
    }
  }
}
