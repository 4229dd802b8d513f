/*
 * Fills a line along the object's forward axis with prefab copies parented to it, starting
 * MinRange plus one random gap out and stepping by random gaps while still under MaxRange.
 */
using UnityEngine;

public class SpawnLineOfThings : MonoBehaviour {

	public GameObject Prefab;
	public float MinSpacing = 1f;
	public float MaxSpacing = 2f;
	public float MinRange = 1f;
	public float MaxRange = 5f;
	
	private Vector3 GetPosition(float offset){
		return this.transform.position + (this.transform.forward*offset);
	}
	
	private void SpawnThing(float offset){
		Vector3 pos = GetPosition(offset);
		GameObject go = GameObject.Instantiate(Prefab, pos, Quaternion.identity);
		go.transform.parent = this.transform;
	}
	
	void Start () {
		float pos = MinRange + Random.Range(MinSpacing, MaxSpacing);
			// Example: MinRange 1 and gaps of 1.5 place copies at 2.5 and 4, then 5.5 ends the
			// loop.
			while(pos < MaxRange){
				SpawnThing(pos);
				pos += Random.Range(MinSpacing, MaxSpacing);
			}
	}
	
}
