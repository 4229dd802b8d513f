// How strongly a tail swipe's target reacted, weakest first; SwipeInteractionEvent only ever raises it.
namespace Melbetix.SuperLucky.Interactions
{
    public enum SwipeResultReaction
    {
        None,
        WooshInWind,
        PushBackLight,
        Breaks
    }
}
