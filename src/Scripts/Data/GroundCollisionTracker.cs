using UnityEngine;
using System.Collections.Generic;
using Melbetix.Core.Pool;
using Melbetix.SuperLucky.Gameplay.Player;

public class GroundCollisionTracker : MonoBehaviour {
	enum UpdatePhase { None, OnUpdate, OnFixedUpdate, OnLateUpdate, }

	public const float TimeAfterClearBeforeAllowingContacts = 0.1f;
	public const float MinGroundNormal = 0.707f;
	public const float MinSlideNormal = 0.1f;
	public const float MinWallNormal = -0.1f;
	public const float MinYForWallContact = 0.15f;
	public const float MaxTrackDuration = 0.15f;

	public class ContactTracker {
		Vector3 _deltaPosition;
		Transform _lastParent;
		bool _hasReadSurfaceSettings;
		SurfaceSettings _lastSettings;
		SurfaceModifier _lastModifier;
		int _lastCalculationFrame = -1;

		public GroundCollisionTracker Owner { get; private set; }
		public Transform Tracking { get; private set; }
		public bool PointCanCalculateDeltaPosition { get; private set; }
		public Collider TrackingCollider { get; private set; }
		public Rigidbody TrackingBody { get; private set; }
		public float TrackBeginTime { get; private set; }
		public Vector3 GlobalPosition { get; private set; }
		public Vector3 OffsetPosition { get; private set; }
		public Vector3 GlobalNormal { get; private set; }
		public Vector3 LocalPosition { get; private set; }
		public bool HadTrackingCollider { get; private set; }
		public Vector3 DeltaPosition {
			get {
				if (Owner != null && Owner.CurrentFrame != _lastCalculationFrame) {
					CalculateDeltaPosition();
				}
				return _deltaPosition;
			}
		}
		public ContactType ContactType { get; private set; }

		public SurfaceSettings ExistingSurfaceInfo {
			get { return _lastSettings; }
		}

		public SurfaceModifier ExistingSurfaceModifier {
			get { return _lastModifier; }
		}
		public SurfaceSettings SurfaceInfo {
			get {
				if (!_hasReadSurfaceSettings) {
					_hasReadSurfaceSettings = true;
					if (Tracking != null) {
						_lastModifier = Tracking.GetComponent<SurfaceModifier>();
						if (_lastModifier != null) {
							_lastSettings = _lastModifier.CombinedSettings;
						} else {
							_lastSettings = SurfaceModifier.GetSurfaceSettings(SurfaceType.Normal);
						}
					} else if (_lastSettings == null) {
						_lastSettings = SurfaceModifier.GetSurfaceSettings( SurfaceType.Normal );
						_lastModifier = null;
					}
				}
				return _lastSettings;
			}
		}

		public bool IsGroundContact { get { return ContactType == ContactType.Ground; } }
		public bool IsSlideContact { get { return ContactType == ContactType.Slope; } }
		public bool IsWallContact { get { return ContactType == ContactType.Wall; } }


		public void TakeDelta (Vector3 delta) {
			CalculateDeltaPosition();
			_deltaPosition = delta;
		}

		public void ClearDeltaPosition () {
			CalculateDeltaPosition();
			_deltaPosition.Set( 0, 0, 0 );
		}

		void CalculateDeltaPosition () {
			var currentParent = (Tracking == null ? null : Tracking.parent );
			if (currentParent != _lastParent) {
				_lastParent = currentParent;
				if (Tracking != null && TrackingBody != null && PointCanCalculateDeltaPosition && HelperFunctions.IsDeepChildOf(Tracking, Owner.transform)) {
					PointCanCalculateDeltaPosition = false;
				}
			}
			if (PointCanCalculateDeltaPosition && Tracking != null) {
				_lastCalculationFrame = Owner.CurrentFrame;
				var oldGlobal = GlobalPosition;
				GlobalPosition = Tracking.TransformPoint( LocalPosition );
				_deltaPosition = (GlobalPosition - oldGlobal);
				if (_lastModifier != null) {
					_deltaPosition += (_lastModifier.transform.rotation * _lastModifier.DeltaPerSecond)*Time.deltaTime;
				}
				#if UNITY_EDITOR
				if (_deltaPosition.magnitude > 0.5f) {
					Debug.Log("CalculateDeltaPosition OH NO - too much movement!");
				}
				#endif
			} else {
				_deltaPosition.Set( 0, 0, 0 );
			}
		}

		public void Update () {
			if (IsGroundContact || IsSlideContact) {
				if(Owner.CurrentFrame != _lastCalculationFrame) {
					CalculateDeltaPosition();
				}
			}
		}

		public void Init (GroundCollisionTracker owner, Vector3 point, Vector3 normal, Rigidbody hitBody, Collider thisCollider, Collider otherCollider, SurfaceModifier existingModifier = null) {
			Owner = owner;
			if (otherCollider != null) {
				TrackingCollider = (otherCollider.transform.IsDeepChildOf( owner.transform) ? thisCollider : otherCollider);
			} else if (thisCollider != null) {
				TrackingCollider = thisCollider;
			} else {
				TrackingCollider = null;
			}

			if (TrackingCollider != null) {
				Tracking = TrackingCollider.transform;
			} else {
				Tracking = null;
			}
			HadTrackingCollider = (TrackingCollider != null);

			TrackingBody = hitBody;
			var body = hitBody;
			PointCanCalculateDeltaPosition = body == null || body.isKinematic || (Owner.GetComponent<Rigidbody>() == null) || body.mass > Owner.GetComponent<Rigidbody>().mass;
			if (Tracking != null) {
				_lastParent = Tracking.parent;
			} else {
				_lastParent = null;
			}

			if (body != null && PointCanCalculateDeltaPosition && (body.transform.IsDeepChildOf(owner.transform))) {
				PointCanCalculateDeltaPosition = false;
			}

			GlobalNormal = normal;
			GlobalPosition = point;
			var ownerBody = owner.GetComponent<Rigidbody>();
			OffsetPosition = (ownerBody != null ? ownerBody.position : owner.transform.position) - point;
			if (TrackingCollider == thisCollider) {
				GlobalNormal = -GlobalNormal;
			}
			if (Tracking != null) {
				LocalPosition = Tracking.InverseTransformPoint( GlobalPosition );
			} else {
				LocalPosition = Vector3.zero;
			}
			TrackBeginTime = Time.time;

			_lastModifier = existingModifier;
			_lastSettings = (existingModifier != null ? existingModifier.CombinedSettings : null);
			_hasReadSurfaceSettings = (_lastSettings != null);

			_lastCalculationFrame = Owner.CurrentFrame;
			_deltaPosition.Set( 0, 0, 0 );

			if (GlobalNormal.y >= MinGroundNormal) {
				ContactType = ContactType.Ground;
			} else if (GlobalNormal.y >= MinSlideNormal) {
				ContactType = ContactType.Slope;
			} else {
				ContactType = ContactType.Ceiling;
			}
		}

		public void Reset () {
			_lastCalculationFrame = -1;
			Owner = null;
			TrackingCollider = null;
			_hasReadSurfaceSettings = false;
			_lastSettings = null;
		}
	}


	public SurfaceModifier 						ActiveBurrowSurfaceModifier;
	public LerpToParent 						ToShift;

	enum GroundState { None, Steep, Level, }
	readonly List<ContactTracker> _activeContacts = new List<ContactTracker>();
	ObjectPool<ContactTracker> _contactPool = new ObjectPool<ContactTracker>(() => new ContactTracker(), (ContactTracker c) => c.Reset(), 32, 8);
	GroundState _groundState = GroundState.None;
	CharacterController CharacterController;
	float _lastClearTime = -1;
	ContactTracker _activeContact;
	ContactTracker _lastContact;
	ContactTracker _altContact;
	int	_groundTraceLayer;

	public int CurrentFrame { get; private set; }

	public bool OnLevelGround 		{ get { return _groundState == GroundState.Level; } }
	public bool OnSteepGround 		{ get { return _groundState == GroundState.Steep; } }
	public bool OnAnyGround 		{ get { return _groundState != GroundState.None; } }

	public bool HasAnyContacts 		{ get { return _activeContacts.Count > 0; } }
	public bool HasContact			{ get { return _activeContact != null; } }
	public bool HasAltContact		{ get { return _altContact != null; } }
	public ContactTracker ActiveContact { get { return _activeContact; } }
	public ContactTracker AltContact { get { return _altContact; } }
	public Vector3 GroundDelta {
		get {
			if(_activeContact != null) {
				return _activeContact.DeltaPosition;
			} else {
				return Vector3.zero;
			}
		}
	}
	public Vector3 ContactPoint {
		get {
			if(_activeContact != null) {
				return _activeContact.GlobalPosition;
			} else {
				return Vector3.zero;
			}
		}
	}
	public Vector3 AltContactPoint {
		get {
			if(_altContact != null) {
				return _altContact.GlobalPosition;
			} else {
				return Vector3.zero;
			}
		}
	}
	public Vector3 AltGroundDelta {
		get {
			if (_altContact != null) {
				return _altContact.DeltaPosition;
			} else {
				return Vector3.zero;
			}
		}
	}
	public Collider ContactCollider {
		get { return (_activeContact != null ? _activeContact.TrackingCollider : null); }
	}
	public bool ShouldMoveWithGroundDelta {
		get {
			if (!_moveObjectWithGroundDelta) { return false; }
			if (GroundDelta.sqrMagnitude == 0) { return false; }
			if (_activeContact == null || !_activeContact.IsGroundContact) { return false; }
			if (_activeContact.Tracking == null || _activeContact.Tracking.IsDeepChildOf( transform )) { return false; }
			return true;
		}
	}
	public Vector3 GroundNormal { get; private set; }
	public Vector3 GroundContactPosition { get; private set; }
	public bool TouchingWall { get; private set; }
	public Vector3 WallNormal { get; private set; }
	public SurfaceSettings SurfaceInfo {
		get {
			if (_activeContact != null) {
				return _activeContact.SurfaceInfo;
			} else {
				return SurfaceModifier.GetSurfaceSettings( SurfaceType.Normal );
			}
		}
	}
	public SurfaceSettings AltSurfaceInfo {
		get {
			if (_altContact != null) {
				return _altContact.SurfaceInfo;
			} else {
				return SurfaceModifier.GetSurfaceSettings( SurfaceType.Normal );
			}
		}
	}
	public Vector3 AltNormal {
		get {
			if (_altContact != null) {
				return _altContact.GlobalNormal;
			} else {
				return Vector3.up;
			}
		}
	}
	public Transform TrackableTransform { get; private set; }
	public float LastGroundContact { get; private set; }

	[SerializeField]
	bool _ignoreGravity;
	public bool GroundContactCanBeAWall { get; private set; }

	public void DropContacts (Transform tracking) {
		for (int i = _activeContacts.Count - 1; i >= 0; i--) {
			if (_activeContacts[i].Tracking == tracking) {
				_contactPool.ReleaseObject( _activeContacts[i] );
				_activeContacts.RemoveAt( i );
			}
		}
	}

	//remove old track contacts
	void BringOutTheDead () {
		for (int i = _activeContacts.Count - 1; i >= 0; i--) {
			var contact = _activeContacts[i];
			if (Time.time > contact.TrackBeginTime + MaxTrackDuration || (contact.HadTrackingCollider && (contact.TrackingCollider == null || !contact.TrackingCollider.enabled))) {
				if (contact == _lastContact) {
					_lastContact = null;
				}
				_contactPool.ReleaseObject( contact );
				_activeContacts.RemoveAt( i );
			}
		}
	}

	void SetGroundContact (ContactTracker contact) {
		if (contact.Tracking != null) {
			GroundContactCanBeAWall = contact.IsWallContact;
			GroundNormal = contact.GlobalNormal;
			GroundContactPosition = contact.GlobalPosition;
			_activeContact = contact;
		}
	}

	public void CalculateGroundState () {
		var initDelta = (_activeContact == null || _activeContacts.Count == 0 || _activeContacts[0].TrackBeginTime < Time.time - MaxTrackDuration);
		if (initDelta) {
			//we got new guys
			BringOutTheDead();
			var oldContact = _activeContact;
			_altContact = _activeContact = null;
			_groundState = GroundState.None;

			TouchingWall = false;
			GroundContactCanBeAWall = false;

			for (int i = _activeContacts.Count - 1; i >= 0; i--) {
				var contact = _activeContacts[i];
				if (contact.Tracking != null) {
					if (contact.IsGroundContact) {
						//sticky ground
						if (_groundState != GroundState.Level) {
							_groundState = GroundState.Level;
							SetGroundContact(contact);
						}
					} else if (contact.IsSlideContact) {
						if (_groundState == GroundState.None) {
							_groundState = GroundState.Steep;
							SetGroundContact( contact );
						}
					} else if(contact.SurfaceInfo.IsWalkingWall) {
						TouchingWall = true;
						WallNormal = contact.GlobalNormal;
						_altContact = contact;
					} else if(_altContact == null) {
						_altContact = contact;
					}
				}
			}
			if (_altContact == null) {
				_altContact = _activeContact;
			}
			if (_activeContact != null && _activeContact != oldContact && oldContact != null) {
				_activeContact.TakeDelta( oldContact.DeltaPosition );
			}

			// disable gravity
			if (_disableGravityOnLevelGround && GetComponent<Rigidbody>() != null && !AltSurfaceInfo.IsWalkingWall) {
				var velocity = GetComponent<Rigidbody>().velocity;
				velocity.y = 0;
				GetComponent<Rigidbody>().useGravity = (_ignoreGravity ?  false : ((velocity.sqrMagnitude > 0.1f) || (_groundState != GroundState.Level || GroundDelta.sqrMagnitude > 0.01f || _activeContact == null || _activeContact.Tracking == null || _activeContact.TrackingBody != null)));
			}
		}
		if (_groundState != GroundState.None) {
			LastGroundContact = Time.time;
		}
		if (_activeContact != null && _activeContact.PointCanCalculateDeltaPosition) {
			TrackableTransform = _activeContact.Tracking;
		} else {
			TrackableTransform = null;
		}
	}

	public void UpdateContactPoints () {
		CurrentFrame++;
		CalculateGroundState();
	}

	[SerializeField]
	bool _moveObjectWithGroundDelta = true; 
	[SerializeField] 
	UpdatePhase _updatePhase = UpdatePhase.OnUpdate;
	[SerializeField]
	bool _disableGravityOnLevelGround = true;

	public void ClearContactPoints () {
		_lastClearTime = Time.time;
		for (int i = 0; i < _activeContacts.Count; i++) {
			_contactPool.ReleaseObject( _activeContacts[i] );
		}
		_activeContacts.Clear();
	}

	bool AddTraceContact (Vector3 horizontalOffset) {
		Vector3 downOrigin = transform.position;
		downOrigin.y += 0.25f;
		downOrigin += transform.rotation * horizontalOffset;
		Vector3 downDirection = Vector3.down;
		RaycastHit downInfo;

		Color rayColor = Color.cyan;
		bool addedContact = false;
		if (Physics.Raycast(downOrigin, downDirection, out downInfo, 0.5f, _groundTraceLayer)) {
			rayColor = Color.yellow;
			AddContact(downInfo.point, downInfo.normal, downInfo.rigidbody, GetComponent<Collider>(), downInfo.collider);
			addedContact = true;
		}

		return addedContact;
	}

	void Update() {
		if(Time.timeScale < 0.001f) {
			return;
		}
		if(_updatePhase == UpdatePhase.OnUpdate) {
			UpdateContactPoints();
		}

		var player = GetComponent<PlayerController>();
		if (player == null) { return; }

		bool checkOut = (player.JumpType == PlayerJumpType.Single || Time.time > player.LastJump + player.MinTimeAfterJumpBeforeBeingGrounded);

		if (checkOut && AddTraceContact(Vector3.zero)) {
			AddTraceContact( Vector3.forward * 0.25f );
			AddTraceContact( Vector3.right * 0.25f );
			AddTraceContact( Vector3.forward * -0.25f );
			AddTraceContact( Vector3.right * -0.25f );
		}
	}

	void FixedUpdate () {
		if(CharacterController != null && CharacterController.isGrounded) {
			AddContact(transform.position, Vector3.up, null, null, null);
		}
		if (_updatePhase == UpdatePhase.OnFixedUpdate) {
			UpdateContactPoints();
		}
	}

	void LateUpdate () {
		if (_updatePhase == UpdatePhase.OnLateUpdate) {
			UpdateContactPoints();
		}
	}

	public void AddContact (Vector3 point, Vector3 normal, Rigidbody body, Collider thisCollider, Collider otherCollider, SurfaceModifier existingModifier = null) {
		if (otherCollider != null) {
			if (otherCollider.CompareTag( "Carryable" )) {
				var player = GetComponent<PlayerController>();
				if (player != null) {
					if (!player.AttackController.IsStomping && player.PickedUpObject == null) {
						return;
					}
				}
			} else if (otherCollider.CompareTag( "Enemy" )) {
				return;
			}
		}
		var contact = _contactPool.GetObject();
		contact.Init( this, point, normal, body, thisCollider, otherCollider, existingModifier );
		_activeContacts.Add( contact );
	}

	public bool IsLastContactFlat () {
		if (_activeContacts.Count == 0) { return false; }
		var lastContact = _activeContacts[_activeContacts.Count - 1];
		return (lastContact.IsGroundContact) && (Vector3.Dot( lastContact.GlobalNormal, Vector3.up ) > 0.8f);
	}

	void OnCollisionStay (Collision collision) {
		#if !UNITY_EDITOR
		if (UIPauseScreen.Instance != null) {
			return;
		}
		#endif
		if (Time.time > _lastClearTime + TimeAfterClearBeforeAllowingContacts) {
			for (int i = 0; i < collision.contacts.Length; i++) {
				var c = collision.contacts[i];
				SurfaceModifier existingModifier = null;
				for (int j = 0; j < _activeContacts.Count; j++) {
					var contact = _activeContacts[j];
					if (contact.TrackingCollider == c.thisCollider || contact.TrackingCollider == c.otherCollider) {
						if (contact.ExistingSurfaceModifier != null) {
							existingModifier = contact.ExistingSurfaceModifier;
							break;
						}
					}
				}
				AddContact( c.point, c.normal, collision.rigidbody, c.thisCollider, c.otherCollider, existingModifier );
			}
		}
	}

	void OnCollisionEnter (Collision collision) {
		OnCollisionStay( collision );
	}

	void OnControllerColliderHit (ControllerColliderHit collision) {
		if (Time.time > _lastClearTime + TimeAfterClearBeforeAllowingContacts) {
			SurfaceModifier existingModifier = null;
			for (int j = 0; j < _activeContacts.Count; j++) {
				var contact = _activeContacts[j];
				if (contact.TrackingCollider == collision.controller || contact.TrackingCollider == collision.collider) {
					if (contact.ExistingSurfaceModifier != null) {
						existingModifier = contact.ExistingSurfaceModifier;
						break;
					}
				}
			}
			Vector3 normal = collision.normal;
			if (Vector3.Dot( collision.normal, collision.point - transform.TransformPoint(Vector3.up) ) > 0) {
				normal = -normal;
			}
			AddContact( collision.point, normal, collision.rigidbody, collision.controller, collision.collider, existingModifier );
		}
	}

	void Start() {
		// Determine which layers to check when seeing if ground is near us. Ignore stuff on the
		// "Player" layer unless someone explicitly adds that to list of layers to check.
		int layer = gameObject.layer;
		for (int i = 0; i < 32; ++i) {
			if (!Physics.GetIgnoreLayerCollision(layer, i)) {
				_groundTraceLayer |= (1 << i);
			}
		}
		CharacterController = HelperFunctions.FindComponentUpwards<CharacterController>(this);
	}

	void OnEnable() {
		CharacterController = HelperFunctions.FindComponentUpwards<CharacterController>(this);
	}
}
