/*
 * Saves and restores a game object's world position through one slot of an object table. When
 * writing, it can snap the position to the nearest mapped transform from the set named in
 * _useMappedTransforms. When reading, it moves the object to the stored position. Start registers
 * the component as a record element before any serialization, because ReDirty, which every
 * serialize pass queues for the next frame, dereferences _record.
 */
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Interactables.RespawnController;
using UnityEngine;

namespace Melbetix.SuperLucky.Records.Helpers
{
    public class RememberPosition : MonoBehaviour, ISerializeToObjectTable
    {
        private RecordElement _record;
        [SerializeField]
        private string _useMappedTransforms;

        [SerializeField] private bool _requireRespawnController;
        private RespawnControllerLink _respawnController;
        [SerializeField] private bool _clearDirtyStateOnDestroy = true;

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            var position = transform.position;
            if (!string.IsNullOrEmpty(_useMappedTransforms) && stream.IsWriting)
            {
                var nearest = MappedTransformDictionary.FindNearest(_useMappedTransforms, position, 0f);
                if (nearest != null)
                {
                    position = nearest.transform.position;
                }
            }
            
            // Takes one slot. When reading, position changes only if that slot holds the right
            // type, so a missing or mismatched value leaves the object where it is.
            stream.Serialize(ref position);
            
            StartCoroutine(ReDirty());

            if (_respawnController != null && _respawnController.Controller != null)
            {
                // This runs in both directions. On a write, the linked controller is moved to the
                // snapped position even though this transform is not.
                _respawnController.Controller.transform.position = position;
            }
            
            if (!stream.IsWriting)
                transform.position = position;
        }

        private void OnDestroy()
        {
            if (_clearDirtyStateOnDestroy && _record != null)
            {
                _record.ClearChangeState();
            }
        }

        IEnumerator ReDirty()
        {
            yield return null;
            _record.MarkDirty();
        }


        IEnumerator Start()
        {
            if (_requireRespawnController)
            {
                _respawnController = GetComponent<RespawnControllerLink>();
                if (_respawnController == null)
                {
                    // Retries once, a frame later. If the link is still absent, _respawnController
                    // stays null and serialization skips it.
                    yield return null;
                    _respawnController = GetComponent<RespawnControllerLink>();
                }
            }

            
            _record = RecordRootComponent.RegisterAttachedElement(this);
            _record.MarkDirty();
        }
    }
}
