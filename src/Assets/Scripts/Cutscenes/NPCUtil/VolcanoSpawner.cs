/*
 * Fires rock prefabs in timed bursts: Update alternates an emitting phase lasting a random
 * EmissionDuration with an idle phase lasting a random EmissionDelay, and while emitting it
 * launches rocks at EmissionRate per second. Each rock starts at a random point within SpawnRadius
 * of the spawner. It is thrown in a high arc either to a ring around the spawner at LandHeight or
 * to a point around the camera or player.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Camera;

public class VolcanoSpawner : MonoBehaviour {
	public float LandHeight;
	public float AreaAroundMountain = 100f;
	
	public float MinimumAreaAroundMountain = 100f;
	
	public float AreaAroundCamera = 8f;
	public float AreaAroundPlayer = 16f;

    public float ChanceToLandNearCamera = 0f;
	
	public bool RandomDirection = true;
	
	public float EmissionRate = 10f;
	public float SpawnRadius = 4f;
	public GameObject RockPrefab;
	
	public float MinimumLaunchSpeed = 100f;
	public RangeValue EmissionDuration = new RangeValue(4f, 10f);
	public RangeValue EmissionDelay = new RangeValue(10f, 15f);
	private bool _emitting = false;
	/// <summary>
	/// Starts at zero, so the first Update begins emitting.
	/// </summary>
	private float _nextStateChange;
	private float _toEmit;
	
	private void LaunchSingle()
	{
		if(RockPrefab == null)
		{
			return;
		}
		
		// Both singletons are required, even when RandomDirection means neither is used for
		// aiming.
		if(CameraMotor.Instance == null)
		{
			return;
		}
		
		if(PlayerController.Instance == null)
		{
			return;
		}
		
		bool landNearCamera = Random.value < ChanceToLandNearCamera;
		
		Vector3 spawnPosition = this.transform.position + Quaternion.AngleAxis(Random.value*360f, Vector3.up) * Vector3.forward * (Random.value * SpawnRadius);
			
		GameObject rock = Instantiate(RockPrefab, spawnPosition, Quaternion.identity);
		Rigidbody rockBody = rock.GetComponent<Rigidbody>();
		// A prefab without a Rigidbody is left where it was created, unlaunched.
		if(rockBody == null)
		{
			return;
		}
		
		Vector3 landingPosition;
		float upperBound;
		float lowerBound;
		if(RandomDirection)
		{
			landingPosition = this.transform.position;
			landingPosition.y = LandHeight;

			upperBound = AreaAroundMountain;
            lowerBound = MinimumAreaAroundMountain;
		}
		else
		{
            float useBoundsRange = landNearCamera ? AreaAroundCamera : AreaAroundPlayer;
            upperBound = useBoundsRange;
            // Equal bounds put the landing exactly that far from the camera or player, in a random
            // direction.
            lowerBound = useBoundsRange;
            landingPosition = landNearCamera ? CameraMotor.Instance.transform.position : PlayerController.Instance.transform.position;
		}
		
        landingPosition += Quaternion.AngleAxis(Random.value * 360f, Vector3.up) * Vector3.forward * Random.Range(lowerBound, upperBound);

        HelperFunctions.LaunchAt(rockBody, landingPosition, true, MinimumLaunchSpeed);

        Vector3 facing = landingPosition - spawnPosition;
        facing.y = 0f;
       
        rock.transform.rotation = Quaternion.LookRotation(facing);
	
	}
	
	void Update()
	{
		if(_emitting)
		{
			// The frame that ends emitting still emits its share below.
			if(Time.time > _nextStateChange)
			{
				_emitting = false;
				_nextStateChange = Time.time + EmissionDelay.RandomInRange;
			}
			
			// Fractions carry over: at 10 per second with 0.016 s frames, 0.16 accumulates per
			// frame, so a rock fires about every seventh frame and the remainder is kept.
			_toEmit += EmissionRate * Time.deltaTime;
			
			if(_toEmit >= 1f)
			{
				int qty = (int)_toEmit;
				_toEmit -= qty;
				
				for(int i = 0; i < qty; ++i)
				{
					LaunchSingle();
				}
			}
		}
		else if(Time.time > _nextStateChange)
		{
			_emitting = true;
			_nextStateChange = Time.time + EmissionDuration.RandomInRange;
		}
	}
}
