/*
 * Plays the launch effect and sound at the object's position when it starts, and the explosion
 * effect and sound when it is destroyed. All four names can be changed in the inspector.
 */
using Melbetix;
using Melbetix.Unity.Audio;
using UnityEngine;

public class RocketProjectileVisual : MonoBehaviour
{
    [SerializeField]
    private string _explodeEffect = "Rocket Explode";

    [SerializeField]
    private string _explodeSound = "GlubLub_Projectile_Impact";

    [SerializeField]
    private string _launchEffect = "Rocket Launch";

    [SerializeField] 
    private string _LaunchSound = "GlubLub_Projectile_Fire";
    
    
	// Use this for initialization
	void Start ()
	{
		EffectUtil.PlayEffect(this, _launchEffect);

	    MelbetixAudio.PostEventAt(_LaunchSound, transform.position, null);
	}

    /// <summary>
    /// Unity calls this on any destruction of the object, so the explosion plays however the object
    /// is removed.
    /// </summary>
    public void OnDestroy()
    {
        EffectUtil.PlayEffect(this, _explodeEffect);

        MelbetixAudio.PostEventAt(_explodeSound, transform.position, null);
    }
}
