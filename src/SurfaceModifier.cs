/*
 * Gives a collider's surface a type, a material and a carry velocity. CombinedSettings clones the
 * shared default for the type once per component and writes the current material into the copy on
 * each read, so changes to the copy never reach the shared defaults.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using UnityEngine;

// Marks a collider's surface: its type, its material and how fast it carries what stands on it.
public class SurfaceModifier : MonoBehaviour
{
    public SurfaceType Type = SurfaceType.Normal;
    public SurfaceMaterialType MaterialType = SurfaceMaterialType.Default;
    public Vector3 DeltaPerSecond;

    private SurfaceSettings _combined;

    public SurfaceSettings CombinedSettings
    {
        get
        {
            if (_combined == null)
            {
                _combined = GetSurfaceSettings(Type).Clone();
            }
            _combined.MaterialType = MaterialType;
            return _combined;
        }
    }

    /// <summary>
    /// Indexed by the numeric SurfaceType value: 0 is plain, 1 is a walking wall and 2 has a
    /// friction of 0.1. A value of 3 or more throws IndexOutOfRangeException.
    /// </summary>
    private static readonly SurfaceSettings[] Defaults =
    {
        new SurfaceSettings(),
        new SurfaceSettings { IsWalkingWall = true },
        new SurfaceSettings { Friction = 0.1f }
    };

    public static SurfaceSettings GetSurfaceSettings(SurfaceType type)
    {
        return Defaults[(int)type];
    }
}
