/*
 * Each frame until an object named BookPosition is found, puts this object on it: directly, or by
 * shifting ToMove by the offset from this transform to BookPosition.
 */
using UnityEngine;
using Melbetix.Unity;

public class PositionAtBookPositionObject : MonoBehaviour {
	public Transform ToMove;
	GameObject _bookPosition;

	void Reposition(){
		_bookPosition = GameObject.Find("BookPosition");

		if(_bookPosition == null){
			Melbetix.Unity.Debug.DebugMelbetix.LogError("No BookPosition object in scene!");
			return;
		}


		if(ToMove != null){
			ToMove.position += _bookPosition.transform.position - transform.position;
		} else {
			transform.position = _bookPosition.transform.position;
		}
	}


	void Update(){
		if(_bookPosition == null){
			Reposition();
		}
	}




}
