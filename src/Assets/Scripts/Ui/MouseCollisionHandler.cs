/*
 * Relays mouse enter, exit and over events from this object's collider to a parent MouseCollider,
 * passing its own GameObject on enter and exit.
 */
namespace Melbetix.SuperLucky.Ui
{
	using Melbetix.SuperLucky.Input;
	using UnityEngine;

	public class MouseCollisionHandler : MonoBehaviour
	{
		private MouseCollider _parentCollider;

		public MouseCollider ParentCollider
		{
			private get { return _parentCollider; }
			set { _parentCollider = value; }
		}

		private void OnMouseEnter()
		{
			// ParentCollider must be assigned before the first mouse event arrives.
			_parentCollider.OnChildMouseEnter(this.gameObject);
		}

		private void OnMouseExit()
		{
			_parentCollider.OnChildMouseExit(this.gameObject);
		}

		private void OnMouseOver()
		{
			_parentCollider.OnChildMouseOver();
		}
	}
}
