using UnityEngine;

/// <summary>
/// Toggle an object by a region
/// </summary>
[ExecuteInEditMode]
public class ToggleByRegion : MonoBehaviour 
{
	/// <summary>
	/// The name of the region
	/// </summary>
	[SerializeField]
	string _regionName;

	/// <summary>
	/// The cached ToggleRegion object 
	/// </summary>
	ToggleRegion _region;

	/// <summary>
	/// The name of the region this ToggleByRegion instance references
	/// </summary>
	public string RegionName { get { return _regionName; } }

	/// <summary>
	/// Gets or sets the region the object belongs to
	/// </summary>
	public ToggleRegion Region 
	{ 
		get 
		{
			return _region;
		}
		
		set
		{
			if ( value == null && _region != null )
			{
				_region.RemoveObject( this );
			}

			_region = value;

			if ( _region != null && !string.IsNullOrEmpty( _region.RegionName ) )
			{
				_regionName = _region.RegionName; 
			}
		}
	}

	/// <summary>
	/// Finds the region using RegionName.
	/// </summary>
	public ToggleRegion FindRegion()
	{
		if ( !string.IsNullOrEmpty( RegionName ) )
		{
			if( _region != null )
			{
				// remove this from the previous region
				_region.RemoveObject( this );
			}

			_region = ToggleRegion.GetRegion( RegionName );

			if ( _region != null )
			{
				_region.AddObject( this );
			}
		}

		return _region;
	}

	void Start()
	{
		FindRegion();
	}
}
