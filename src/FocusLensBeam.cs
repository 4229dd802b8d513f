using UnityEngine;

/// <summary>
/// Marker component: triggers detect beams by checking for this component.
/// </summary>
public class FocusLensBeam : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
    
}
