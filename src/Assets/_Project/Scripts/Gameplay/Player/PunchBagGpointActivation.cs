/*
 * Keeps a context button fixed above its parent and scales it in or out when a ContextButtonEvent
 * arrives. Start caches the ScaleTo on MeshAnchor and registers the handler, so MeshAnchor must
 * carry that component before any event arrives. LateUpdate pins the world rotation to face
 * forward and places the button at the parent's position plus the offset from SetOffset.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Events;
using Melbetix.Unity;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Context
{
    public class ContextButton : Element
    {
        private ScaleTo scaleScript;
        [Tooltip("Anchor to attach the ContextButton. Must have the ScaleTo component")]
        public GameObject MeshAnchor;
        public GameObject ParticleEffectAnchor;

        Vector3 _initialOffset = Vector3.zero;

        // Use this for initialization
        void Start ()
        {
            scaleScript = MeshAnchor.GetComponent<ScaleTo>();
            Events.RegisterEventHandler<ContextButtonEvent>(OnContextButton);
        }

        public void SetOffset(Vector3 offset)
        {
            _initialOffset = offset;
        }
		
        public void UpdateTransform()
        {
            transform.rotation = Quaternion.LookRotation(Vector3.forward);
            if (transform.parent != null)
            {
                transform.position = transform.parent.position + _initialOffset;
            }
        }

		void LateUpdate () 
		{
            UpdateTransform();
        }

		/// <summary>
		/// Events this component sent itself are ignored. Other events scale the mesh, and the
		/// particles show only while it scales in.
		/// </summary>
		void OnContextButton(ContextButtonEvent e)
		{
            if (e.SourceComponent == this)
                return;

            scaleScript.DoScale(e.ScaleIn, e.Immediate);
			ParticleEffectAnchor.SetActive(e.ScaleIn);
		}
	}
}
