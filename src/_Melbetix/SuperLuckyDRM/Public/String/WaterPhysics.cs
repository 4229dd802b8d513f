using UnityEngine;

public class WaterPhysics : MonoBehaviour
{
    Vector3 oldGravity;
	// Use this for initialization
    void Start () {
        oldGravity = Physics.gravity;
    }
	
	// Update is called once per frame
	void Update () {
        Physics.gravity = oldGravity / 2;
	}

    void OnDestroy()
    {
        Physics.gravity = oldGravity;
    }

}
