/*
 * Spawns a message panel from the "Prefabs/UI/UIMessage" resource, fills its title and body text,
 * and plays one screen effect when it is shown and another when its object is destroyed. Show is
 * the entry point, and Destroy removes the panel, which runs OnDestroy and so the hide effect.
 */
using UnityEngine;
using TMPro;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Storage;

public class UIMessage : MonoBehaviour
{
	public GameObject TitleText;
	public GameObject BodyText;

	public string ShowScreenEffect = "peripheral_disconnected_screen_on";
	public string HideScreenEffect = "peripheral_disconnected_screen_off";

    // Use this for initialization
    void Start ()
	{
	}

    void OnDestroy()
	{
		// Runs whenever the panel's object is destroyed, including through Destroy below, so the
		// hide effect plays however the panel goes away.
		EffectUtil.PlayEffect(this, HideScreenEffect, false, false);
	}

    // Spawn the UI that will also show the input prompt
	public static GameObject Show(string title, string message)
	{
		GameObject prefab = ResourceLoader.Load<GameObject>("Prefabs/UI/UIMessage");
		if (prefab == null)
		{
			DebugMelbetix.LogError("Missing UIMessage Prefab!");
			return null;
		}

		GameObject uiMessageObject = Instantiate(prefab);
		if (uiMessageObject != null)
		{
			UIMessage uiMessageComponent = uiMessageObject.GetComponent<UIMessage>();
			if (uiMessageComponent != null)
			{
				// An empty title or body hides that text object instead of leaving blank text
				// visible.
				uiMessageComponent.SetTextAndActivate(uiMessageComponent.TitleText, title);
				uiMessageComponent.SetTextAndActivate(uiMessageComponent.BodyText, message);
				EffectUtil.PlayEffect(uiMessageComponent, uiMessageComponent.ShowScreenEffect, false, false);
			}
		}

		return uiMessageObject;
	}

	public void SetTextAndActivate(GameObject textObject, string textString)
	{
		TextMeshPro textMeshPro = textObject.GetComponent<TextMeshPro>();

		// A text object without a TextMeshPro component is left untouched. Otherwise, null or
		// empty text clears and deactivates the object, and any other text is written and the
		// object activated.
		if( !string.IsNullOrEmpty(textString) &&
		    textMeshPro != null )
		{
			textMeshPro.text = textString;
			textMeshPro.gameObject.SetActive(true);
		}
		else if (textMeshPro != null)
		{
			textMeshPro.text = string.Empty;
			textMeshPro.gameObject.SetActive(false);
		}
	}

	public void Destroy()
	{
		Destroy(this.gameObject);
	}
}
