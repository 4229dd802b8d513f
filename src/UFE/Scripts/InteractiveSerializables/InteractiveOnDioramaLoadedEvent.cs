/*
 * Activates the listed GameObjects when a DioramaLoadedEvent arrives whose DioramaName equals
 * PageName ignoring case, and deactivates them for any other diorama. Start registers the handler
 * on the global event node; while this object is inactive in the hierarchy, events change nothing.
 */
using System;
using UnityEngine;

using SimpleJSON;

using Melbetix.Unity;
using Melbetix.Unity.Events;

using System.Collections.Generic;

public class SetActiveOnDioramaLoadedEvent : Element {
	public string PageName;
	public List<GameObject> ObjectsToActivate = null;

    private void OnDioramaLoadedEvent(DioramaLoadedEvent e) {
		if (this == null)
			return;

		if(gameObject.activeInHierarchy == false)
			return;
		if (String.Equals (e.DioramaName, PageName, StringComparison.OrdinalIgnoreCase) == true) {
			SetObjectsActive (true);

		} else {
			SetObjectsActive (false);

		}
    }

	public void SetObjectsActive(bool state)
	{
		if (ObjectsToActivate == null)
			return;

		for(int i = 0 ; i < ObjectsToActivate.Count ; i++)
		{
			GameObject objectToActivate = ObjectsToActivate [i];
			if (objectToActivate == null)
				continue;
			
			objectToActivate.SetActive (state);

		}
	}
    void Start() {
        Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<DioramaLoadedEvent>(OnDioramaLoadedEvent);
    }
}
