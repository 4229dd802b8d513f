/*
 * Holds up to one NPC per anchor transform, pinning each held NPC at its anchor and later pushing
 * it back out. Two parallel lists stay in step, so the NPC at index i sits at the anchor at index
 * i. When the stimulus is a bonk interaction, a bonk only sets an animator trigger. The kick
 * itself runs when the animation raises the configured event name through AnimationEffects. It
 * ejects every held NPC and starts a cooldown that blocks re-entry.
 */
using UnityEngine;
using System;
using Melbetix.Events;
using Melbetix.Unity.Events;
using System.Collections.Generic;

using Melbetix.SuperLucky.Gameplay.Character;
using Melbetix.SuperLucky.Interactions;

namespace Melbetix.SuperLucky.Gameplay.Npc
{
    public class NpcSafeZone : MonoBehaviour
    {
        public enum KickFromSafeZoneStimulus
        {
            BonkInteraction
        };

        public class ExitedSafeZoneEvent : CoreEvent
        {
            public ExitedSafeZoneEvent( NpcSafeZone safeZone )
            {
                SafeZoneExited = safeZone;
            }

            public NpcSafeZone SafeZoneExited { get; private set; }
        }

        [SerializeField][Tooltip("The possible locations for an Npc to attach to when in this safe zone. The number of anchor points dictates the number of allowed Npcs in this safe zone.")]
        private Transform[]             _safeZoneAnchorPoints;
        [Header("Kick From Safe Zone")]
        [SerializeField]
        private float                   _exitForce = 5.0f;
        [SerializeField]
        private float                   _reEnterCooldown = 2.0f;
        [SerializeField]
        private Animator                _animator;
        [SerializeField]
        private KickFromSafeZoneStimulus _kickFromSafeZoneStimulus;
        [SerializeField]
        private AnimationEffects        _animEffects;
        [SerializeField][Tooltip("The animation trigger to set when a kick attempt is successful in order to play the kick animation.")]
        private string                  _canKickAnimTrigger = "Action";
        [SerializeField][Tooltip("The animation trigger to set when a kick attempt fails")]
        private string                  _cannotKickAnimTrigger = "FailedAction";
        [SerializeField][Tooltip("The animation Play() event name to listen for in order to actually kick npcs out of this safe zone.")]
        private string                  _animEventToKickNpcsOutOn = "Kick_Out";

        public int NumSafeZoneSlots
        {
            get { return _safeZoneAnchorPoints.Length; }
        }

        public int NumNpcsInSafeZone
        {
            get { return _npcsInSafeZone.Count; }
        }

        /// <summary>
        /// Free anchors left, e.g. three anchor points with two NPCs inside gives one; at zero
        /// TryEnterSafeZone refuses.
        /// </summary>
        public int NumAvailableSlots
        {
            get { return NumSafeZoneSlots - NumNpcsInSafeZone; }
        }

        /// <summary>
        /// Kicking is tied to the animation's event rather than to the bonk, hence this
        /// subscription. The collider is cached because DoLeaveSafeZone uses its bounds to place
        /// ejected NPCs outside the zone.
        /// </summary>
        void Start()
        {
            if ( _animEffects != null )
            {
                _animEffects.AnimationCallback += OnAnimEventCallback;
            }

            if (KickFromSafeZoneStimulus.BonkInteraction == _kickFromSafeZoneStimulus)
            {
                this.RegisterEventHandler<BonkInteractionEvent>( OnBonkInteractionEvent, true );
                _bonkSettings = GetComponent<BonkInteractionSettings>();
            }

            _collider = GetComponent<Collider>();
        }

        public bool TryEnterSafeZone( NPCElement         npc)
        {
            if ( CanEnterSafeZone( npc ) == false)
            {
                return false;
            }

            // The capacity check guarantees an unclaimed anchor, and the first free one in array
            // order is taken. NPC and anchor are appended together so their indices match.
            // Membership is not checked, so the same NPC entering twice claims a second anchor.
            Transform anchor = Array.Find( _safeZoneAnchorPoints, a => !_npcAnchors.Contains( a ) );

            _npcsInSafeZone.Add( npc );
            _npcAnchors.Add( anchor );

            DoEnterSafeZone( npc, anchor );

            return true;
        }

        public void TryLeaveSafeZone( NPCElement npc )
        {
            if ( CanLeaveSafeZone( npc ) == false )
            {
                return;
            }

            // Both entries are removed at the same index to keep the lists aligned; a single leave
            // does not start the re-enter cooldown, only KickNpcsOut does.
            int index = _npcsInSafeZone.IndexOf( npc );
            Transform anchor = _npcAnchors[index];

            _npcsInSafeZone.RemoveAt( index );
            _npcAnchors.RemoveAt( index );

            DoLeaveSafeZone( npc, anchor );
        }

        // enables/disables whether or not any KickFromSafeZone stimulus can remove Npc from this safe zone
        // does nothing if KickFromSafeZone is not a bonk interaction trigger
        public void EnableKickFromZone( bool enable )
        {
            _canKickFromZone = enable;

            if ( _bonkSettings != null )
            {
                // Splode on bonk is turned off exactly while kicking is allowed, and back on when
                // it is disabled.
                _bonkSettings.ShouldSplodeSourceOnBonk = !enable;
            }
        }

        public bool CanEnterSafeZone( NPCElement npc )
        {
            // The NPC argument is unused; entry depends only on free slots and the cooldown, e.g.
            // after a kick at time 10 with a 2 second cooldown, entry is refused until time 12.
            return ( NumAvailableSlots > 0 && Time.time >= _nextReEnterTime );
        }

        public bool CanLeaveSafeZone( NPCElement npc )
        {
            return ( _npcsInSafeZone.Contains( npc ) );
        }

        void OnAnimEventCallback( string eventName )
        {
            // Only an exact name match kicks, so renaming the event in the animation needs the
            // same change in _animEventToKickNpcsOutOn.
            if ( string.Compare( _animEventToKickNpcsOutOn, eventName ) == 0 )
            {
                KickNpcsOut();
            }
        }

        void OnBonkInteractionEvent( BonkInteractionEvent e )
        {
            // animate character
            if ( _canKickFromZone )
            {
                _animator.SetTrigger( _canKickAnimTrigger );
            }
            else
            {
                _animator.SetTrigger( _cannotKickAnimTrigger );
            }
        }

        void DoEnterSafeZone( NPCElement npc, Transform anchor )
        {
            // set npc position
            npc.gameObject.transform.position = anchor.position;

            // prevent damage
            CharacterHealth ch = npc.GetComponent<CharacterHealth>();
            // The NPC must carry a CharacterHealth and a Rigidbody; invulnerability plus a
            // kinematic body keep it undamaged and stop physics moving it off the anchor.
            ch.Invulnerable = true;

            // turn off physics
            Rigidbody rb = npc.GetComponent<Rigidbody>();
            rb.isKinematic = true;

        }

        void DoLeaveSafeZone( NPCElement npc, Transform anchor )
        {
            Rigidbody rb = npc.GetComponent<Rigidbody>();

            // allow damage
            CharacterHealth ch = npc.GetComponent<CharacterHealth>();
            ch.Invulnerable = false;

            // turn on physics
            rb.isKinematic = false;

            // apply push off force
            Vector3 push = anchor.forward;

            // move npc into position away from this safe zone
            npc.transform.position += push * ( _collider.bounds.extents.x + 1.0f );
            // The NPC is first moved along the anchor's forward by the zone collider's x extent
            // plus one, e.g. an extent of 1.5 moves it 2.5 units, then an impulse of _exitForce
            // pushes it along the same direction.
            rb.AddForce( push * _exitForce, ForceMode.Impulse );

            // send notification event
            npc.SendExplicitEvent( new ExitedSafeZoneEvent( this ) );
        }

        private void KickNpcsOut()
        {
            for ( int i = 0; i < _npcsInSafeZone.Count; ++i )
            {
                // Lists are cleared only after the loop so each index keeps pairing an NPC with
                // its anchor while iterating.
                DoLeaveSafeZone(_npcsInSafeZone[i], _npcAnchors[i]);
            }

            _npcsInSafeZone.Clear();
            _npcAnchors.Clear();

            _nextReEnterTime = Time.time + _reEnterCooldown;
        }

        List<NPCElement> _npcsInSafeZone = new List<NPCElement>();
        List<Transform> _npcAnchors = new List<Transform>();

        float                               _nextReEnterTime = 0.0f;
        BonkInteractionSettings             _bonkSettings;
        Collider                            _collider;
        bool                                _canKickFromZone = true;
    }
}
