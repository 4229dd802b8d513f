using UnityEngine;

public class ObjectFadeOnTrigger : MonoBehaviour {
	
		// Use this for initialization
		void Start () {
			
		}
		
		// Update is called once per frame
		void Update () {
	   if(Input.GetMouseButtonUp(0))
		{
        Color c = GetComponent<Renderer>().material.color;
        c.a =  c.a - 0.1f;
        GetComponent<Renderer>().material.color = c;    

		}
		
	}
	
	}
