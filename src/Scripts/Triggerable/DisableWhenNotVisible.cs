using System.Collections.Generic;
using System.Linq;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Utility;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Melbetix.SuperLucky.Triggerable
{
    public class DisableWhenNotVisible : MonoBehaviour
    {
        [Tooltip(
            "Normally, visibility bounds are calculated by collecting all renderers in this object and children then creating a bounds large enough to represent the collection.  If this override is defined, we use that to generate the bounds instead")]
        public Collider ColliderOverride;

        // helpers
        private GameObject _trackingObject;
        private DisableOutsideOfLongRange _longRangeDisabler;
        private DisableWhenNotVisible _disableHelper;
        private Vector3 _scale; // stored and used for gizmos
        private Vector3 _positionOffset; // stored and used for gizmos
        public bool Visible;

        // attempt to create the helper object for visibility checks because MonoBehaviour's OnBecameVisible and OnBecameInvisible
        // are unreliable apparently.  If the bounds can't be calculated, the attached object is destroyed.
        private void Start()
        {
            if (_trackingObject != null /* we are a helper itself*/)
                return;

            if (!RecalculateScaleAndOffset())
            {
                // if we can't even calculate the scale or offset, self destruct.
                Destroy(gameObject);
                return;
            }

            GameObject helperGameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Destroy(helperGameObject.GetComponent<BoxCollider>());
            helperGameObject.name = "DisableWhenNotVisibleHelper";

            helperGameObject.transform.localScale = _scale;
            helperGameObject.transform.position = transform.position + _positionOffset;

            _disableHelper = helperGameObject.AddComponent<DisableWhenNotVisible>();
            _disableHelper._trackingObject = gameObject;
            _disableHelper._longRangeDisabler = HelperFunctions.FindComponent<DisableOutsideOfLongRange>(gameObject);

            MeshRenderer helperRenderer = helperGameObject.GetComponent<MeshRenderer>();
            Visible = helperRenderer.isVisible;
            if (!helperRenderer.isVisible) // if we didn't gather a true value with the initial check, let the helper toggle us.
            {
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (_disableHelper != null)
            {
                 _disableHelper.gameObject.transform.position = transform.position + _positionOffset;
            }
            else
            {
                if (_trackingObject == null)
                    Destroy(gameObject);
            }
        }

        private void OnBecameVisible()
        {
            Visible = true;

            if (_trackingObject != null)
            {
                if (_longRangeDisabler == null || !_longRangeDisabler.Disabled)
                    _trackingObject.SetActive(true);
            }
        }

        private void OnBecameInvisible()
        {
            Visible = false;

            if (_trackingObject != null)
                _trackingObject.SetActive(false);
        }

        private void OnDrawGizmos()
        {
            RecalculateScaleAndOffset();

            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(transform.position + _positionOffset, _scale);
        }

        // returns false if there is reason not to use this component
        private bool RecalculateScaleAndOffset()
        {
            // gathering renderers
            List<Renderer> renderers = new List<Renderer>();
            renderers.AddRange(GetComponentsInChildren<MeshRenderer>());
            renderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>());

            // Log error and return

            var staticRenderers = renderers
                .Where(r => r.isPartOfStaticBatch)
                .Select(r => r.gameObject.name)
                .ToArray();

            if (staticRenderers.Any())
            {
                DebugMelbetix.LogError("This component is unavailable due to static batched rendererers: " + string.Join(",", staticRenderers));
                return false;
            }

            // calculate scale from the collider if it's available, otherwise generate it from the renderers.

            Bounds bounds = ColliderOverride ? ColliderOverride.bounds : EffectUtil.CalculateBounds(renderers.ToArray());
            _scale = new Vector3(bounds.max.x - bounds.min.x, bounds.max.y - bounds.min.y, bounds.max.z - bounds.min.z);
            _positionOffset = bounds.center - transform.position;

            if (_scale.sqrMagnitude.IsZero())
            {
                DebugMelbetix.LogError("This component is unavailable due to zero scale");
                return false;
            }

            return true;
        }
    }
}
