/*
 * Wraps the IStorageManager whose state changed; the constructor stores it, and only this class
 * can reassign it.
 */
using Melbetix.SuperLucky.Storage;

namespace Melbetix.SuperLucky.Storage
{
	public class StorageManagerStateChangedEvent
	{
		#region Constructor
		public StorageManagerStateChangedEvent(IStorageManager manager)
		{
		    Manager = manager;
		}
		public IStorageManager Manager { get; private set; }

		#endregion
	}
}
