/*
 * Drives one float shader property across the materials of a group of objects. The value follows
 * the component's enabled state: the enable value while active, the disable value while inactive.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Melbetix.SuperLucky.Animators
{
    public class SetMaterialPropertyOnGroup : MonoBehaviour
    {
        [SerializeField]
        private float OnDisableValue = 0;

        [SerializeField]
        private float OnEnableValue = 1;

        [SerializeField]
        private GameObject[] _objectList;

        private Material[] _materials;

        [SerializeField]
        private string _propName = string.Empty;

        private int _propertyId = -1;

        private void Awake()
        {
            // Renderer.materials returns per-renderer material instances, so the property change
            // stays on these objects and does not reach other objects using the same material
            // asset.
            List<Material> materials = new List<Material>();

            for (int i = 0; i < _objectList.Length; i++)
            {
                if (_objectList[i] != null)
                {
                    Renderer renderer = _objectList[i].GetComponent<Renderer>();
                    if (renderer != null)
                        materials.AddRange(renderer.materials);
                }
            }

            // Every material of each renderer is collected, so a property that a shader lacks is
            // simply set on it with no visible effect.
            _materials = materials.ToArray();
            _propertyId = Shader.PropertyToID(_propName);

            SetMaterialProperty(OnEnableValue);
        }

        private void OnEnable()
        {
            SetMaterialProperty(OnEnableValue);
        }

        private void OnDisable()
        {
            SetMaterialProperty(OnDisableValue);
        }

        private void SetMaterialProperty(float val)
        {
            // Until Awake has built the array, calls do nothing.
            if (_materials == null)
                return;

            for (int i = 0; i < _materials.Length; ++i)
                _materials[i].SetFloat(_propertyId, val);
        }
    }
}
