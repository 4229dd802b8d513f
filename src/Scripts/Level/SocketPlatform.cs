/*
 * Drives the platform's Animator: it can start fully raised, and two handlers flip the north-south
 * and east-west "At Origin" booleans.
 */
using UnityEngine;

namespace Melbetix.Assets.SuperLucky.Gameplay.Platforms
{
	public class SocketPlatform : MonoBehaviour
	{
		[SerializeField]
		private bool StartRaised = false;
	
	    private Animator _myAnimator;
	    private bool _ignoreFirstNS = true;
	    private bool _ignoreFirstEW = true;
	
	
	    // Use this for initialization
	    private void Start()
	    {
	        _myAnimator = GetComponent<Animator>();
	        if (_myAnimator != null && StartRaised)
	        {
	            // Plays state "Up" on layer 2 at normalized time 1, its end, so the platform
	            // starts already raised.
	            _myAnimator.Play("Up", 2, 1f);
	        }
	    }
	
	    private void NorthSouthAnimEvent()
	    {
	        if (_myAnimator != null)
	        {
	            // The ignore flag alternates, so the parameter flips only on every second call:
	            // the first call is skipped, the second flips it, the third is skipped, and so on.
	            if (_ignoreFirstNS)
	            {
	                _ignoreFirstNS = !_ignoreFirstNS;
	                return;
	            }
	
	            _myAnimator.SetBool("NS At Origin", !_myAnimator.GetBool("NS At Origin"));
	            _ignoreFirstNS = !_ignoreFirstNS;
	        }
	    }
	
	    private void EastWestEvent()
	    {
	
	        if (_myAnimator != null)
	        {
	            if (_ignoreFirstEW)
	            {
	                _ignoreFirstEW = !_ignoreFirstEW;
	                return;
	            }
	
	            _myAnimator.SetBool("EW At Origin", !_myAnimator.GetBool("EW At Origin"));
	            _ignoreFirstEW = !_ignoreFirstEW;
	        }
	    }
	
	    private void OnDrawGizmos()
	    {
	        Gizmos.color = Color.green;
	        HelperFunctions.DrawGizmoWireCircle(transform.position, transform.localScale.x * 20.5f);
	    }
	}
}
