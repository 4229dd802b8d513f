// The kind of a shared-trigger link between components: a one-off trigger or a signal that holds a value.
public enum VisualLinkType
{
    Trigger,
    Signal
}
