/*
 * Base for components that hook into level generation. Every hook is an empty virtual that
 * receives the running generator, so a subclass overrides only the phases it cares about.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public abstract class LevelGenerationOperation : MonoBehaviour
    {
        public virtual void OnGenerationBegin(LevelGenerator generator)
        {
        }
        
        public virtual void OnSocketsSelected(LevelGenerator generator)
        {
        }

        public virtual void OnPlatformsFinished(LevelGenerator generator)
        {
        }

        public virtual void OnGenerationEnd(LevelGenerator generator)
        {
        }
    }
}
