/*
 * Maps a reporting year and month to a penalty amount for an act. The static factory picks a
 * calculator. Years 2014 to 2018 and January to May 2019 return one fixed amount whatever the act.
 * From June 2019 and in 2020, the amount depends on the act's `MTypeId`, and unlisted types give
 * 0. Any other year throws.
 */
using System;

namespace ActsExpertise
{
    public static class PenaltyCalculator
    {
        /// <summary>
        /// The check for 2019 with `month` &gt;= 6 must come before the plain 2019 check, or the
        /// part-two calculator would never be chosen. For example, (2019, 6) gives part two and
        /// (2019, 5) gives the single 2019 amount. A year such as 2013 or 2021 throws with the year
        /// in the message.
        /// </summary>
        public static IPenaltyCalculator GetPenaltyCalculator(int year,int month)
        {
            if (year == 2020)
            {
                return new PenaltyCalculator2020();
            }
            if (year == 2019 && month >=6)
            { return new PenaltyCalculator2019part2(); }
            if (year == 2019)
            { return new PenaltyCalculator2019(); }
            if (year == 2018)
            { return new PenaltyCalculator2018(); }
            if (year == 2017)
            { return new PenaltyCalculator2017(); }
            if (year == 2016)
            { return new PenaltyCalculator2016(); }
            if (year == 2015)
            { return new PenaltyCalculator2015(); }
            if (year == 2014)
            { return new PenaltyCalculator2014(); }
            throw new Exception("Невозможно рассчитать штраф за год: " + year);
        }
    }

    public class PenaltyCalculator2014 : IPenaltyCalculator
    {
        public decimal CalculatePenalty(Act act)
        {
            return 8206.64m; //не цена 2014 года, а цена 2013 года
        }
    }

    public class PenaltyCalculator2015 : IPenaltyCalculator
    {
        public decimal CalculatePenalty(Act act)
        {
            return 9087.89m;
        }
    }

    public class PenaltyCalculator2016 : IPenaltyCalculator
    {
        public decimal CalculatePenalty(Act act)
        {
            return 9330.52m;
        }
    }

    public class PenaltyCalculator2017 : IPenaltyCalculator
    {
        public decimal CalculatePenalty(Act act)
        {
            return 9647.68m;
        }
    }
    public class PenaltyCalculator2018 : IPenaltyCalculator
    {
        public decimal CalculatePenalty(Act act)
        {
            return 11790.17m;
        }
    }
    public class PenaltyCalculator2019part2 : IPenaltyCalculator
    {
        public decimal CalculatePenalty(Act act)
        {
            // The leading zeros in 03, 04 and 01 are ordinary decimal literals: 3, 4 and 1. Types
            // 305 and 306 are not listed, so they fall to the default. For example, `MTypeId` 12
            // gives 6184.03 and 305 gives 0.
            switch (act.MTypeId)
            {
                case 03:
                case 30:
                case 300:
                case 301:
                case 302:
                case 303:
                case 304:
                case 307:
                    return 2499.72m;
                case 04:
                    return 753.0m;
                case 01:
                case 11:
                case 12:
                    return 6184.03m;
                case 22:
                case 23:
                case 24:
                    return 1350.26m;
                default:
                    return 0.0m;
            }
        }
    }
    public class PenaltyCalculator2019 : IPenaltyCalculator
    {
        public decimal CalculatePenalty(Act act)
        {
            return 12874.99m;
        }
    }
    public class PenaltyCalculator2020 : IPenaltyCalculator
    {
        public decimal CalculatePenalty(Act act)
        {
            // Uses the same `MTypeId` groups as the June 2019 calculator, with different amounts.
            // A type added to one switch gets 0 from the other until it is added there too.
            switch (act.MTypeId)
            {
                case 03:
                case 30:
                case 300:
                case 301:
                case 302:
                case 303:
                case 304:
                case 307:
                    return 2126.64m;
                case 04:
                    return 772.44m;
                case 01:
                case 11:
                case 12:
                    return 6791.73m;
                case 22:
                case 23:
                case 24:
                    return 1440.25m;
                default:
                    return 0.0m;
            }
        }
    }
}
