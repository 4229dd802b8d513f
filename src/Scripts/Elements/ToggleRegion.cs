using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ToggleRegion : MonoBehaviour 
{
	bool _regionStateSet;
	bool _lastRegionState;
	static Dictionary<string, ToggleRegion> _regionsByName = new Dictionary<string, ToggleRegion>( System.StringComparer.OrdinalIgnoreCase );

	[SerializeField]
	string _regionName;

	[HideInInspector]
	[SerializeField]
	string _lastRegionName;

	List<ToggleByRegion> _objects = new List<ToggleByRegion>();

	/// <summary>
	/// Region name for getting a region
	/// </summary>
	public string RegionName { get { return _regionName; } }

	/// <summary>
	/// Returns the region 
	/// </summary>
	public static ToggleRegion GetRegion( string name )
	{
		ToggleRegion region = null;
		_regionsByName.TryGetValue( name, out region );
		
		return region;
	}

	/// <summary>
	/// Adds an object to the region
	/// </summary>
	public void AddObject( ToggleByRegion toggleByRegion )
	{
		if ( toggleByRegion != null && !_objects.Contains( toggleByRegion ) )
		{
			_objects.Add( toggleByRegion );
		}
	}

	/// <summary>
	/// Removes an object from the region
	/// </summary>
	public void RemoveObject( ToggleByRegion toggleByRegion )
	{
		if( toggleByRegion != null )
		{
			_objects.Remove( toggleByRegion );
		}
	}

	/// <summary>
	/// Set the state of all objects in the region
	/// </summary>
	/// <param name="state">If set to <c>true</c> state.</param>
	public void SetRegionState( bool state )
	{
		if ( state != _lastRegionState || !_regionStateSet )
		{
			_regionStateSet = true;
			_lastRegionState = state;
			
			foreach ( ToggleByRegion objRef in _objects )
			{
				if ( objRef.gameObject != null )
				{
					objRef.gameObject.SetActive( _lastRegionState );
				}
			}
		}
	}

	void Awake()
	{
		if ( !string.IsNullOrEmpty( _regionName ) )
		{
			_lastRegionName = _regionName;
			_regionsByName[ _regionName ] = this;
		}
	}

	void Update()
	{
		if ( Application.isPlaying )
		{
			SetRegionState( Camera.main == null || GetComponent<Collider>() == null || GetComponent<Collider>().bounds.Contains( Camera.main.transform.position) );
		}
	}
}
