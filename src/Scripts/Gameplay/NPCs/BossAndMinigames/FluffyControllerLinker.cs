/*
 * Relays play control to a referenced FluffyController so other objects can start or stop it. When
 * the reference is missing it logs an error and returns. SetSequenceIndex also logs an error when
 * the controller's SequenceSelector property is null.
 */
using UnityEngine;

using Debug = Melbetix.Unity.Debug.DebugMelbetix;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    using Debug = Melbetix.Unity.Debug.DebugMelbetix;
    public class FluffyControllerLinker : MonoBehaviour
    {
        [SerializeField]
        private FluffyController _fluffyController;

        public void SetIsPlaying(bool isPlaying)
        {
            if (_fluffyController == null)
            {
                Debug.LogErrorFormat("FluffyControllerOnLinker on {0} can't SetIsPlaying because it's linked controller doesn't exist!", this.name);
                return;
            }

            // Turning playing off through this call also makes the controller send its completion
            // trigger.
            _fluffyController.SetIsPlaying(isPlaying);
        }

        public void SetSequenceIndex(int sequence)
        {
            if (_fluffyController == null)
            {
                Debug.LogErrorFormat("FluffyControllerOnLinker on {0} can't SetSequenceIndex because it's linked controller doesn't exist!", this.name);
                return;
            }

            if (_fluffyController.SequenceSelector == null)
            {
                Debug.LogErrorFormat("FluffyControllerOnLinker on {0} can't SetSequenceIndex because it's linked controller doesn't have a NodesSequenceSelector!", this.name);
                return;
            }
        }

    }
}
