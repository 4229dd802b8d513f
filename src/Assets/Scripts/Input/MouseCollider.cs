/*
 * Gives a mesh-based object mouse hit areas and turns Unity mouse messages into calls on one
 * IMouseClickable receiver. On Start it adds a BoxCollider sized to each child mesh, or only to a
 * slider's clickable mesh, and adds a MouseCollisionHandler pointing back here on the same object.
 * The collider with the largest world size is kept in Collider. Enter, exit and left-click events
 * from this object or relayed from other objects all go to the same receiver, and clicks are
 * limited to one per frame.
 */
namespace Melbetix.SuperLucky.Input
{
	using System.Collections.Generic;
	using UnityEngine;

	public class MouseCollider : MonoBehaviour
	{
		public BoxCollider Collider { get; private set; }

		private void Start()
		{
			// Colliders are built before the default receiver is chosen, and a receiver already
			// assigned through SetClickReceiver is kept instead of this object.
			InitializeBoxColliders();
			if (_clickReceiver == null) {
				SetClickReceiver(gameObject);
			}
		}

		private void InitializeBoxColliders()
		{
			UISlider slider = gameObject.GetComponent<UISlider>();
			if (slider != null)
			{
				// Starts at zero, so the first mesh with any nonzero size becomes Collider unless
				// a larger one follows.
				float largestColliderSqrMag = 0.0f;
				MeshFilter meshFilter = slider.MouseClickable.GetComponent<MeshFilter>();

				AddMouseCollision(meshFilter, ref largestColliderSqrMag);
			}
			else
			{
				MeshFilter[] childMeshes = gameObject.GetComponentsInChildren<MeshFilter>();

				float largestColliderSqrMag = 0.0f;

				for (int i = 0; i < childMeshes.Length; ++i)
				{
					MeshFilter meshFilter = childMeshes[i];
					AddMouseCollision(meshFilter, ref largestColliderSqrMag);
				}
			}
		}

		private void AddMouseCollision(MeshFilter meshFilter, ref float largestColliderSqrMag)
		{
			BoxCollider boxCollider = meshFilter.gameObject.AddComponent<BoxCollider>();
			meshFilter.gameObject.AddComponent<Melbetix.SuperLucky.Ui.MouseCollisionHandler>().ParentCollider = this;
			// Mesh bounds are in the mesh's local space, which the collider on the same object
			// shares, so the box wraps the mesh before any scaling.
			boxCollider.size = meshFilter.mesh.bounds.size;
			boxCollider.center = meshFilter.mesh.bounds.center;

			// Size is taken into world space so scale counts: a 1x1x1 box scaled by 2 gives 12 and
			// beats an unscaled 3x0x0 box at 9.
			float boxSqrMag = meshFilter.transform.TransformVector(boxCollider.size).sqrMagnitude;
			if (boxSqrMag > largestColliderSqrMag)
			{
				Collider = boxCollider;
				largestColliderSqrMag = boxSqrMag;
			}
		}

		private int _onClickSentLastFrame = -1;
		private IMouseClickable _clickReceiver;

		public void SetClickReceiver(GameObject receiverObj) {
			if (receiverObj != null) {
				// Only the first match is used, and a null or empty result leaves the previous
				// receiver in place.
				List<IMouseClickable> receiverObjs = HelperFunctions.GetInterfacesInChildren<IMouseClickable>(receiverObj);
				if (receiverObjs != null && receiverObjs.Count > 0) {
					_clickReceiver = receiverObjs[0];
				}
			}
		}

		public void OnChildMouseEnter(GameObject go) {
			if (_clickReceiver != null) {
				_clickReceiver.OnMouseEntered(go);
			}
		}

		public void OnChildMouseExit(GameObject go) {
			if (_clickReceiver != null) {
				_clickReceiver.OnMouseExited(go);
			}
		}

		public void OnChildMouseOver() {
			if (UIInputManager.MouseClickLeft.WasPressed) {
				TryTriggerOnClicked();
			}
		}

		public void OnMouseEnter() {
			if (_clickReceiver != null) {
				_clickReceiver.OnMouseEntered(gameObject);
			}
		}

		public void OnMouseExit() {
			if (_clickReceiver != null) {
				_clickReceiver.OnMouseExited(gameObject);
			}
		}

		public void OnMouseOver() {
			if (UIInputManager.MouseClickLeft.WasPressed) {
				TryTriggerOnClicked();
			}
		}

		private void TryTriggerOnClicked() {
			// OnMouseOver and OnChildMouseOver can both fire in one frame; the frame stamp lets
			// only the first click through.
			if (_clickReceiver != null && _onClickSentLastFrame != Time.frameCount) {
				_onClickSentLastFrame = Time.frameCount;
				_clickReceiver.OnClicked(UnityEngine.Input.mousePosition);
			}
		}

	}
}
