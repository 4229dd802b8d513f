/// <summary>
/// Defines a request for a particular EffectSetup be replaced with some other
/// content. 
/// </summary>
public class EffectReplacementEvent
{
    #region Events

    #endregion

    #region Public Fields

    /// <summary>
    /// If non-null, will replace the effect being played.
    /// </summary>
    public Effect.EffectSetup ReplacementEffectSetup = null;

    #endregion

    #region Public Constructors

    public EffectReplacementEvent(Effect.EffectSetup effectSetup, string effectString)
    {
        Initialize(effectSetup, effectString);
    }
    #endregion

    #region Properties
    /// <summary>
    /// The EffectSetup this replacement event initially refers to.
    /// </summary>
    public Effect.EffectSetup EffectSetup { get; private set; }

    /// <summary>
    /// The effect string that's attempting to be replaced.
    /// </summary>
    public string EffectString { get; private set; }
    #endregion

    #region Public Methods

    /// <summary>
    /// Initializes the replacement event with the given effect string and setup.
    /// </summary>
    public void Initialize(Effect.EffectSetup effectSetup, string effectString)
    {
        EffectSetup = ReplacementEffectSetup = effectSetup;
        EffectString = effectString;
    }
    #endregion
}
