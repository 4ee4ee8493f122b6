/*
 * Checks that NumberToText keeps three significant digits and adds the suffix for each power of a
 * thousand.
 */
using Xunit;

public class RulesTests
{
    [Fact]
    public void NumberToTextShowsThreeDigitsWithTheSuffixOfEachPowerOfThousand()
    {
        Assert.Equal("999", UITools.NumberToText(new BigInteger(999)));
        Assert.Equal("12.3k", UITools.NumberToText(new BigInteger(12345)));
        Assert.Equal("12.3m", UITools.NumberToText(new BigInteger(12345678)));
        Assert.Equal("1M", UITools.NumberToText(new BigInteger("1000000000")));
        Assert.Equal("1T", UITools.NumberToText(BigInteger.Pow(10, 45)));
        // 10^51 is 10^6 times the T unit, and no suffix follows it, so the count is shown whole
        // with a star.
        Assert.Equal("1000000*", UITools.NumberToText(BigInteger.Pow(10, 51)));
    }
}
