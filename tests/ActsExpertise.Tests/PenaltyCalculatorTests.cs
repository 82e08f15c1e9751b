/*
 * Checks that GetPenaltyCalculator picks a calculator by year and month and rejects periods
 * outside its range. It also checks that the chosen calculator's penalty for an act depends on the
 * act's care type.
 */
using System;
using Xunit;

namespace ActsExpertise.Tests
{
    public class PenaltyCalculatorTests
    {
        [Fact]
        public void CalculatorIsPickedByPeriod()
        {
            Assert.IsType<PenaltyCalculator2019>(PenaltyCalculator.GetPenaltyCalculator(2019, 5));
            // June 2019 is the first month that switches to the second 2019 calculator.
            Assert.IsType<PenaltyCalculator2019part2>(PenaltyCalculator.GetPenaltyCalculator(2019, 6));
            Assert.IsType<PenaltyCalculator2014>(PenaltyCalculator.GetPenaltyCalculator(2014, 1));
            // Assert.Throws matches the exact type, so December 2013 and January 2021 must raise
            // plain Exception, not a subclass.
            Assert.Throws<Exception>(() => PenaltyCalculator.GetPenaltyCalculator(2013, 12));
            Assert.Throws<Exception>(() => PenaltyCalculator.GetPenaltyCalculator(2021, 1));
        }

        /// <summary>
        /// Care types 3 and 307 share one amount, and type 2 yields zero.
        /// </summary>
        [Theory]
        [InlineData(3, 2126.64)]
        [InlineData(307, 2126.64)]
        [InlineData(4, 772.44)]
        [InlineData(11, 6791.73)]
        [InlineData(23, 1440.25)]
        [InlineData(2, 0)]
        public void PenaltyOf2020DependsOnCareType(int careType, double expected)
        {
            var act = new Act { MTypeId = careType, Year = 2020, Month = 3 };

            // InlineData holds double because attribute arguments can't be decimal, so the
            // expected value is cast back before comparing.
            Assert.Equal((decimal)expected, PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month).CalculatePenalty(act));
        }

        [Fact]
        public void PenaltyBeforeJune2019IsOneRate()
        {
            var act = new Act { MTypeId = 4, Year = 2019, Month = 5 };

            Assert.Equal(12874.99m, PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month).CalculatePenalty(act));
        }
    }
}
