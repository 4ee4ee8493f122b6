/*
 * Keeps a number as its decimal string plus a System.Numerics value that is parsed lazily. The
 * constructors fill both; an instance holding only the string, as one read back from saved data
 * does, parses it on first use through Number. Every operator works on Number and returns a new
 * instance with its string already set. Equality and hashing go by numeric value, not by text.
 */
using System;

/// <summary>
/// The game's big number for scores, costs and goals. Its value lives in the serialised decimal
/// string, so it survives JsonUtility; the arithmetic is done by System.Numerics.BigInteger.
/// </summary>
[Serializable]
public class BigInteger
{
    /// <summary>
    /// Defaults to "0", so the parameterless constructor gives zero.
    /// </summary>
    public string value = "0";

    /// <summary>
    /// Not serialised, so an instance filled from saved data has this as null until Number parses
    /// value.
    /// </summary>
    [NonSerialized]
    private System.Numerics.BigInteger? number;

    public BigInteger()
    {
    }

    public BigInteger(string value)
    {
        // Parsing and then printing stores the canonical form: "007" is kept as "7" and "-0" as
        // "0". Text that is not an integer throws FormatException.
        number = System.Numerics.BigInteger.Parse(value);
        this.value = number.Value.ToString();
    }

    public BigInteger(int value) : this((System.Numerics.BigInteger)value)
    {
    }

    public BigInteger(System.Numerics.BigInteger value)
    {
        number = value;
        this.value = value.ToString();
    }

    private System.Numerics.BigInteger Number
    {
        get
        {
            // Parsed once and cached; later reads use the cached number and do not look at value
            // again.
            if (number == null) number = System.Numerics.BigInteger.Parse(value);
            return number.Value;
        }
    }

    public bool IsZero
    {
        get { return Number.IsZero; }
    }

    public static implicit operator BigInteger(int value)
    {
        return new BigInteger(value);
    }

    public static implicit operator BigInteger(System.Numerics.BigInteger value)
    {
        return new BigInteger(value);
    }

    public static implicit operator System.Numerics.BigInteger(BigInteger value)
    {
        return value.Number;
    }

    public static BigInteger operator +(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.Number + b.Number);
    }

    /// <summary>
    /// Keeps the sum as System.Numerics.BigInteger, so a running total can add wrapped values
    /// without making a new wrapper each time.
    /// </summary>
    public static System.Numerics.BigInteger operator +(System.Numerics.BigInteger a, BigInteger b)
    {
        return a + b.Number;
    }

    public static BigInteger operator -(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.Number - b.Number);
    }

    public static BigInteger operator -(BigInteger a)
    {
        return new BigInteger(-a.Number);
    }

    public static BigInteger operator *(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.Number * b.Number);
    }

    /// <summary>
    /// Integer division truncates toward zero, so 7/2 is 3 and -7/2 is -3; a zero divisor throws
    /// DivideByZeroException.
    /// </summary>
    public static BigInteger operator /(BigInteger a, BigInteger b)
    {
        return new BigInteger(a.Number / b.Number);
    }

    private static int Compare(BigInteger a, BigInteger b)
    {
        return a.Number.CompareTo(b.Number);
    }

    public static bool operator <(BigInteger a, BigInteger b)
    {
        return Compare(a, b) < 0;
    }

    public static bool operator <=(BigInteger a, BigInteger b)
    {
        return Compare(a, b) <= 0;
    }

    public static bool operator >(BigInteger a, BigInteger b)
    {
        return Compare(a, b) > 0;
    }

    public static bool operator >=(BigInteger a, BigInteger b)
    {
        return Compare(a, b) >= 0;
    }

    public static bool operator ==(BigInteger a, BigInteger b)
    {
        // Two nulls are equal and a single null is not; otherwise the values compare numerically,
        // so new BigInteger("010") equals 10.
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
        return Compare(a, b) == 0;
    }

    public static bool operator !=(BigInteger a, BigInteger b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is BigInteger && this == (BigInteger)obj;
    }

    public override int GetHashCode()
    {
        // The hash comes from the number, so equal values hash alike whatever text they were made
        // from.
        return Number.GetHashCode();
    }

    public override string ToString()
    {
        return Number.ToString();
    }

    public static BigInteger Pow(int value, int exponent)
    {
        // Exact power: Pow(10, 3) is 1000; a negative exponent throws.
        return new BigInteger(System.Numerics.BigInteger.Pow(value, exponent));
    }

    public static int ToInt32(BigInteger value)
    {
        // The explicit conversion throws OverflowException outside the int range, for example at
        // 3000000000.
        return (int)value.Number;
    }

    public string NumberToText()
    {
        return UITools.NumberToText(this);
    }
}
