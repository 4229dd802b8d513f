// What kind of surface a ground collision tracker's current contact is, by the contact normal's slope.
public enum ContactType
{
    None,
    Ground,
    Slope,
    Wall,
    Ceiling
}
