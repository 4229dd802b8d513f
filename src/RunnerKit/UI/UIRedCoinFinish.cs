/*
 * Only holds inspector-assigned title, body and count text fields, with no behaviour.
 */
using UnityEngine;
using TMPro;

public class UIRedCoinFinish : MonoBehaviour
{
    public TextMeshPro Title;
    public TextMeshPro Body;
    public TextMeshPro Count;
}
