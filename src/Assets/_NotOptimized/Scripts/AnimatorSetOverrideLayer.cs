/*
 * Applies the configured weight to one animator layer each time the component is enabled.
 */
using UnityEngine;
public class AnimatorSetOverrideLayer : MonoBehaviour
{
    public int Layer;
    public float Weight;

    Animator animator;
    void OnEnable()
    {
        animator = GetComponent<Animator>();
        Debug.Log("Found " + animator);
        animator.SetLayerWeight(Layer, Weight);
    }
}
