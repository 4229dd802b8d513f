/*
 * Moves a projectile each frame according to one of several motion modes, and manages its spawn
 * effect, looping effect and sounds. Awake registers every assigned effect prefab with
 * PrefabPooler. WarmUp, which can run again each time the projectile is reused, picks the current
 * mode's sounds and effects, takes instances from the pool, parents them to the projectile and
 * starts the looping sound. Update moves the projectile straight ahead, along a sine or cosine
 * wave, or pinned to the ground by a downward ray. Collision events from Projectile drive bouncing
 * by setting an upward velocity.
 */
using UnityEngine;
using Melbetix.Unity;
using Melbetix.Unity.Utility;
using Melbetix.Superlucky.Effects;
using System;

namespace Melbetix.Unity.ProjectileSystem
{
	public class ProjectileMover : Element
	{
        /// <summary>
        /// A surface farther below than this counts as no surface, so FollowSurface treats the
        /// projectile as airborne when Projectile.UseGravity is set.
        /// </summary>
        private const float RayLength = 10.0f; // How far to ray cast downwards (arbitrarily chosen to be long)

        /// <summary>
        /// Chooses the branch taken in Update, SetPrefabsForMover, GetActiveEffect and
        /// OnCollisionStayAlive; Update has no case for Spline or Laser, so those two are not moved
        /// here.
        /// </summary>
        public enum ProjectileMoverType
		{
			Forward,
			SeekPlayer,
			Bounce,
			FollowSurface,
			Waveform,
			Spline,
            Laser
		};

        /// <summary>
        /// Read in every Update and in WarmUp; the effect instances taken in WarmUp match the type
        /// set at that moment.
        /// </summary>
        public ProjectileMoverType MoverType;

        [Header("Forward")]
        public GameObject ForwardSpawnEffect;
        public GameObject ForwardEffect;
        public string ForwardExistSound;
        public string ForwardStopSound;

        [Header ("Bounce")]
        public GameObject BounceSpawnEffect;
        public GameObject BounceEffect;
        /// <summary>
        /// Created with Instantiate, not taken from the pooler, so each copy lives independently.
        /// </summary>
        public GameObject BounceContactEffect = null; //spawned on each bounce

        public string BounceExistSound;
        public string BounceStopSound;
        public string BounceContactSound;
        /// <summary>
        /// Each bounce adds Random.Range(0, BounceHeightVariance) to BounceHeight, e.g. 3.5 with a
        /// variance of 1 gives an apex between 3.5 and 4.5.
        /// </summary>
        public float BounceHeightVariance;
        [Tooltip("If true, then after the first bounce the absolute Y position is tracked and each subsequent bounce brings the projectile back to that height")]
        public bool MaintainAbsoluteHeight;      

        [Header("SeekPlayer")]
        public GameObject SeekPlayerSpawnEffect;
        public GameObject SeekPlayerEffect;
        public string SeekPlayerExistSound;
        public string SeekPlayerStopSound;
        /// <summary>
        /// Passed only to LerpRotationToPlayer, and only when FollowPlayerLerpSpeed is above zero.
        /// </summary>
        public float DelayLerpTime;

        [Tooltip ("If true prevents this Projectile from moving along the Y axis. This allows for horizontal only target tracking.")]
        public bool LockVertical;

        [Header("FollowSurface")]
        public GameObject FollowSurfaceSpawnEffect;
        public GameObject FollowSurfaceEffect;
        public string FollowSurfaceExistSound;
        public string FollowSurfaceStopSound;
        public string FollowSurfaceContactSound;
        /// <summary>
        /// When grounded, the rotation is rebuilt so up matches the hit normal and forward is right
        /// crossed with that normal.
        /// </summary>
        public bool AlignToSurfaceNormal;

        [Tooltip("Start airborne (allowing gravity to pull us back to surface)")]
        public bool Airborne = false;

        [Header("Waveform")]
        public GameObject WaveformSpawnEffect;
        public GameObject WaveformEffect;
        public string WaveformExistSound;
        public string WaveformStopSound;
        /// <summary>
        /// Defaults to zero, so Waveform has no vertical motion unless this is set.
        /// </summary>
        public float VerticalSinWaveScale;
        /// <summary>
        /// Cosine starts at 1 when TimeAlive is 0, so the wave begins at full offset; sine begins
        /// at zero.
        /// </summary>
        public bool HorizontalUseCos = false;
        public bool VerticalUseCos = false;

        [Header ("Spline")]
        public GameObject SplineSpawnEffect;
        public GameObject SplineEffect;
        public string SplineExistSound;
        public string SplineStopSound;

        /// <summary>
        /// World units per second along transform.forward for every mode that Update moves.
        /// </summary>
        public float Speed = 1f;
        /// <summary>
        /// Desired apex above the contact point; OnCollisionStayAlive turns it into an upward
        /// launch speed.
        /// </summary>
        public float BounceHeight = 3.5f;
        public float SeekPlayerDistance = 30f;
        [Tooltip("How quickly we lerp our forward vector to point towards the player (-1 to disable)")]
        public float FollowPlayerLerpSpeed = -1.0f;
        /// <summary>
        /// Amplitude in world units of the sideways offset.
        /// </summary>
        public float HorizontalSinWaveScale = 1f;
        [Range(0, 10)]
        public float VerticalSinWaveFrequency = 1f;
        [Range(0, 10)]
        public float HorizontalSinWaveFrequency = 1f;

		// tracked variables for bounces
		private float _bounceSoundCooldown = 0.1f; 
		/// <summary>
		/// Starting at -1 means the first bounce always passes the cooldown check.
		/// </summary>
		private float _lastTimeBounceSoundPlayed = -1;
        /// <summary>
        /// Target apex height for MaintainAbsoluteHeight; _absoluteYSet is cleared in WarmUp so a
        /// reused projectile picks a new target.
        /// </summary>
        private float _absoluteY;
        private bool _absoluteYSet;
        /// <summary>
        /// Stays zero unless the mode is FollowSurface and a Collider is present.
        /// </summary>
        private float _halfHeight; // Half of the collider height, used for surface raycasts

        /// <summary>
        /// Call after the projectile's position, rotation and scale are set, since the effect
        /// instances are placed and sized from them; the collision handler is registered only on
        /// the first call across reuses.
        /// </summary>
        public void WarmUp ()
		{
            if (!_registeredEvent) {
                this.Events.RegisterEventHandler<Projectile.CollisionStayAliveEvent>(OnCollisionStayAlive);
            }
            _registeredEvent = true; //only register the event once
            _absoluteYSet = false;
            // Chosen before SetPrefabsForMover runs; for Laser this is null, so no exist effect is
            // created.
            _existVfx = GetActiveEffect(MoverType); //make the loop

            if (FollowPlayerLerpSpeed > 0)
            {
                // Turning toward the player is left to LerpRotationToPlayer; this class only moves
                // along whatever forward vector results.
                var lerpRot = HelperFunctions.EnsureComponent<Melbetix.Unity.Utility.LerpRotationToPlayer>(this.gameObject);
                lerpRot.SetValues(FollowPlayerLerpSpeed, SeekPlayerDistance, LockVertical, DelayLerpTime);
            }

            SetPrefabsForMover();

            if (_spawnVfx != null)
            {
                // Kept inactive until the setup below is done, and parented so it follows the
                // projectile; its scale is copied from the prefab.
                _spawnVfxInstance = PrefabPooler.Instance.GetPooledPrefab(_spawnVfx, this.gameObject.transform.position, this.gameObject.transform.rotation);
                _spawnVfxInstance.SetActive(false);
                _spawnVfxInstance.transform.parent = this.gameObject.transform;
                _spawnVfxInstance.transform.localScale = _spawnVfx.transform.localScale; 
            }

            if (_existVfx != null)
            {                
                _existVfxInstance = PrefabPooler.Instance.GetPooledPrefab(_existVfx, this.gameObject.transform.position, this.gameObject.transform.rotation);
                _existVfxInstance.SetActive(false);
                _existVfxInstance.transform.parent = this.gameObject.transform;
                // Unit local scale makes the effect inherit the projectile's own scale.
                _existVfxInstance.transform.localScale = Vector3.one;

                var particleSystems = GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particleSystems.Length; i++)
                {
                   var main = particleSystems[i].main;
                   // Start size becomes the mean of the three scale axes, e.g. a scale of (1, 2,
                   // 3) gives 2.
                   main.startSizeMultiplier = (this.gameObject.transform.localScale.x + this.gameObject.transform.localScale.y + this.gameObject.transform.localScale.z) / 3;
                }

                // Includes inactive trails and clears them, so a pooled trail does not draw a
                // streak from where it last was.
                var trails = GetComponentsInChildren<TrailRenderer>(true);
                for (int i = 0; i < trails.Length; i++)
                {
                    trails[i].Clear();
                }
            }

            if (_spawnVfxInstance != null)
            {
                _spawnVfxInstance.SetActive(true);
            }

            if (_existVfxInstance != null)
            {
                _existVfxInstance.SetActive(true);
            }

            // player looping sound, but only once. plays tied to the loop effect, so when it stops, the sounds stops.
            if (_loopEffect == null)
            {
                _loopEffect = LoopingEffect.Play(_existSound, this.transform);
            }

            _loopEffect.Play();

        }

        /// <summary>
        /// Copies the fields of the current mode into the shared _existSound, _stopSound,
        /// _contactSound and _spawnVfx; Laser, and _contactSound for modes other than Bounce and
        /// FollowSurface, keep whatever values were set before.
        /// </summary>
        private void SetPrefabsForMover ()
		{
			switch (MoverType)	{
				case ProjectileMoverType.Forward:
					_existSound = ForwardExistSound;
					_stopSound = ForwardStopSound;
					_spawnVfx = ForwardSpawnEffect;
                    break;

				case ProjectileMoverType.Bounce:
					_existSound = BounceExistSound;
					_stopSound = BounceStopSound;
					_contactSound = BounceContactSound;
					_spawnVfx = BounceSpawnEffect;
                    break;

				case ProjectileMoverType.SeekPlayer:
					_existSound = SeekPlayerExistSound;
					_stopSound = SeekPlayerStopSound;
					_spawnVfx = SeekPlayerSpawnEffect;
                    break;

				case ProjectileMoverType.FollowSurface:                    
					_existSound = FollowSurfaceExistSound;
					_stopSound = FollowSurfaceStopSound;
					_contactSound = FollowSurfaceContactSound;
					_spawnVfx = FollowSurfaceSpawnEffect;
                    Collider col = GetComponent<Collider>();
                    // Uses the world-space bounds, e.g. a collider 1 unit tall gives 0.5.
                    if (col != null) { _halfHeight = col.bounds.size.y * 0.5f; }
                    break;

				case ProjectileMoverType.Waveform:
					_existSound = WaveformExistSound;
					_stopSound = WaveformStopSound;
					_spawnVfx = WaveformSpawnEffect;
                    break;

				case ProjectileMoverType.Spline:
					_existSound = SplineExistSound;
					_stopSound = SplineStopSound;
					_spawnVfx = SplineSpawnEffect;
                    break;
				case ProjectileMoverType.Laser:
					break;

				default:
                    _existSound = ForwardExistSound;
                    _stopSound = ForwardStopSound;
                    _spawnVfx = ForwardSpawnEffect;
                    break;
			}
		}

        public void ReturnVfxToPool()
        {
            // Returns the instance only while it is still parented to this projectile.
            if (_existVfxInstance != null && _existVfxInstance.transform.parent == transform)
                PrefabPooler.Instance.ReturnPooledPrefab(_existVfx, _existVfxInstance);
        }

        private void ReturnSpawnVfx(GameObject go)
        {
            // Recomputes _spawnVfx from the current MoverType so the instance goes back under the
            // matching pool key.
            SetPrefabsForMover();
            PrefabPooler.Instance.ReturnPooledPrefab(_spawnVfx, go);
        }

        //basically to adhere to prefabpooler callback spec
        private GameObject CreateVfx(GameObject prefab)
        {
            GameObject go= GameObject.Instantiate(prefab);
            DestroyAfterSeconds das = go.GetComponent<DestroyAfterSeconds>();

            if (das != null)
            {
                das.SetDestroyCallback(g => PrefabPooler.Instance.ReturnPooledPrefab(prefab, g));
            }
            return go;
        }

        /// <summary>
        /// Callback the pooler runs on return; it resets the DestroyAfterSeconds timer so the next
        /// use gets a full lifetime.
        /// </summary>
        private void ReturnVfx(GameObject go)
        {
            DestroyAfterSeconds das = go.GetComponent<DestroyAfterSeconds>();

            if (das != null)
            {
                das.ResetLifetime();
            }
        }

        /// <summary>
        /// Maps a mode to its looping effect prefab; the default branch is reached only for values
        /// outside the declared enum.
        /// </summary>
        public GameObject GetActiveEffect (ProjectileMoverType moveType)
		{
			switch (moveType) {
				case ProjectileMoverType.Forward:
					return ForwardEffect;
				case ProjectileMoverType.Bounce:
					return BounceEffect;
				case ProjectileMoverType.SeekPlayer:
					return SeekPlayerEffect;
				case ProjectileMoverType.FollowSurface:
					return FollowSurfaceEffect;
				case ProjectileMoverType.Waveform:
					return WaveformEffect;
				case ProjectileMoverType.Spline:
					return SplineEffect;
				case ProjectileMoverType.Laser:
					return null;
				default:
					return ForwardEffect;
			}
		}
		/// <summary>
		/// Kept across pool reuse so the collision handler is not added twice.
		/// </summary>
		private bool _registeredEvent;
		/// <summary>
		/// Last offsets applied along right and up; each frame removes them before adding the new
		/// ones, so offsets never accumulate.
		/// </summary>
		private float _currentSinWaveHorizontal;
		private float _currentSinWaveVertical;
		private string _existSound;
		private string _stopSound;
		private string _contactSound;

		private LoopingEffect _loopEffect; 
		private GameObject _spawnVfx;
		private GameObject _existVfx;
		private GameObject _existVfxInstance;
		private GameObject _spawnVfxInstance;		

		/// <summary>
		/// Registers every assigned exist and spawn prefab with the pooler, using CreateVfx and
		/// ReturnVfx, so WarmUp can later fetch instances by prefab.
		/// </summary>
		private void RegisterAllPrefabs()
		{
            if (ForwardEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(ForwardEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (BounceEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(BounceEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (SeekPlayerEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(SeekPlayerEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (FollowSurfaceEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(FollowSurfaceEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (WaveformEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(WaveformEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (SplineEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(SplineEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (ForwardSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(ForwardSpawnEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (BounceSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(BounceSpawnEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (SeekPlayerSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(SeekPlayerSpawnEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (FollowSurfaceSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(FollowSurfaceSpawnEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (WaveformSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(WaveformSpawnEffect, CreateVfx, ReturnVfx, 10, 5);
            }

            if (SplineSpawnEffect != null)
            {
                PrefabPooler.Instance.RegisterPrefab(SplineSpawnEffect, CreateVfx, ReturnVfx, 10, 5);
            }
        }

        /// <summary>
        /// Stops only the looping sound; the LoopingEffect is kept for the next WarmUp.
        /// </summary>
        public void Stop ()
		{                   
			if (_loopEffect != null) 
			{
                _loopEffect.Stop(0);
            }
		}

	    /// <summary>
	    /// Runs once per component, before any WarmUp can take instances from the pool.
	    /// </summary>
	    void Awake()
		{
            RegisterAllPrefabs();
		}

		void OnDestroy()
		{
            Stop ();
		}

		void Update ()
		{
			switch (MoverType)
			{
				case ProjectileMoverType.Forward:
				case ProjectileMoverType.SeekPlayer:
					// SeekPlayer moves exactly like Forward; any homing comes from the rotation
					// applied by LerpRotationToPlayer.
					transform.position += transform.forward * Speed * Time.deltaTime;
					break;

				case ProjectileMoverType.Waveform:
                    // Waveform needs Projectile.TimeAlive; without a Projectile the object does
                    // not move at all.
                    Projectile pwave = GetComponent<Projectile>();
                    if (pwave == null) {
                        return;
                    }
                    transform.position += transform.forward * Speed * Time.deltaTime;
					// Net result is the straight path plus the current offset, e.g. sine,
					// frequency 1, scale 1 and TimeAlive of about 1.57 puts it 1 unit to the
					// right.
					transform.position -= transform.right * _currentSinWaveHorizontal;

                    if(HorizontalUseCos) { 
                        _currentSinWaveHorizontal = Mathf.Cos(pwave.TimeAlive * HorizontalSinWaveFrequency); 
                        _currentSinWaveHorizontal *= (HorizontalSinWaveScale);
                    }
                    else { 
                        _currentSinWaveHorizontal = Mathf.Sin(pwave.TimeAlive * HorizontalSinWaveFrequency);
                        _currentSinWaveHorizontal *= (HorizontalSinWaveScale);
                    }

                    transform.position += transform.right * _currentSinWaveHorizontal;

					transform.position -= transform.up * _currentSinWaveVertical;
                    if (VerticalUseCos) { 
                        _currentSinWaveVertical = Mathf.Cos(pwave.TimeAlive * VerticalSinWaveFrequency); 
                        _currentSinWaveVertical *= (VerticalSinWaveScale);
                    }
                    else { 
                        _currentSinWaveVertical = Mathf.Sin(pwave.TimeAlive * VerticalSinWaveFrequency);
                        _currentSinWaveVertical *= (VerticalSinWaveScale);
                    }

                    transform.position += transform.up * _currentSinWaveVertical;
					break;

				case ProjectileMoverType.Bounce:
					// Only horizontal motion here; the vertical arc comes from Projectile.Velocity
					// set in OnCollisionStayAlive.
					transform.position += transform.forward * Speed * Time.deltaTime;
					break;

			case ProjectileMoverType.FollowSurface:
                    Projectile pSurface = GetComponent<Projectile>();
                    if (pSurface == null) {
                        return;
                    }

                    // The downward ray starts from next frame's position, so the ground height is
                    // sampled ahead of the projectile.
                    Vector3 movementVector = transform.position + transform.forward * Speed * Time.deltaTime;
                    RaycastHit rchit;

                    if (UnityEngine.Physics.Raycast(movementVector, -transform.up, out rchit, RayLength)) { // If there is a surface within our range

                        bool wasAirborne = Airborne;
                        // The bottom is the current position minus half the height along up, e.g.
                        // y 2 with half height 0.5 and ground at y 1 gives a bottom of 1.5, so it
                        // is airborne.
                        Airborne = (transform.position - transform.up * _halfHeight).y > rchit.point.y;

                        // The contact sound plays only on the frame of landing, not while sliding
                        // along.
                        if (wasAirborne && !Airborne) {
                            EffectUtil.PlayEffect(this, _contactSound);
                        }

                        if (!Airborne) { // If we're not Airborne, we place ourselves directly onto the surface and stay there
                            // Snaps onto the hit point, lifted by half the height so the collider
                            // rests on the surface; zeroing Velocity keeps downward speed from
                            // building up while grounded.
                            movementVector = rchit.point;

                            //if and only if we have a flag aligned to surface normal 
                            if (AlignToSurfaceNormal) {
                                Vector3 orientation = Vector3.Cross(transform.right, rchit.normal);
                                transform.rotation = Quaternion.LookRotation(orientation, rchit.normal);
                            }

                            if (_halfHeight > 0) {
                                movementVector += transform.up * _halfHeight;
                            }
                            pSurface.Velocity = Vector3.zero;
                        }
                    } else if (pSurface.UseGravity){ // No surface below within range, so we are in the air
                        Airborne = true;
                    }

                    // Applied whether or not the ray hit, so forward motion never stalls.
                    transform.position = movementVector;

                    break;
			}
		}

        /// <summary>
        /// Registered in WarmUp for Projectile's stay-alive collisions; only Bounce reacts.
        /// </summary>
        void OnCollisionStayAlive(Projectile.CollisionStayAliveEvent e)
        {
            switch (MoverType)
            {
                case ProjectileMoverType.Bounce:
                    if (Time.time > _lastTimeBounceSoundPlayed + _bounceSoundCooldown)
                    {
                        EffectUtil.PlayEffect(this, _contactSound);
                        _lastTimeBounceSoundPlayed = Time.time;
                    }

                    float height = BounceHeight + UnityEngine.Random.Range(0, BounceHeightVariance);
                    if (MaintainAbsoluteHeight)
                    {
                        // E.g. the first bounce at y 0 with height 3.5 sets the target to 3.5, and
                        // a later bounce at y 0.5 gets a height of 3.0; if the projectile is above
                        // the target, the target is reset from there.
                        if (!_absoluteYSet || transform.position.y > _absoluteY)
                        {
                            _absoluteY = transform.position.y + height;
                            _absoluteYSet = true;
                        }
                        height = _absoluteY - transform.position.y;
                    }
                    Projectile p = GetComponent<Projectile>();
                    if (p != null)
                    {
                        // Replaces the whole velocity with a purely vertical launch speed, which
                        // Ballistics computes from the height and the gravity magnitude;
                        // horizontal travel stays with Update.
                        p.Velocity = new Vector3(0, Melbetix.Unity.Physics.Ballistics.CalculateVerticalSpeed(height, -UnityEngine.Physics.gravity.y), 0);
                    }

                    if (BounceContactEffect) { Instantiate(BounceContactEffect, this.gameObject.transform.position, this.gameObject.transform.rotation); } //spawn the contact effect

                    break;

                default:
                    break;

            }
        }
	}
}
