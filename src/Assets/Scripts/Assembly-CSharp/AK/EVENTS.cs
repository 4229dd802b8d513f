public partial class AK
{
    public partial class EVENTS
    {
    }
}
