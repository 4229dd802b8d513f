// Something that hands out shimmers (coins) and specials when defeated or collected; HelperFunctions counts them in prefabs.
public interface IGrantShimmers
{
    /// <summary>
    /// No range is enforced here; each implementer chooses its own counts.
    /// </summary>
    int ShimmerSpawnCount { get; }

    int SpecialSpawnCount { get; }
}
