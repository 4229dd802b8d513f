/*
 * Temporarily moves a GameObject and its children to another layer, then restores each one's layer
 * after a delay. ApplyToObject adds one toggle component to each matching transform. Setup
 * switches the layer at once, and the Start coroutine waits Duration seconds, restores ReturnLayer
 * and removes the component.
 */
using UnityEngine;
using System.Collections;
using Melbetix.Unity;

namespace Melbetix.SuperLucky.Gameplay {
    public class TemporaryLayerToggle : MonoBehaviour {
        public float Duration { get; set; }
        public int ReturnLayer { get; set; }

        void Setup(int newLayer, float duration) {
            ReturnLayer = gameObject.layer;
            // An earlier toggle on the same object hands over its saved ReturnLayer and is
            // destroyed, so overlapping calls restore the original layer, not the temporary one.
            foreach (TemporaryLayerToggle other in GetComponents<TemporaryLayerToggle>()) {
                if (other != this) {
                    ReturnLayer = other.ReturnLayer;
                    Destroy(other);
                }
            }
            gameObject.layer = newLayer;
            Duration = duration;
        }

        // Use this for initialization
        IEnumerator Start() {
            // Unity runs Start after AddComponent returns, so Setup has already set Duration here.
            yield return new WaitForSeconds(Duration);
            gameObject.layer = ReturnLayer;
            Destroy(this);
        }

        static void ApplyToSingleObject(GameObject obj, int newLayer, float duration) {
            // add the component
            TemporaryLayerToggle layerToggle = obj.AddComponent<TemporaryLayerToggle>();

            // setup the component
            layerToggle.Setup(newLayer, duration);
        }

        public static void ApplyToObject(GameObject obj, int newLayer, float duration, int requiredMask = 0) {
            var subs = obj.GetComponentsInChildren<Transform>();
            for (int i = 0; i < subs.Length; i++) {
                // handle required mask
                if (requiredMask != 0) {
                    // For example, layer 8 gives mask 256, and the object is skipped unless bit 8
                    // is set in requiredMask. A requiredMask of zero includes every transform.
                    int mask = 1 << subs[i].gameObject.layer;
                    if ((mask & requiredMask) == 0) {
                        continue;
                    }
                }

                ApplyToSingleObject(subs[i].gameObject, newLayer, duration);
            }
        }
    }
}
