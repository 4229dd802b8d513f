// What a point of interest is, so the player's head look can react to it (a shiny thing, an enemy, the camera...).
public enum PointOfInterestType
{
    Default,
    Shiny,
    Enemy,
    Camera,
    UICamera,
    NPC,
    Player,
    Boss
}
