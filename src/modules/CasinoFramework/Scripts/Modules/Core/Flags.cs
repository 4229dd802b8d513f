using System;
using System.Globalization;

/**
 * Represents a set of flags of a given type. 
 * 
 * T must be an enum type with values that are powers of 2.
 */
public class Flags<T> where T : struct, IConvertible
{

    // Public Attributes
    public Func<int> MaskGetter;
    public Action<int> MaskSetter;

    // Private Attributes
    private static IFormatProvider _formatProvider = CultureInfo.InvariantCulture.NumberFormat;
    private int _mask = 0;

    /**
     * Constructor.
     */
    public Flags()
    {
        MaskGetter = () => _mask;
        MaskSetter = (int mask) => { _mask = mask; };
    }

    /**
     * Gets/sets this.Mask.
     */
    public int Mask
    {
        get { return MaskGetter(); }
        set { MaskSetter(value); }
    }

    /**
     * Converts the flag to an int.
     */
    private static int ToInt(T flag)
    {
        return flag.ToInt32(_formatProvider);
    }

    /**
     * Includes the flag with a Flags object.
     */
    public void Include(T flag)
    {
        Mask = Mask | ToInt(flag);
    }

    /**
     * Excludes the flag from a Flags object.
     */
    public void Exclude(T flag)
    {
        Mask = Mask & ~ToInt(flag);
    }

    /**
     * Checks whether the flag is contained in a Flags object.
     */
    public bool Contain(T flag)
    {
        return (Mask & ToInt(flag)) != 0;
    }

    /**
     * Checks whether all of the specified flags are contained in a Flags object.
     */
    public bool Contains(params T[] flags)
    {
        if (flags.Length == 0)
        {
            return false;
        }

        foreach (T flag in flags)
        {
            if (!Contain(flag))
            {
                return false;
            }
        }

        return true;
    }
};
