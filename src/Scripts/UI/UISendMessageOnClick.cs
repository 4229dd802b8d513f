/*
 * Sends Message up the hierarchy on click, and does not treat a missing receiver as an error.
 */
using UnityEngine;

public class UISendMessageOnClick : UIButton
{
    public string Message;

    protected override void OnClick()
    {
        base.SendMessageUpwards(Message, SendMessageOptions.DontRequireReceiver);
    }
}
