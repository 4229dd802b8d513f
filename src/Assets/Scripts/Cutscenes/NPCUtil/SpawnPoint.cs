/*
 * Abstract base for scene markers that call Spawn once when the object starts; Spawn and SpawnAt
 * do nothing here, so subclasses supply the spawning. GroundSpawnPoint drops the marker onto the
 * first collider directly below it.
 */
using UnityEngine;

public abstract class SpawnPoint : MonoBehaviour {
	
	[SerializeField] private UnityEngine.Texture2D _icon;
	[SerializeField] protected float GroundOffset = .5f;
	
	public void GroundSpawnPoint(){
	
		RaycastHit hit;
		// If the downward ray hits nothing, the position stays unchanged.
		if(Physics.Raycast(this.transform.position, -Vector3.up, out hit)){
			// Example: a hit at height 2 with GroundOffset 0.5 leaves the marker at height 2.5.
			this.transform.position = hit.point + Vector3.up * GroundOffset;	
		}
	
	}
	
	protected virtual void OnDrawGizmos()
	{
		if(_icon != null){
			Gizmos.DrawIcon(transform.position, _icon.name, true);
		}
		else{
			Gizmos.DrawSphere(transform.position, .25f);
		}
		
		// The red, green and blue rays show the local right, up and forward axes.
		Gizmos.color = Color.red;
		Gizmos.DrawRay(this.transform.position, this.transform.right);
		
		Gizmos.color = Color.green;
		Gizmos.DrawRay(this.transform.position, this.transform.up);
		
		Gizmos.color = Color.blue;
		Gizmos.DrawRay(this.transform.position, this.transform.forward);
	}
	
	// Use this for initialization
	void Start () {
		Spawn();
	}
	
	protected virtual void Spawn(){
	}
	
	protected virtual void SpawnAt(Vector3 spawnPosition){
	}
}
