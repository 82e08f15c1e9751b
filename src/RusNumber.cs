/*
 * Spells an amount in Russian by splitting it into three-digit groups from billions down to units,
 * then writing each group's hundreds, tens and units followed by the group word in the form its
 * last two digits require.
 */
using System.Text;

namespace ActsExpertise
{
    /// <summary>
    /// Writes a whole rouble amount in Russian words, ending with a space, for "... руб." lines.
    /// </summary>
    public static class RusNumber
    {
        private static readonly string[] Hundreds = { "", "сто ", "двести ", "триста ", "четыреста ", "пятьсот ", "шестьсот ", "семьсот ", "восемьсот ", "девятьсот " };
        private static readonly string[] Tens = { "", "десять ", "двадцать ", "тридцать ", "сорок ", "пятьдесят ", "шестьдесят ", "семьдесят ", "восемьдесят ", "девяносто " };
        private static readonly string[] Teens = { "десять ", "одиннадцать ", "двенадцать ", "тринадцать ", "четырнадцать ", "пятнадцать ", "шестнадцать ", "семнадцать ", "восемнадцать ", "девятнадцать " };
        private static readonly string[] UnitsMale = { "", "один ", "два ", "три ", "четыре ", "пять ", "шесть ", "семь ", "восемь ", "девять " };
        /// <summary>
        /// Used only for the thousands group, where "тысяча" is feminine: 1000 gives "одна тысяча
        /// ", and 2000 gives "две тысячи ".
        /// </summary>
        private static readonly string[] UnitsFemale = { "", "одна ", "две ", "три ", "четыре ", "пять ", "шесть ", "семь ", "восемь ", "девять " };

        // Each group: the forms for 1, 2-4 and 5-20, and whether its units are feminine.
        private static readonly string[][] Groups =
        {
            new[] { "", "", "" },
            new[] { "тысяча ", "тысячи ", "тысяч " },
            new[] { "миллион ", "миллиона ", "миллионов " },
            new[] { "миллиард ", "миллиарда ", "миллиардов " }
        };

        public static string Str(int val)
        {
            // Handled first because the loop below skips every group that is zero, so it would
            // otherwise return an empty string.
            if (val == 0)
                return "ноль ";
            var sb = new StringBuilder();
            // Copied into a long so that int.MinValue can be negated without overflow: -2147483648
            // becomes 2147483648, which the billions group begins as "два миллиарда ".
            long n = val;
            if (n < 0)
            {
                sb.Append("минус ");
                n = -n;
            }
            // Runs from billions (g = 3, divisor 1000³) down to units, and skips a group whose
            // digits are all zero: 1000000 gives just "один миллион ".
            for (int g = Groups.Length - 1; g >= 0; g--)
            {
                long divisor = 1;
                for (int i = 0; i < g; i++)
                    divisor *= 1000;
                int part = (int)(n / divisor % 1000);
                if (part == 0)
                    continue;
                sb.Append(Hundreds[part / 100]);
                int rest = part % 100;
                if (rest >= 10 && rest < 20)
                    sb.Append(Teens[rest - 10]);
                else
                    sb.Append(Tens[rest / 10]).Append(g == 1 ? UnitsFemale[rest % 10] : UnitsMale[rest % 10]);
                int units = rest % 10;
                // The numbers 11-19 and last digits 0 or 5-9 take the third form, 1 takes the
                // first and 2-4 the second: 21000 gives "двадцать одна тысяча ", and 12000 gives
                // "двенадцать тысяч ". Group 0 holds empty forms, so units get no word.
                if (rest >= 10 && rest < 20 || units == 0 || units >= 5)
                    sb.Append(Groups[g][2]);
                else if (units == 1)
                    sb.Append(Groups[g][0]);
                else
                    sb.Append(Groups[g][1]);
            }
            return sb.ToString();
        }
    }
}
