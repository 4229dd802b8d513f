// The difficulty a level is played in: the normal run or the advanced (hard) one with its own coin and paw.
public enum GameMode
{
    Normal,
    Advanced
}
