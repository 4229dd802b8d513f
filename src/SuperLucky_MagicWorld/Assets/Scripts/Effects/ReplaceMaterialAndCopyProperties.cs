using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{

    /// <summary>
    /// This component replaces the mesh renderer material on the object its attached to with a new material. You can also specify material
    /// properties on the new material to copy over. (The new material may not have the same properties as the original)
    /// </summary>
    public class ReplaceMaterialAndCopyProperties : MonoBehaviour
    {

        /// <summary>
        /// The new material to use
        /// </summary>
        [SerializeField]
        private Material _newMaterial;

        /// <summary>
        /// The names of the textures we want to copy from the original material to the new one
        /// </summary>
        [SerializeField]
        List<string> _texturesToCopy = new List<string>();

        /// <summary>
        /// Renderers to ignore and not replace with the new material
        /// </summary>
        [SerializeField]
        List<Renderer> _ignoreRenderers;

        void Start()
        {
            List<Renderer> rends = new List<Renderer>();
            GetComponentsInChildren(rends);

            for(int i = 0; i < rends.Count; i++)
            {
                var r = rends[i];

                //if this is a renderer we should ignore. Skip it
                if (_ignoreRenderers != null && _ignoreRenderers.Contains(r))
                    continue;

                //Get the materials for this renderer
                var mats = r.sharedMaterials;

                //Replace each material with a new one that has the properties we want
                for(int j = 0; j < mats.Length; j++)
                {
                    mats[j] = CreateModifiedMaterial(mats[j]);
                }

                //Set the materials back on the renderer
                r.sharedMaterials = mats;
            }
        }

        /// <summary>
        /// Create a new material with the properties we want
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        Material CreateModifiedMaterial(Material source)
        {
            //If there's no new material specified, do nothing
            if (_newMaterial == null)
                return source;

            //Create a new instance of the material so we don't modify the original and copy over the properties
            Material m = Material.Instantiate(_newMaterial);
            for(int i = 0; i < _texturesToCopy.Count; i++)
            {
                var texture = _texturesToCopy[i];

                //if the name is empty, skip it
                if (string.IsNullOrEmpty(texture))
                    continue;

                if( m.HasProperty(texture) && source.HasProperty(texture))
                {
                    m.SetTexture(texture, source.GetTexture(texture));
                }
            }
            return m;
        }
    }
}
