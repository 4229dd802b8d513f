using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Utilities {
	//Used to control behaviors based on a series of objects that have a lifetime that equals that of Unity's lifetime.
	//I.E. GameObjects, Components, Particle Systems, etc. that all inherit from UnityEngine.Object.

	public class ExistenceLock {
		//Callback function for when the status of the locks has changed. 
		//Sends the value of if the lock is currently locked as a boolean as the argument.
		private Action<bool> _onLockStatusChanged;

		private bool _wasLocked = false;

		public bool IsLocked { get { return _lockList.Count > 0; } }
		
		private List<UnityEngine.Object> _lockList = new List<UnityEngine.Object>();

		public ExistenceLock( Action<bool> changedCallback ) {
			_onLockStatusChanged = changedCallback;
		}

		public bool CheckLocks() {
			//Update and clean up the lock list
			for( int i = _lockList.Count - 1; i >= 0; --i ) {
				if( _lockList[i] == null ) {
					_lockList.RemoveAt( i );
				}
			}

			bool isLocked = IsLocked;

			//Check if the lock state has changed from what it was. 
			if( isLocked != _wasLocked ) {
				if( _onLockStatusChanged != null ) {
					_wasLocked = isLocked;
					_onLockStatusChanged(isLocked);
				}
			}
			
			return isLocked;
		}

		public bool HasLock( UnityEngine.Object obj ) {
			if( obj == null ) {
				return false;
			}
			return _lockList.Contains( obj );
		}

		public void AddLock( UnityEngine.Object obj ) {
			if( obj == null || _lockList.Contains( obj ) ) {
				return;
			}

			_lockList.Add( obj );
			CheckLocks();
		}

		public void RemoveLock( UnityEngine.Object obj ) {
			if( obj == null ) {
				return;
			}

			_lockList.Remove( obj );
			CheckLocks();
		}
	}   
}
