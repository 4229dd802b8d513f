// A UI element that MouseCollider forwards mouse clicks and hovering to.
using UnityEngine;

namespace Melbetix.SuperLucky.Input
{
    public interface IMouseClickable
    {
        /// <summary>
        /// Called with the mouse position at the moment of the click.
        /// </summary>
        void OnClicked(Vector3 mousePosition);

        void OnMouseEntered(GameObject enteredObj);

        void OnMouseExited(GameObject exitedObj);
    }
}
