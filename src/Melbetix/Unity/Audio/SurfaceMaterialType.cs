namespace Melbetix.Unity.Audio
{
    // What a surface is made of, for step and impact sounds.
    public enum SurfaceMaterialType
    {
        Default,
        Grass,
        Dirt,
        Stone,
        Wood,
        Metal,
        Sand,
        Snow,
        Water
    }
}
