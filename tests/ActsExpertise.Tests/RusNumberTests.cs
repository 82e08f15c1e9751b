/*
 * Checks that RusNumber.Str writes a whole number in Russian words, ending with a space, with
 * thousands in the feminine form (две, одна).
 */
using Xunit;

namespace ActsExpertise.Tests
{
    public class RusNumberTests
    {
        [Theory]
        [InlineData(0, "ноль ")]
        [InlineData(15, "пятнадцать ")]
        [InlineData(2126, "две тысячи сто двадцать шесть ")]
        [InlineData(21000, "двадцать одна тысяча ")]
        [InlineData(1011005, "один миллион одиннадцать тысяч пять ")]
        public void AmountIsWrittenInWords(int amount, string words)
        {
            Assert.Equal(words, RusNumber.Str(amount));
        }
    }
}
