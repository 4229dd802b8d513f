using UnityEngine;

namespace Melbetix.Unity.Effects
{
    public class OrientToVelocity : MonoBehaviour
    {
        private Vector3 _lastPos;

        private void Start()
        {
            _lastPos = this.transform.position;
        }

        private void Update()
        {
            Vector3 currentPos = transform.position;
            Vector3 delta = _lastPos - currentPos; // flip it so our new forward is the opposite dir of travel
            transform.LookAt(currentPos + delta, Vector3.up);
            _lastPos = currentPos;
        }
    }
}
