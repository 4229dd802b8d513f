/*
 * Publishes the global shader float "_GlobalSeeThroughValue" every frame. When CheckPlayer is on,
 * it casts a ray from this object toward the player's position plus TargetOffset. If something on
 * RaycastLayers is hit clearly short of that point, a private fade factor moves toward 1 over
 * FadeTime seconds; otherwise it moves back toward 0. The published value is Value multiplied by
 * that fade factor. When CheckPlayer is off, Value is published as is.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay;

namespace Melbetix.SuperLucky.Outline
{
    using Physics = UnityEngine.Physics;
    public class GlobalSeeThroughValue : MonoBehaviour
    {
        public Transform Target;
        public Vector3 TargetOffset = new Vector3(0, 1, 0);
        public LayerMask RaycastLayers;

        public float Value;
        public bool CheckPlayer = true;

        public float FadeTime = 1;
        float _fadeValue;

        void Start()
        {
        }

        void Update()
        {
            // Clamping writes back into the field, so an out-of-range inspector value is corrected
            // in place, not just for this frame.
            Value = Mathf.Clamp01(Value);

            if (CheckPlayer)
            {
                // Returning early leaves the global shader value at whatever was last set, and the
                // fade does not advance.
                if (PlayerController.Instance == null)
                    return;

                Target = PlayerController.Instance.transform;
                if (Target != null)
                {
                    bool isAnythingBlockingView = false;
                    RaycastHit info;
                    Vector3 position = transform.position;
                    Vector3 direction = Vector3.Normalize(Target.position + TargetOffset - transform.position);

                    // Does the ray hit anything on the raycast layers
                    if (Physics.Raycast(position, direction, out info, 1000f, RaycastLayers))
                    {
                        float dist = Vector3.Magnitude(Target.position + TargetOffset - transform.position);
                        // Hits within 2 units of the target point do not count as blocking, so
                        // geometry right at the player is ignored. For example, with the target 10
                        // units away, a hit at 8.5 is ignored and a hit at 7.9 blocks.
                        dist -= 2f;
                        if (info.distance < dist)
                        {
                            isAnythingBlockingView = true;
                        }
                    }

                    // if the target is blocked
                    if (isAnythingBlockingView)
                    {
                        if (FadeTime == 0)
                        {
                            _fadeValue = 1f;
                        }
                        else
                        {
                            // The fade moves at 1/FadeTime per second. With FadeTime 1 and
                            // deltaTime 0.02, it rises 0.02 per frame and goes from 0 to 1 in one
                            // second. FadeTime 0 is handled above as an instant snap, which also
                            // avoids dividing by zero.
                            _fadeValue = Mathf.Clamp01(_fadeValue + (1f / FadeTime) * Time.deltaTime);
                        }
                    }
                    else
                    {
                        if (FadeTime == 0)
                        {
                            _fadeValue = 0;
                        }
                        else
                        {
                            _fadeValue = Mathf.Clamp01(_fadeValue - (1f / FadeTime) * Time.deltaTime);
                        }
                    }

                    // Written only when a target exists, so the shader sees the ramped fade
                    // instead of a hard switch.
                    Shader.SetGlobalFloat("_GlobalSeeThroughValue", Value * _fadeValue);
                }
            }
            else
            {
                Shader.SetGlobalFloat("_GlobalSeeThroughValue", Value);
            }
        }
    }
}
