/*
 * Repeatedly scans a snapshot of HiddenObject instances and fully reveals each hidden one that
 * lies within ConeRange of this object and within ConeHalfAngle of its forward axis. OnEnable
 * starts the coroutine. Work is spread across frames, with a quarter-second pause between passes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RevealHiddenObjectsInCone : MonoBehaviour
{
	public float ConeHalfAngle = 15.0f;
	public float ConeRange = 15.0f;

	IEnumerator CheckRoutine()
	{
		while (true)
		{
			List<HiddenObject> toCheck = HiddenObject.GetCopyObjectList();
			int currentNumber = 0;
			for ( int i=0; i<toCheck.Count; i++) 
			{
				HiddenObject currentObject = toCheck[i];
				if ( currentObject == null )
				{
					continue;
				}

				if ( !currentObject.Hidden )
				{
					continue;
				}

				Vector3 offset = currentObject.transform.position - transform.position;
				// Squared lengths avoid a square root: with ConeRange 15, the limit is 225.
				if ( offset.sqrMagnitude < ConeRange * ConeRange )
				{
					float angle = Vector3.Angle( transform.forward, offset );
					if ( angle < ConeHalfAngle )
					{
						currentObject.FullReveal(true);
					}
				}

				currentNumber++;
				// The coroutine yields a frame after every six checked objects. Null entries and
				// revealed entries are skipped before counting.
				if (currentNumber > 5)
				{
					currentNumber = 0;
					yield return null;
				}
			}

			yield return new WaitForSeconds(0.25f);
		}
	}

	void OnEnable()
	{
		StartCoroutine( CheckRoutine() );
	}
}
