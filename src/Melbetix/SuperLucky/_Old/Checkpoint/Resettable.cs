using Melbetix.SuperLucky.Global;
using UnityEngine;

namespace Melbetix.SuperLucky._Old.Checkpoint
{
    // Gives an object a stable id in its scene and registers it with the CheckpointManager, which keeps whether it
    // still exists at the last checkpoint and removes it again when the level restarts from there.
    public class Resettable : Element
    {
        public string ID { get; private set; }
        public int SceneID { get; private set; }
        public bool Destroyed { get; private set; }

        public static string CreateID(string key, Vector3 position)
        {
            return string.Format("{0}:{1}:{2:F2},{3:F2},{4:F2}", GameScenesInterface.loadedLevelName, key, position.x, position.y, position.z);
        }

        public static void SetDestroyed(Component component)
        {
            var resettable = component != null ? component.GetComponentInParent<Resettable>() : null;
            if (resettable != null)
            {
                resettable.Destroyed = true;
            }
        }

        private void Awake()
        {
            SceneID = GameScenesInterface.loadedLevel;
            ID = CreateID(gameObject.name, transform.position);
        }

        private void Start()
        {
            CheckpointManager.Register(this);
        }

        public void MarkDestroyed()
        {
            Destroyed = true;
            Destroy(gameObject);
        }
    }
}
