/*
 * Spherical trigger points are kept in a static list while enabled. OverlapSphere lazily yields
 * each point whose radius overlaps the query sphere. It can also skip points where the query
 * position lies against requiredDirection.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melbetix;

public class PointTrigger : MonoBehaviour {
	public float Radius = 0.5f;

	void OnEnable() {
		_triggers.Add(this);
	}

	void OnDisable() {
		_triggers.Remove(this);
	}
			
	public bool DoesOverlapSphere(Vector3 position, float sphereRadius) {
		float radius = sphereRadius + Radius;
		// Squared distances avoid a square root. Radii 0.5 and 1 give a threshold of 2.25, so a
		// point 1.4 away overlaps and one 1.6 away does not.
		radius = radius * radius;
		return (position - transform.position).sqrMagnitude < radius;
	}
	
	static List<PointTrigger> _triggers = new List<PointTrigger>();
	
	public static IEnumerable<PointTrigger> OverlapSphere(Vector3 position, float sphereRadius, Vector3 requiredDirection = default(Vector3)) {
		int idx = 0;
		// A direction shorter than about 0.32, including the default zero vector, turns off the
		// direction filter.
		bool requireDirection = requiredDirection.sqrMagnitude > 0.1f;
		while (idx < _triggers.Count) {
			var trigger = _triggers[idx];
			if (trigger == null) {
				idx++;
				continue;
			}
			if (trigger.DoesOverlapSphere(position, sphereRadius)) {
				if (requireDirection) {
					var diff = position - trigger.transform.position;
					if (Vector3.Dot(diff, requiredDirection) < 0) {
						idx++;
						continue;
					}
				}
				yield return trigger;
			}
			idx++;
		}
	}
}
