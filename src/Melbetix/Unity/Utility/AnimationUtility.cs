using UnityEngine;

namespace Melbetix.Unity.Utility
{
    // Helpers for animated meshes.
    public static class AnimationUtility
    {
        // A costume part's mesh comes skinned to its own copy of the skeleton: point its bones at the bones of the same
        // name in the player's skeleton (under the target's root bone), so the swapped mesh follows the player's animation.
        public static void RepairPlayerSkinnedMesh(SkinnedMeshRenderer source, SkinnedMeshRenderer target)
        {
            Transform root = target.rootBone != null ? target.rootBone : target.transform.root;
            Transform[] bones = new Transform[source.bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                Transform bone = source.bones[i];
                bones[i] = bone != null ? FindDeep(root, bone.name) : null;
            }
            target.bones = bones;
        }

        private static Transform FindDeep(Transform parent, string name)
        {
            if (parent.name == name)
            {
                return parent;
            }
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform found = FindDeep(parent.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
