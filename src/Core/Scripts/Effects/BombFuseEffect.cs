/*
 * Makes a bomb's fuse flicker between red and black once a ProjectileStuckInWorldEvent arrives,
 * using the event's StuckTime as the fuse length. When the fuse runs out the material is left red.
 * The material instance is taken in Start, and Update does nothing until it exists.
 */
using Melbetix.Events;
using static Melbetix.Unity.ProjectileSystem.Projectile;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// Controls the Bomb Fuse life
    /// </summary>
    public class BombFuseEffect: MonoBehaviour
    {
        #region Fields and Properties

        Material _material;
        
        float _fuseTime;

        float _flickerTimer;
        float _flickerSpeed = 0.5f;
        bool _flickerOn = true;
        
        #endregion

        #region Methods

        void StartFuse( float time )
        {
            _fuseTime = time;
            _flickerTimer = _flickerSpeed;
            _flickerOn = true;
        }

        #endregion
        
        #region Lifecycle

        private void Start()
        {
            _material = GetComponent<MeshRenderer>().material;
            
            this.RegisterEventHandler<ProjectileStuckInWorldEvent>(OnProjectileStuckInWorldEvent);
        }

        private void OnProjectileStuckInWorldEvent( ProjectileStuckInWorldEvent e )
        {
            StartFuse(e.StuckTime);
        }

        private void Update()
        {
            if( null == _material )
                return;
            
            if( _fuseTime > 0.0f )
            {
                _fuseTime -= Time.deltaTime;

                if( _fuseTime <= 0.0f )
                {
                    _material.SetColor( "_Color", Color.red );
                }
                else
                {
                    if( _flickerTimer > 0.0f )
                    {
                        _flickerTimer -= Time.deltaTime;

                        if( _flickerTimer <= 0.0f )
                        {
                            _flickerOn = !_flickerOn;
                            
                            _material.SetColor("_Color", _flickerOn ? Color.red : Color.black );
                            
                            // The next toggle waits a fifth of the remaining fuse, so the flashing
                            // speeds up. With a 3 s fuse, the first toggle (to black) comes at 0.5
                            // s, the next 0.5 s later, then 0.4 s after that.
                            _flickerTimer = _fuseTime / 5.0f;
                        }
                    }
                }
            }
        }
        
        #endregion
    }
}
