/*
 * Finds the nearest enabled AutoSignReceiver within a squared-distance limit and hands it a
 * localization term. It logs an error when that receiver refuses the text, and does nothing when
 * no receiver is in range.
 */
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class AutoSignSender : MonoBehaviour
    {
        [SerializeField]
        private float _maxSignDistanceSqr = 100.0f;

        public void TrySendAutoText(string locTerm)
        {
            AutoSignReceiver receiver = GetClosestAutoSignReceiver();

            if(receiver != null)
            {
                // SetSignText returns false when the receiver was already set or has no usable
                // text component.
                if(!receiver.SetSignText(locTerm))
                {
                    DebugMelbetix.LogError("Unable to set text for AutoSignSender: " + gameObject.name);
                }
            }
            else
            {
            }
        }

        public AutoSignReceiver GetClosestAutoSignReceiver()
        {
            float closestDistance = float.MaxValue;
            AutoSignReceiver closestReceiver = null;
            
            for(int i=0; i<AutoSignReceiver.GetReceiverCount(); i++)
            {
                AutoSignReceiver curReceiver = AutoSignReceiver.GetReceiver(i);
                // Squared distance avoids a square root and still orders receivers the same way as
                // true distance.
                float curDstSqr = Vector3.SqrMagnitude(transform.position - curReceiver.transform.position);

                // The strict less-than keeps the earlier receiver in the list when two are at
                // exactly the same distance. A receiver exactly at the limit still qualifies.
                if(curDstSqr < closestDistance && curDstSqr <= _maxSignDistanceSqr)
                {
                    closestDistance = curDstSqr;
                    closestReceiver = curReceiver;
                }
            }

            return closestReceiver;
        }
    }
}
