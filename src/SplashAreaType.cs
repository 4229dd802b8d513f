/// <summary>What a <see cref="SplashArea"/> is filled with; picks the splash effects.</summary>
public enum SplashAreaType
{
    Water,
    Lava,
    Tar,
    Sand,
    TronTar
}
