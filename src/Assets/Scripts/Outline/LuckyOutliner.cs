/*
 * Outlines this object through the shared OutlineRenderer using a transparent outline shader.
 * Start builds the material and an OutlineObject that pairs this object's Renderer with it. Update
 * then retints the material, keeps looking for OutlineRenderer.Instance until one exists, and
 * hands the object over only while that renderer is enabled.
 */
using UnityEngine;
using Melbetix.SuperLucky.Outline;

namespace Melbetix.SuperLucky.Outline
{
    [RequireComponent(typeof(Renderer))]
    public class LuckyOutliner : MonoBehaviour
    {
        public Color _color;
        
        Material _mat;
        Renderer _renderer;

        OutlineRenderer _outlineRenderer;
        OutlineRenderer.OutlineObject _outlineObject;

        // Use this for initialization
        void Start()
        {
            FindInstance();

            _mat = new Material(Shader.Find("Hidden/Outline/Transparent"));
            _mat.hideFlags = HideFlags.HideAndDontSave;
            
            _outlineObject = new OutlineRenderer.OutlineObject();
            _outlineObject._Renderer = this.gameObject.GetComponent<Renderer>();
            _outlineObject._Material = _mat;
        }

        void FindInstance()
        {
            _outlineRenderer = OutlineRenderer.Instance;
        }

        // Update is called once per frame
        void Update()
        {
            // Color is set every frame, so changes to _color show at once.
            _mat.SetColor("_Color", _color);

            if (_outlineRenderer == null)
            {
                FindInstance();
                if (_outlineRenderer == null) return;
            }

            if (_outlineRenderer.enabled)
            {
                _outlineRenderer.DrawOutline(_outlineObject);
            }
        }
    }
}
