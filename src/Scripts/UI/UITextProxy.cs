/*
 * Reads and writes a TextMeshPro's text through a plain string property. Without a TextController,
 * reads return null and writes are ignored.
 */
using UnityEngine;
using TMPro;


public class UITextProxy : MonoBehaviour
{
    public TextMeshPro TextController;

    public string Text
    {
        get
        {
            if(TextController != null)
            {
                return TextController.text;
            }

            return null;
        }

        set
        {
            if(TextController != null)
            {
                TextController.text = value;
            }
        }
    }
}
