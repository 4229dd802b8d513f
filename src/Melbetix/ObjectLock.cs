/*
 * Combines several locks into one that reports locked while any child lock does. A child that
 * throws is logged and treated as unlocked. The nested types lock on a predicate, a settable flag,
 * or for a span of time after Lock. AddLock uses HasLockRecursive to reject null, itself, locks
 * already held at any depth, and composites that would form a cycle.
 */
using System;
using System.Collections.Generic;
using Melbetix.Telemetry;
using Melbetix.Unity;
using UnityEngine;

public class ObjectLock : IObjectLock
{
	public class ConditionalLock : IObjectLock
	{
		private Func<bool>	_condition;

		public ConditionalLock(Func<bool> condition)
		{
			_condition = condition;
		}

		public bool IsLocked
		{
			get { return _condition != null && _condition(); }
		}
	}

	public class VariableLock : IObjectLock
	{
		public VariableLock(bool locked = true)
		{
			IsLocked = locked;
		}

		public bool IsLocked { get; set; }
	}

	public class TimeLock : IObjectLock
	{
		public float	LockDuration;
		public bool		UseSystemTime;
		/// <summary>
		/// float.MinValue means never locked, so the sum with the duration stays far below any
		/// clock time.
		/// </summary>
		private float	_lastLock = float.MinValue;
		
		public TimeLock(float lockDuration, bool useSystemTime = false)
		{
			LockDuration = lockDuration;
			UseSystemTime = useSystemTime;
		}

		public bool IsLocked
		{
			get
			{
				// A negative duration never locks.
				if (LockDuration < 0f) return false;
				return UseSystemTime ? Time.realtimeSinceStartup < _lastLock + LockDuration : Time.time < _lastLock + LockDuration;
			}
		}

		public void Unlock()
		{
			_lastLock = float.MinValue;
		}

		public void Lock()
		{
			_lastLock = UseSystemTime ? Time.realtimeSinceStartup : Time.time;
		}
	}

	private List<IObjectLock> _locks = new List<IObjectLock>();

	public bool IsLocked
	{
		get
		{
			for (int i = 0; i < _locks.Count; i++)
			{
				try
				{
					if (_locks[i].IsLocked) return true;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Searches nested composites depth first; the considered list stops a composite from being
	/// visited twice.
	/// </summary>
	private bool HasLockRecursive(IObjectLock objectLock, List<IObjectLock> considered)
	{
		if (objectLock == null) return false;
		if (objectLock == this) return true;
		if (considered.Contains(this)) return false;
		considered.Add(this);

		for (int i = 0; i < _locks.Count; i++)
		{
			var lck = _locks[i];
			if (lck == objectLock) return true;

			var objLock = lck as ObjectLock;
			if (objLock != null && objLock.HasLockRecursive(objectLock, considered)) return true;
		}

		return false;
	}

	public bool HasLockRecursive(IObjectLock objectLock)
	{
		var considered = new List<IObjectLock>();
		return HasLockRecursive(objectLock, considered);
	}

	public bool AddLock(IObjectLock objectLock)
	{
		if (objectLock == null) return false;
		if (objectLock == this) return false;
		if (HasLockRecursive(objectLock)) return false;
		// Rejects a composite that already holds this one, which would make IsLocked recurse
		// endlessly.
		if (objectLock is ObjectLock && ((ObjectLock)objectLock).HasLockRecursive(this)) return false;
		_locks.Add(objectLock);
		return true;
	}

	public bool RemoveLock(IObjectLock objectLock)
	{
		if (objectLock == null) return false;
		return _locks.Remove(objectLock);
	}	
}
