using TMPro;
using UnityEngine;

// A text with a drop shadow: the same string is written to the text and to its shadow copies below it.
public class ShadowText : MonoBehaviour
{
    public void SetText(string text)
    {
        foreach (TMP_Text t in GetComponentsInChildren<TMP_Text>(true))
        {
            t.text = text;
        }
    }
}
