/*
 * Each frame, a Back press raises a UIClickEvent for the assigned object, sent through that
 * object's transform.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Input;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{

	public class UIOnNavBack : MonoBehaviour
	{
        [SerializeField]
        private GameObject _navBackAction;

		// Update is called once per frame
		void Update()
	    {
		    // Unity's object truth test skips unassigned or destroyed targets, so nothing is sent.
		    if (_navBackAction)
		    {
		        if (UIInputManager.Back.WasPressed)
		        {
                    _navBackAction.transform.SendEvent(new UIClickEvent(_navBackAction));
		        }
		    }
		}
	}
}
