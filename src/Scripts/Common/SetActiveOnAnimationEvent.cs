/*
 * Four parameterless handlers, suited to being called by name as Unity animation events are, set a
 * primary or secondary target active or inactive. An unassigned target is ignored.
 */
using UnityEngine;

public class SetActiveOnAnimationEvent : MonoBehaviour {

	public GameObject TargetObject;
	public GameObject TargetObjectSecondary;

	void OnActivateObject()
	{
		if (TargetObject != null)
		{
			TargetObject.SetActive(true);
		}
	}

	void OnDeactivateObject()
	{
		if (TargetObject != null)
		{
			TargetObject.SetActive(false);
		}
	}

	void OnActivateObjectSecondary()
	{
		if (TargetObjectSecondary != null)
		{
			TargetObjectSecondary.SetActive(true);
		}
	}
	
	void OnDeactivateObjectSecondary()
	{
		if (TargetObjectSecondary != null)
		{
			TargetObjectSecondary.SetActive(false);
		}
	}
}
