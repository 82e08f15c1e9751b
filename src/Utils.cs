/*
 * Gives the number of days in a month from a fixed table of month lengths, adding one day to
 * February in leap years.
 */
using System;
using System.Collections.Generic;

namespace ActsExpertise
{
    public class Utils
    {
        public Utils()
        {
            
        }


        /// <summary>
        /// Month must be 1 to 12, or the dictionary lookup throws KeyNotFoundException; (2024, 2)
        /// gives 29 and (2023, 2) gives 28.
        /// </summary>
        public static int getLastDayOfMonth(int year, int month)
        {
            if (month == 2 && DateTime.IsLeapYear(year))
                return 29;

            return lastMonthDay[month];
        }

        private static Dictionary<int, int> getLastMonthDayDictionary()
        {
            Dictionary<int, int> result = new Dictionary<int,int>();

            result.Add(1, 31);
            result.Add(2, 28);
            result.Add(3, 31);
            result.Add(4, 30);
            result.Add(5, 31);
            result.Add(6, 30);
            result.Add(7, 31);
            result.Add(8, 31);
            result.Add(9, 30);
            result.Add(10, 31);
            result.Add(11, 30);
            result.Add(12, 31);

            return result;
        }

        /// <summary>
        /// Built once by the static initializer when the class is first used.
        /// </summary>
        private static Dictionary<int, int> lastMonthDay = getLastMonthDayDictionary();
    }
}
