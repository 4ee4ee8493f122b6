/*
 * Static UI helpers: compact number strings with suffixes from the scales table, minute:second
 * time strings, and a zero-alpha colour used to hide elements before a fade-in.
 */
using UnityEngine;

public class UITools
{
    /// <summary>
    /// scales[i] is the suffix for a value divided by 1000 i times. The loops start at 1, so index
    /// 0 is never appended.
    /// </summary>
    static string[] scales = new string[] {"",	"k",	"m",	"M",	"b",	"t",	"q",	"Q",	"s",	"S",	"o",	"n",	"d",	"u",	"D",	"T" };

    public static string NumberToText(int num)
    {
        if (num < 1000)
        {
            return num.ToString();
        }

        if (num < 1000000)
        {
            // For example, 12345 becomes 12.345, and G3 rounds it to "12.3k".
            return (num * 1f / 1000).ToString("G3") + "k";
        }

        // A million and up is shown as the BigInteger is, e.g. 2500000 becomes "2.5m".
        return NumberToText(new BigInteger(num));
    }

    public static string NumberToText(BigInteger num)
    {
        if (num < 1000)
        {
            return num.ToString();
        }

        BigInteger val = num;
        // Each pass divides by 1000 until at most six digits remain, and the float division
        // supplies the last factor of 1000. For example, 1234567 becomes 1234, then 1.234, shown
        // as "1.23m". Once the suffixes run out, the quotient is returned with "*".
        for (int i = 1;i < scales.Length;i++)
        {
            if (val <= 999999)
            {
                return (BigInteger.ToInt32(val) * 1f / 1000).ToString("G3") + scales[i];
            }
            val = val / 1000;
        }

        return val.ToString() + "*";
    }

    /// <summary>
    /// The unit comes from reference but is applied to num, so num 5000 with reference 2000000
    /// gives "0.005m".
    /// </summary>
    public static string NumberToText(BigInteger num, BigInteger reference)
    {
        if (reference < 1000)
        {
            return num.ToString();
        }

        BigInteger val = num;
        BigInteger refer = reference;
        for (int i = 1; i < scales.Length; i++)
        {
            if (refer <= 999999)
            {
                return (BigInteger.ToInt32(val) * 1f / 1000).ToString("G3") + scales[i];
            }
            val = val / 1000;
            refer = refer / 1000;
        }

        return val.ToString() + "*";
    }

    public static string NumberToText2(BigInteger num)
    {
        return NumberToText(num);
    }

    public static string NumberToText2(int num)
    {
        if (num < 1000)
        {
            return num.ToString();
        }

        string valNum;
        string valDev;
        if (num < 100000)
        {
            valNum = (num * 1f / 1000).ToString("G2") + "k";
            valDev = (num / 1000).ToString("G2") + "k";
        } else
        if (num < 1000000)
        {
            valNum = (num * 1f / 1000).ToString("G3") + "k";
            valDev = (num / 1000).ToString("G3") + "k";
        } else
        {
            valNum = (num * 1f / 1000000).ToString("G2") + "m";
            valDev = (num / 1000000).ToString("G2") + "m";
        }
        // If the float text came out in scientific notation, the integer-division text is returned
        // instead.
        if (valNum.IndexOf("E") > -1)
        {
            return valDev;
        }
        return valNum;
    }

    /// <summary>
    /// Hours are added only above 3600 s: 3725 gives "1:02:05", while 3600 itself gives "60:00".
    /// </summary>
    public static string SecondsToText(int seconds)
    {
        string prefix = string.Empty;
        if (seconds > 3600)
        {
            prefix = (seconds / 3600)+":";
            seconds = seconds % 3600;
        }
        return prefix + (seconds / 60).ToString("D2") + ":" + (seconds % 60).ToString("D2");
    }

    public static Color ColorAlpha(Color color)
    {
        color.a = 0f;
        return color;
    }

}
