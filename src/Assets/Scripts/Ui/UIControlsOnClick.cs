using UnityEngine;

/// <summary>
/// Destroys ObjectToDestroy each time the UIClickEvent handler registered in Start fires.
/// </summary>
public class UIControlsOnClick : Element
{
	public GameObject ObjectToDestroy;
	
	void OnClick()
	{
		Destroy(ObjectToDestroy);
	}

	private void Start()
	{
		Events.RegisterEventHandler<UIClickEvent>((e) =>
		{
			OnClick();
		});
	}
}
