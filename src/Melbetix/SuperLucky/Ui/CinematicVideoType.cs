// Which of the game's cinematics a video is: the intro, the outro, or none in particular.
namespace Melbetix.SuperLucky.Ui
{
    public enum CinematicVideoType
    {
        Undefined,
        Intro,
        Outro
    }
}
