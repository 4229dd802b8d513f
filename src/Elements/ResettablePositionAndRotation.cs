/*
 * Stores this object's position and rotation when a checkpoint event targets its Resettable, and
 * restores them in Start. Start makes sure a Resettable exists and registers the handler. It then
 * reads any PositionInfo that CheckpointManager holds for that Resettable.
 */
using UnityEngine;
using Melbetix.SuperLucky._Old.Checkpoint;

[RequireComponent(typeof(Resettable))]
public class ResettablePositionAndRotation : Element 
{
	public bool SaveTransformOnCheckpoint = true;

	public class PositionInfo
	{
		public Vector3 Position;
		public Quaternion Rotation;
	}

	private void OnCheckpointMarked( ResettableCheckpointEvent e )
	{
		// With saving off, checkpoints leave no stored transform, so Start later finds nothing to
		// restore.
		if (SaveTransformOnCheckpoint == false)
		{
			return;
		}
		
		var resettable = this.FindComponentUpwards<Resettable>();
		// Events aimed at other Resettables are ignored.
		if ( resettable != null && e.TargetResettable == resettable )
		{
			CheckpointManager.SetResetInfo( e.TargetResettable, new PositionInfo() { Position = this.transform.position, Rotation = this.transform.rotation } );
		}
	}
	
	void Start () 
	{
		if ( this.FindComponentUpwards<Resettable>() == null )
		{
			this.gameObject.AddComponent<Resettable>();
		}
		
		Events.RegisterEventHandler<ResettableCheckpointEvent>( OnCheckpointMarked );
		var resettable = this.EnsureComponent<Resettable>();
		if ( resettable != null )
		{
			PositionInfo info;
			CheckpointManager.TryGetResetInfo<PositionInfo>( resettable, out info );
			// If no info is stored, the transform placed in the scene stays as it is.
			if ( info != null )
			{
				this.transform.position = info.Position;
				this.transform.rotation = info.Rotation;
			}
		}
	}
}
