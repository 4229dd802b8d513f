/*
 * Spawns the projectile prefab at this object's position and drives it along this object's forward
 * axis, with an optional random spin. When ammo is in use, each shot spends one round. Ammo stays
 * between 0 and MaximumAmmo and is copied to an optional tally display when it changes. Start
 * copies it once so the display is set before the first change.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ProjectileLauncher : MonoBehaviour
{
    public GameObject ProjectilePrefab;
    public float LaunchSpeed = 30f;
    public float AngularLaunchSpeed;
    public int MaximumAmmo = 10;

    public bool UsesAmmo;
    public UITally AmmoTally;
    private int _ammo;
    public int Ammo
    {
        get
        {
            return _ammo;
        }
        set
        {
            // Excess is discarded: with MaximumAmmo 10, adding 3 to 9 gives 10. Writing the same
            // value again does not touch the tally.
            var clampValue = Mathf.Clamp(value, 0, MaximumAmmo);
            if(_ammo != clampValue)
            {
                _ammo = clampValue;
                if(AmmoTally != null)
                {
                    AmmoTally.Value = _ammo;
                }
            }
        }
    }

    private void Start()
    {
        if(AmmoTally != null)
        {
            AmmoTally.Value = _ammo;
        }
    }

    public void FireSingle()
    {
        if(ProjectilePrefab == null)
        {
            return;
        }

        if(UsesAmmo)
        {
            if(Ammo <= 0)
            {
                return;
            }

            Ammo--;
        }

        // The spawned object keeps the prefab's own rotation, not the launcher's; only the
        // velocity uses the launcher's forward axis.
        var projectile = Instantiate(ProjectilePrefab, transform.position, ProjectilePrefab.transform.rotation);
        var rigidbody = projectile.GetComponent<Rigidbody>();
        if(rigidbody == null)
        {
            return;
        }

        // A kinematic body is left where it spawned, with no velocity applied.
        if(rigidbody.isKinematic)
        {
            return;
        }

        rigidbody.velocity = transform.forward * LaunchSpeed;

        if(AngularLaunchSpeed != 0)
        {
            // The spin axis is random on each shot, and AngularLaunchSpeed sets its magnitude.
            rigidbody.angularVelocity = Random.onUnitSphere * AngularLaunchSpeed;
        }
    }
}
