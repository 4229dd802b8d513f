/*
 * Hands its Renderer to the CharShadowRenderer singleton each Update, which runs before that
 * singleton's LateUpdate draws and then forgets the collected renderers. Nothing is drawn while no
 * singleton exists.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// Renders objects to the shadow buffer
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class CharShadow : MonoBehaviour
    {
        #region Fields and Properties
        Renderer _renderer;
        #endregion
        
        #region Lifecycle
        private void Start()
        {
            _renderer = GetComponent<Renderer>();
        }

        private void Update()
        {
            if( null != CharShadowRenderer.Instance )
            {
                CharShadowRenderer.Instance.DrawShadow( _renderer );
            }
        }
        #endregion
    }
}
