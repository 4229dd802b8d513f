/*
 * On Start, fills Text with the string GameDB loads from FilePath, if Text is assigned.
 */
using UnityEngine;

public class SetGUITextToFileText : MonoBehaviour 
{
	public string FilePath;
	public GUIText Text;

	void Start () 
	{
		if(Text != null)
		{
			Text.text = GameDB.LoadStringAsset(FilePath);
		}
	}
}
