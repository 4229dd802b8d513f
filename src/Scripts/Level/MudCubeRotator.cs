/*
 * Builds a row of cubes when the level loads and then runs a repeating roll animation with a pause
 * between rolls. Awake shows or hides the anchor's floor tile, clones the cube prefab outward on
 * both sides under the first child and places extra objects. Start sets the animator speed, waits
 * the start delay and then the upright time before firing the roll trigger. EndOfRollEvent
 * restarts that pause, so the loop keeps going for as long as that event is raised at the end of
 * each roll.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.Assets.SuperLucky.Gameplay.Platforms
{
	public class MudCubeRotator : MonoBehaviour
	{	
		[SerializeField]
		[Tooltip("This is the number of cubes that will appear on EACH side of the anchor. A value of one will result in 3 cubes.")]
	   	private int NumberOfCubes = 1;
	
		[SerializeField]
	    [Tooltip("This is the amount of time to wait before rolling over.")]
	   	private float UprightTime = 2f;
	
		[SerializeField]
	    [Tooltip("This is the amount of time to wait animation begins.")]
	   	private float StartDelay = 0f;
	
		[SerializeField] 
	    private Transform CubePrefab;
	
	    [SerializeField]
	    [Range(0.1f, 2f)]
	    private float Speed = 1f;
	
		[SerializeField]
		private bool OneSided = false;
	
		[SerializeField]
	    [Tooltip("This object will spawn on every tile (only on one side).")]
	    private Transform ExtraObject;
	
	    [SerializeField]
		private bool ExtraObjectDetach = false;
	
	    [SerializeField]
	    private Vector3 ExtraObjectOffset = Vector3.zero;
	
	    [SerializeField]
	    private bool OnlyOneExtraObject = false;
	
	    private Animator _myAnimator;
	
	    private float _cubeWidth = 4.5f;
	    private float _cubeHeight = 2.25f;
	
	    // Use this for initialization
	    private void Awake()
	    {
	        // The floor is found through a fixed child path, so the prefab hierarchy must match it
	        // or the lookup fails.
	        var floor = base.transform.GetChild(0).GetChild(0).GetChild(0).transform.Find("Floor").gameObject;
	        HandleOneSided(floor);
	        SpawnCubes(1, "WallE");
	        SpawnCubes(-1, "WallW");
	
	        SpawnExtraObjects(base.transform.GetChild(0).GetChild(0));
	    }
	
	    private void SpawnCubes(int direction, string endCap)
	    {
	        // With NumberOfCubes = 2 and direction 1, cubes go to local x = 4.5 and 9 at y = 2.25;
	        // zero or a negative count spawns nothing on that side.
	        for (var i = 1; i < NumberOfCubes+1; i++)
	        {
	            var loc = new Vector3(direction * i * _cubeWidth, _cubeHeight, 0);
	            var newCube = Instantiate(CubePrefab, loc, transform.rotation);
	            // The local position is set again after parenting so that the cube sits relative
	            // to the first child.
	            newCube.parent = transform.GetChild(0);
	            newCube.transform.localPosition = loc;
	            newCube.transform.localScale = newCube.parent.transform.localScale;
	
	            var floor = newCube.GetChild(0).transform.Find("Floor").gameObject;
	            HandleOneSided(floor);
	
	            if (!OnlyOneExtraObject)
	            {
	                SpawnExtraObjects(newCube);
	            }
	            // Only the outermost cube on each side turns on its end cap: WallE on the positive
	            // side and WallW on the negative side.
	            if (i == NumberOfCubes)
	            {
	                floor = newCube.GetChild(0).transform.Find(endCap).gameObject;
	
	                if (floor != null)
	                {
	                    floor.SetActive(true);
	                }
	            }
	        }
	    }
	
	    private void HandleOneSided(GameObject tile)
	    {
	        if (tile != null)
	        {
	            // A tile is active exactly when OneSided is set.
	            tile.SetActive(OneSided);
	        }
	    }
	
	    private void SpawnExtraObjects(Transform cube)
	    {
	        if (ExtraObject != null)
	        {
	            // The offset is added to the cube's local position and reapplied after parenting;
	            // when the object is detached, it keeps the world position it had under the first
	            // child.
	            var newPos = cube.localPosition + ExtraObjectOffset;
	            var go = Instantiate(ExtraObject, newPos, cube.rotation);
	            go.parent = transform.GetChild(0);
	            go.transform.localPosition = newPos;
				if (ExtraObjectDetach)
					go.parent = null;
	        }
	    }
	
	    private void Start()
	    {
	        _myAnimator = GetComponent<Animator>();
	        if (_myAnimator != null)
	        {
	            _myAnimator.SetFloat("SpeedMultiplier", Speed);
	        }
	        StartCoroutine(DelayedAnimation());
	    }
	
	    private IEnumerator DelayedAnimation()
	    {
	        yield return new WaitForSeconds(StartDelay);
	        StartCoroutine(PauseAnimation());
	    }
	
	    /// <summary>
	    /// Raised when a roll ends, and it schedules the next roll.
	    /// </summary>
	    private void EndOfRollEvent()
	    {
	        StartCoroutine(PauseAnimation());
	    }
	
	    private IEnumerator PauseAnimation()
	    {
	        // With UprightTime 2 and Speed 0.5, this waits 4 seconds.
	        yield return new WaitForSeconds(UprightTime/Speed);           // Scale Wait Time by Speed of animation
	        _myAnimator.SetTrigger("Roll");
	    }
	
	    private void OnDrawGizmos()
	    {
	        Vector3 a = Vector3.zero;
	        Vector3 b = Vector3.zero;
	
	        // With one cube and scale 1, the line reaches 4.5 + 2.25 = 6.75 units on each side.
	        a.x += NumberOfCubes * (_cubeWidth) * (transform.localScale.x) + _cubeWidth/2f;
	        b.x -= NumberOfCubes * (_cubeWidth) * (transform.localScale.x) + _cubeWidth/2f;
	
	        Gizmos.color = Color.yellow;
	        Gizmos.matrix = transform.localToWorldMatrix;
	        Gizmos.DrawLine(a, b);
	    }
	}
}
