/*
 * Shows or hides groups of renderers depending on whether the main camera is inside an
 * axis-aligned box centred on this object. Start schedules CheckProximity through DelayedWork.
 * Each run tests the camera against this box and the linked boxes, releases dynamic renderers
 * whose rigidbody has left, updates the camera tags and, when the inside/outside state changes,
 * starts SwapRoutine, which fades the barriers and toggles the objects. Zones join the AllZones
 * list from StaticData on Awake and OnEnable and leave it on OnDisable, so the static
 * TryBoundsCapture can hand a renderer to the first zone that accepts it. A renderer is captured
 * only when it lies fully inside the box and no zone already holds it.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

public class VisibleZoneBoundingBox : MonoBehaviour
{
    /// <summary>
    /// Maps each tag, ignoring case, to the zones that currently contain the camera and carry that
    /// tag; a tag's key stays in the dictionary after its zones are removed, so HasTag has to look
    /// at the list contents.
    /// </summary>
    private class ZoneTagController
    {
        private Dictionary<string, List<VisibleZoneBoundingBox>> _tagHoldersByTag = new Dictionary<string, List<VisibleZoneBoundingBox>>(System.StringComparer.OrdinalIgnoreCase);

        public void AddTags(VisibleZoneBoundingBox box)
        {
            if (box == null)
                return;

            List<string> zoneTags = box.ZoneTags;

            for (int i = 0; i < box.ZoneTags.Count; i++)
            {
                string tag = zoneTags[i];
                // Null or empty tags are skipped; a tag repeated within one box does no harm
                // because the Contains check adds the box at most once.
                if (string.IsNullOrEmpty(tag))
                    continue;

                List<VisibleZoneBoundingBox> boxList;
                // TryGetValue leaves boxList null for a new tag, and the null check that follows
                // relies on this.
                _tagHoldersByTag.TryGetValue(tag, out boxList);
                if (boxList == null)
                {
                    boxList = new List<VisibleZoneBoundingBox>();
                    _tagHoldersByTag.Add(tag, boxList);
                }

                if (!boxList.Contains(box))
                {
                    boxList.Add(box);
                }
            }
        }

        /// <summary>
        /// Removing a box that is not listed does nothing, and an emptied list is left in place.
        /// </summary>
        public void RemoveTags(VisibleZoneBoundingBox box)
        {
            if (box == null)
                return;

            List<string> zoneTags = box.ZoneTags;

            for (int i = 0; i < box.ZoneTags.Count; i++)
            {
                string tag = zoneTags[i];
                if (string.IsNullOrEmpty(tag))
                    continue;

                List<VisibleZoneBoundingBox> boxList;
                _tagHoldersByTag.TryGetValue(tag, out boxList);
                if (boxList != null)
                {
                    boxList.Remove(box);
                }
            }
        }

        /// <summary>
        /// Returns true when at least one listed zone is non-null; a destroyed Unity object
        /// compares equal to null, so leftover entries are not counted. A null tag makes
        /// TryGetValue throw.
        /// </summary>
        public bool HasTag(string currentTag)
        {
            List<VisibleZoneBoundingBox> boxList;
            _tagHoldersByTag.TryGetValue(currentTag, out boxList);

            if (boxList == null)
                return false;

            for (int i = 0; i < boxList.Count; ++i)
            {
                if (boxList[i] != null)
                    return true;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Holds each registered zone once, in registration order, and that order decides which zone
    /// wins an auto capture.
    /// </summary>
    private class AllZones
    {
        private List<VisibleZoneBoundingBox> _visibleZones = new List<VisibleZoneBoundingBox>();

        public void Remove(VisibleZoneBoundingBox box)
        {
            _visibleZones.Remove(box);
        }

        public void Add(VisibleZoneBoundingBox box)
        {
            if (!_visibleZones.Contains(box))
                _visibleZones.Add(box);
        }

        /// <summary>
        /// Zones without CanReceiveAutoCapture are skipped. The first zone that captures ends the
        /// search: with overlapping zones A then B, A takes the renderer, and B would refuse it
        /// anyway because A's HasCaptured is true.
        /// </summary>
        public bool TryCapture(Renderer meshRenderer)
        {
            for (int i = 0; i < _visibleZones.Count; i++)
            {
                VisibleZoneBoundingBox zoneBox = _visibleZones[i];
                if (zoneBox == null)
                    continue;
                if (!zoneBox.CanReceiveAutoCapture)
                    continue;
                if (zoneBox.TryCapture(meshRenderer))
                {
                    // Registering a captured renderer under a moving rigidbody lets CheckProximity
                    // release it later, once the body leaves the box.
                    zoneBox.CheckRendererForDynamics(meshRenderer);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries every renderer under the object and returns true if even one is captured, although
        /// the others may have failed.
        /// </summary>
        public bool TryCapture(GameObject go)
        {
            bool success = false;
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                if (TryCapture(renderers[i]))
                    success = true;
            }

            return success;
        }
    }

    public static bool TryBoundsCapture(Renderer meshRenderer)
    {
        return StaticData.Get<AllZones>().TryCapture(meshRenderer);
    }

    public static bool TryBoundsCapture(GameObject go)
    {
        return StaticData.Get<AllZones>().TryCapture(go);
    }

    private bool _containsCamera;
    /// <summary>
    /// The setter only acts on a change. Setting true twice calls AddTags once, and setting false
    /// after that calls RemoveTags once.
    /// </summary>
    public bool ContainsCamera
    {
        get { return _containsCamera; }
        set
        {
            if (_containsCamera != value)
            {
                _containsCamera = value;

                if (_containsCamera)
                    AddTags();
                else
                    RemoveTags();
            }
        }
    }

    public Color Color = Color.white;
    public Vector3 Size = Vector3.one;

    public bool DoCapture;
    /// <summary>
    /// Only zones with this flag take part in the static TryBoundsCapture; calling the public
    /// TryCapture directly ignores it.
    /// </summary>
    public bool CanReceiveAutoCapture = false;

    // Temporary, used to calculate total capture size.
    public int CalculatedTotalCapturedTriangles;
    public bool RecalculateTotalCapturedTriangles;

    public List<string> ZoneTags = new List<string>();

    /// <summary>
    /// When the camera is outside this box but inside any linked box, the renderers stay shown; the
    /// tags still follow only this box.
    /// </summary>
    public List<VisibleZoneBoundingBox> LinkedBounds = new List<VisibleZoneBoundingBox>();

    /// <summary>
    /// These renderers are never tested against the bounds, are toggled together with Captured, and
    /// count as taken by HasCaptured for every zone.
    /// </summary>
    public List<Renderer> ManuallyIncluded = new List<Renderer>();

    public List<FlashColorController> FadingBarriers = new List<FlashColorController>();

    public List<Renderer> Captured = new List<Renderer>();

    /* Dynamic Objects */
    private List<KeyValuePair<Transform, List<Renderer>>> _dynamicRenderers = new List<KeyValuePair<Transform, List<Renderer>>>();
    /* End Dynamic Objects */
    
    private bool _active = true;
    /// <summary>
    /// Forces the first CheckProximity to start a swap, even when the result matches the initial
    /// _active value of true.
    /// </summary>
    private bool _activeEvaluated = false;
    /// <summary>
    /// Start combines the barrier locks in here. While it reports locked, CheckProximity starts no
    /// swap and SwapRoutine holds off hiding.
    /// </summary>
    private ObjectLock _rendererLock = new ObjectLock();
    public ObjectLock RendererLock { get { return _rendererLock; } }
    

    /// <summary>
    /// Tags provide a way to quickly check if something is in your zone,
    /// without calculating zone bounds.
    /// We expect the same tag to be added several times without conflict.
    /// So just because you have a tag here doesn't mean you are IN a zone of that type -
    /// you could be nested well within a zone that is in a zone that applies the tag.
    /// </summary>
    /// <param name="tagName">Case insensitive tag name.</param>
    /// <returns></returns>
    public static bool HasTag(string tagName)
    {
        return StaticData.Get<ZoneTagController>().HasTag(tagName);
    }

    void AddTags()
    {
        StaticData.Get<ZoneTagController>().AddTags(this);
    }

    void RemoveTags()
    {
        StaticData.Get<ZoneTagController>().RemoveTags(this);
    }

    void Awake()
    {
        // Both Awake and OnEnable register; Add ignores duplicates, so the enable that follows
        // Awake does not register the zone twice.
        StaticData.Get<AllZones>().Add(this);
    }

    void OnEnable()
    {
        StaticData.Get<AllZones>().Add(this);
    }

    void OnDisable()
    {
        if (!StaticData.HasInstance)
            return; // We are in the middle of destroying.
        RemoveTags();
        // The field is reset directly rather than through the property, which would call
        // RemoveTags a second time; after re-enabling, the next check with the camera inside adds
        // the tags again.
        _containsCamera = false;
        StaticData.Get<AllZones>().Remove(this);
    }

    /// <summary>
    /// Groups renderers by the transform of their rigidbody. A nullable pair is used because
    /// KeyValuePair is a struct and cannot be null, and because the stored list is a reference,
    /// adding to rendererList afterwards updates the entry already in _dynamicRenderers.
    /// </summary>
    private void AddDynamicRenderer(Transform rootTransform, Renderer targetRenderer)
    {
        if (rootTransform == null)
            return;
        if (targetRenderer == null)
            return;

        KeyValuePair<Transform, List<Renderer>>? pairByTransform = null;
        for (int i = 0; i < _dynamicRenderers.Count; ++i)
        {
            var pair = _dynamicRenderers[i];
            if (pair.Key == rootTransform)
            {
                pairByTransform = pair;
                break;
            }
        }

        if (!pairByTransform.HasValue)
        {
            pairByTransform = new KeyValuePair<Transform, List<Renderer>>(rootTransform, new List<Renderer>());
            _dynamicRenderers.Add(pairByTransform.Value);
        }

        List<Renderer> rendererList = pairByTransform.Value.Value;
        if (!rendererList.Contains(targetRenderer))
        {
            rendererList.Add(targetRenderer);
        }
    }

    public Bounds GetBounds()
    {
        // Size is the full extent and rotation and scale are ignored: Size (2,2,2) at the origin
        // spans -1 to 1 on each axis.
        return new Bounds(transform.position, Size);
    }

    public bool HasCaptured(Renderer targetRenderer)
    {
        if (targetRenderer == null)
            return false;

        if (Captured.Contains(targetRenderer))
            return true;

        if (ManuallyIncluded.Contains(targetRenderer))
            return true;

        return false;
    }

    /// <summary>
    /// Only a renderer whose rigidbody is non-kinematic is treated as dynamic; static or kinematic
    /// objects stay captured for good.
    /// </summary>
    private void CheckRendererForDynamics(Renderer targetRenderer)
    {
        Rigidbody rb = HelperFunctions.FindComponentUpwards<Rigidbody>(targetRenderer, false);
        if (rb == null)
            return;

        if (rb.isKinematic)
            return;

        AddDynamicRenderer(rb.transform, targetRenderer);
    }

    /// <summary>
    /// Runs once before the proximity checks begin. It adds the barrier locks, removes captured
    /// renderers that opt out through ZoneCaptureSettings, and registers the dynamic renderers.
    /// </summary>
    void Start ()
    {
        for (int i = 0; i < FadingBarriers.Count; ++i)
        {
            var b = FadingBarriers[i];
            if (b == null)
                continue;

            _rendererLock.AddLock(b.Lock);
        }

        // Iterating backwards lets RemoveAt drop an element without skipping the one after it.
        for (int i = Captured.Count - 1; i >= 0; i--)
        {
            var r = Captured[i];
            if (r == null)
                continue;

            ZoneCaptureSettings captureSettings = r.GetComponent<ZoneCaptureSettings>();
            if (captureSettings != null && captureSettings.DoNotCaptureMe)
            {
                Captured.RemoveAt(i);
                continue;
            }

            CheckRendererForDynamics(r);
        }

        for(int i = 0; i < ManuallyIncluded.Count; i++)
        {
            var r = ManuallyIncluded[i];
            if (r == null)
                continue;

            CheckRendererForDynamics(r);
        }

        DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckProximity), 10);
    }

    void SetRendererState(Renderer currentRenderer, bool state)
    {
        if (currentRenderer == null)
            return;

        // When a rigidbody is found, its whole GameObject is toggled, so the entire body appears
        // or vanishes together; otherwise only the renderer's own object is toggled.
        Rigidbody rb = HelperFunctions.FindComponentUpwards<Rigidbody>(currentRenderer, false);
        if (rb != null)
        {
            rb.gameObject.SetActive(state);
        }
        else
        { 
           currentRenderer.gameObject.SetActive(state);
        }
    }

    void SetRendererState(bool state)
    {
        for (int i = 0; i < Captured.Count; ++i)
        {
            SetRendererState(Captured[i], state);
        }

        for(int i = 0; i < ManuallyIncluded.Count; ++i)
        {
            SetRendererState(ManuallyIncluded[i], state);
        }
    }

    private bool AnyFadeBarriersLocked()
    {
        for (int i = 0; i < FadingBarriers.Count; i++)
        {
            var barrier = FadingBarriers[i];
            if (barrier == null)
                continue;

            if (barrier.Lock.IsLocked)
            {
                return true;
            }
        }

        return false;
    }

    IEnumerator SwapRoutine(bool contained)
    {
        // _active is set at once so the next CheckProximity sees no change and does not start a
        // second routine while this one is waiting.
        _active = contained;
        _activeEvaluated = true;
        for (int i = 0; i < FadingBarriers.Count; i++)
        {
            var barrier = FadingBarriers[i];
            if (barrier == null)
                continue;

            // Entering passes 1 then 0 to FadeAlpha and leaving passes 0 then 1, each with 0.35.
            barrier.FadeAlpha(_active ? 1 : 0, _active ? 0 : 1, 0.35f);
        }

        // Only hiding waits: while the lock is held, the routine checks again every 0.1 seconds,
        // and showing goes ahead at once.
        while ((!contained && RendererLock.IsLocked))
        {
            yield return new WaitForSeconds(0.1f);
        }

        SetRendererState(_active);
    }

    /// <summary>
    /// Takes the renderer out of both lists, so this zone no longer toggles it, and by default
    /// re-enables the renderer component.
    /// </summary>
    void RemoveRenderer(Renderer targetRenderer, bool enableIt = true)
    {
        if (targetRenderer == null)
            return;

        ManuallyIncluded.Remove(targetRenderer);
        Captured.Remove(targetRenderer);

        if (enableIt)
            targetRenderer.enabled = true;
    }

    void CheckForContainsCamera()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
            return;

        var pos = mainCamera.transform.position;

        var bounds = GetBounds();
        
        ContainsCamera = bounds.Contains(pos);
    }

    void CheckProximity()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
            return;

        var pos = mainCamera.transform.position;

        bool contained = false;

        var bounds = GetBounds();
        if (bounds.Contains(pos))
        {
            contained = true;
        }

        // Walking backwards keeps RemoveAt safe. An entry whose root has been destroyed, or whose
        // root position is outside the box, has all its renderers released and is then dropped.
        // For example, a body rolling out of the zone stops being hidden along with the zone.
        for (int i = _dynamicRenderers.Count - 1; i >= 0 && _dynamicRenderers.Count > 0; --i)
        {
            var pair = _dynamicRenderers[i];
            if (pair.Key == null || !bounds.Contains(pair.Key.position))
            {
                var rendererList = pair.Value;
                for (int j = 0; j < rendererList.Count; ++j)
                {
                    RemoveRenderer(rendererList[j]);
                }
                _dynamicRenderers.RemoveAt(i);
            }
        }

        // The tags follow this box alone and are set before the linked bounds are checked.
        ContainsCamera = contained;

        if (!contained)
        {
            for (int i = 0; i < LinkedBounds.Count; ++i)
            {
                var b = LinkedBounds[i];
                if (b == null)
                    continue;
                if (b.GetBounds().Contains(pos))
                {
                    contained = true;
                    break;
                }
            }
        }

        // A swap starts on a change or on the first evaluation; while the lock is held it is
        // skipped, and a later run tries again.
        if ((contained != _active) || !_activeEvaluated)
        {
            if (!RendererLock.IsLocked)
            {
                StartCoroutine(SwapRoutine(contained));
            }
        }
    }

    public bool TryCapture(Renderer meshRenderer)
    {
        // Checks against every active zone in the scene found by FindObjectsOfType, so a renderer
        // that any other zone holds is refused here.
        return TryCapture(meshRenderer, GetBounds(), FindObjectsOfType<VisibleZoneBoundingBox>());
    }

    /// <summary>
    /// In order, the checks reject a disabled renderer, an inactive object, an opt-out setting and
    /// a renderer already held by any zone, including this one, before the bounds test runs.
    /// </summary>
    bool TryCapture(Renderer meshRenderer, Bounds bounds, VisibleZoneBoundingBox[] allBounds)
    {
        if (!meshRenderer.enabled)
        {
            return false;
        }

        if (!meshRenderer.gameObject.activeInHierarchy)
        {
            return false;
        }

        ZoneCaptureSettings captureSettings = meshRenderer.GetComponent<ZoneCaptureSettings>();
        if (captureSettings != null && captureSettings.DoNotCaptureMe)
        {
            return false;
        }

        bool alreadyCaptured = false;
        for (int i = 0; i < allBounds.Length; ++i)
        {
            if (allBounds[i].HasCaptured(meshRenderer))
            {
                alreadyCaptured = true;
                break;
            }
        }

        if (alreadyCaptured)
        {
            return false;
        }

        Vector3 min = meshRenderer.bounds.min;
        Vector3 max = meshRenderer.bounds.max;

        // Invalid render bounds for lens flare.
        if (meshRenderer is ParticleSystemRenderer)
        {
            // A particle renderer is tested as a 1x1x1 box at its transform position, so that
            // position must lie at least 0.5 inside each face.
            Bounds flareBounds = new Bounds(meshRenderer.transform.position, Vector3.one);

            min = flareBounds.min;
            max = flareBounds.max;
        }

        // Because the zone box is axis-aligned, having both corners inside means the renderer's
        // whole box is inside. Example: Size (4,4,4) at the origin spans -2 to 2, so a renderer
        // with max (3,1,1) is rejected.
        if (!bounds.Contains(min))
        {
            return false;
        }

        if (!bounds.Contains(max))
        {
            return false;
        }

        Captured.Add(meshRenderer);

        return true;
    }
}
