using Melbetix.Unity.Config;
using UnityEngine;

/// <summary>
/// Enable or Disable the object, depending upon whether the specified boolean config is set.
/// </summary>
public class ConfigSetActive : MonoBehaviour
{
	public enum eEnableDisable { Enable, Disable };

	public string ConfigName;
	public eEnableDisable Action;
	public GameObject Target;

	void Awake()
	{

	}

	void Start()
	{
		if (!string.IsNullOrEmpty(ConfigName) && Target != null)
		{
			if( ConfigUtility.IsBoolSet( ConfigName ) )
				Target.SetActive(Action == eEnableDisable.Enable);
			else
				Target.SetActive(Action == eEnableDisable.Disable);
		}

		Destroy(this);
	}

	void Update()
	{

	}
}
