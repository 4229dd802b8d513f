// The tutorial events the player has been shown this session (kept in StaticData; cleared when a save profile is
// selected, so that a profile which has not seen them shows them again).
public class TutorialEvents
{
}
