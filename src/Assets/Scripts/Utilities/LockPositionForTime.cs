/*
 * Freezes chosen position and rotation axes of a Rigidbody when the scene starts, then releases
 * them after a set time. Start ORs one freeze flag per enabled option into the body's constraints
 * and launches WaitToUnlock. WaitToUnlock waits TimeToLock seconds and then resets the
 * constraints.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Utilities
{

    public class LockPositionForTime : MonoBehaviour
    {
        [SerializeField]
        public Rigidbody            BodyToLock;
        [SerializeField]
        public float                TimeToLock = 1.0f;
        [SerializeField]
        public bool                 LockPositionX = true;
        [SerializeField]
        public bool                 LockPositionY = true;
        [SerializeField]
        public bool                 LockPositionZ = true;
        [SerializeField]
        public bool                 LockRotationX;
        [SerializeField]
        public bool                 LockRotationY;
        [SerializeField]
        public bool                 LockRotationZ;

        void                        Start()
        {
            // With no body assigned, nothing is frozen and no unlock coroutine starts.
            if( BodyToLock == null )
                return;

            if( LockPositionX )
                BodyToLock.constraints |= RigidbodyConstraints.FreezePositionX;
            if( LockPositionY )
                BodyToLock.constraints |= RigidbodyConstraints.FreezePositionY;
            if( LockPositionZ )
                BodyToLock.constraints |= RigidbodyConstraints.FreezePositionZ;
            if( LockRotationX )
                BodyToLock.constraints |= RigidbodyConstraints.FreezeRotationX;
            if( LockRotationY )
                BodyToLock.constraints |= RigidbodyConstraints.FreezeRotationY;
            if( LockRotationZ )
                BodyToLock.constraints |= RigidbodyConstraints.FreezeRotationZ;

            StartCoroutine( WaitToUnlock() );
        }

        IEnumerator                 WaitToUnlock()
        {
            // WaitForSeconds follows scaled game time, so a time scale of zero holds the lock.
            yield return new WaitForSeconds( TimeToLock );
            // Assigning None clears every freeze flag, including any the body had before Start,
            // not only the ones set here.
            BodyToLock.constraints = RigidbodyConstraints.None;
        }
    }
}
