/*
 * Each frame replaces DisplayText with a comma-separated list of connected joystick names, or a
 * message when there are none.
 */
using UnityEngine;
 
public class ButtonDebug : MonoBehaviour {
	private const int MaxPerLine = 1;
 
	public GUIText DisplayText;
 
	/// <summary>
	/// PrintOne appends the word and a space, and starts a new line after every MaxPerLine items,
	/// so every item with the value of 1.
	/// </summary>
	private void PrintOne(ref string text, ref int remainingOnLine, string toPrint) {
		text += toPrint + " ";
		if (--remainingOnLine <= 0) {
			text += "\n";
			remainingOnLine = MaxPerLine;
		}
	}
 
	private void Update() {
		var text = string.Empty;
 
		var joysticks = Input.GetJoystickNames();
		if (joysticks != null && joysticks.Length > 0) {
			for (var i = 0; i < joysticks.Length; ++i) {
				text += joysticks[i];
				if (i < joysticks.Length - 1) {
					text += ", ";
				}
			}
			text += "\n";
		}
		else {
			text += "No joysticks connected!";
		}
		DisplayText.text = text;
	}
}
