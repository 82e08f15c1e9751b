/*
 * Checks how expertise cases turn a sanction's multipliers into non-payment and fine amounts, and
 * how an act totals them. Each test first replaces the shared sanction table on ActsDb.Current,
 * where amounts are looked up by SanctionId.
 */
using System.Collections.Generic;
using Xunit;

namespace ActsExpertise.Tests
{
    public class MoneyRulesTests
    {
        /// <summary>
        /// Builds a case on saved act 7; the default nfptp of -1 leaves no manual amount, so the
        /// multiplier applies.
        /// </summary>
        private static Expertise Case(int sanctionId, decimal sum, bool useFine, decimal nfptp = -1)
        {
            return new Expertise { ActId = 7, SanctionId = sanctionId, UseFine = useFine, nfptp = nfptp, Event = new Event { fp_tp = sum } };
        }

        [Fact]
        public void NonPaymentAndFineFollowTheSanction()
        {
            ActsDb.Current.Sanctions = new Dictionary<int, Sanction>
            {
                { 1, new Sanction { Id = 1, nfpMultiplier = 0m, FineMultiplier = 0m } },
                { 2, new Sanction { Id = 2, nfpMultiplier = 0.3m, FineMultiplier = 0.5m } },
                { 3, new Sanction { Id = 3, nfpMultiplier = 1m, FineMultiplier = 1m } }
            };
            var computed = Case(2, 1234.56m, true);
            // On a saved act the manual 100 replaces the multiplier, and UseFine false makes the
            // fine zero.
            var manual = Case(3, 1000m, false, 100m);
            var clean = Case(1, 500m, true);
            var act = new Act { Expertises = new List<Expertise> { computed, manual, clean }, rfptpsum = 2734.56m };

            // 1234.56 times 0.3 is 370.368, asserted rounded to 370.37.
            Assert.Equal(370.37m, computed.nfp_tp);
            Assert.Equal(50m, computed.fine);
            Assert.Equal(100m, manual.nfp_tp);
            Assert.Equal(0m, manual.fine);

            // 370.37 plus 100 gives 470.37; rfptpsum 2734.56 less that gives afptpsum 2264.19.
            Assert.Equal(470.37m, act.nfptpsum);
            Assert.Equal(2264.19m, act.afptpsum);
            Assert.Equal(0.5m, act.fsum);
            Assert.Equal(66, act.fpercent);
            Assert.Equal(2, act.dcount);
        }

        [Fact]
        public void CaseOfUnsavedActIsAlwaysComputed()
        {
            ActsDb.Current.Sanctions = new Dictionary<int, Sanction> { { 2, new Sanction { Id = 2, nfpMultiplier = 0.5m } } };
            var unsaved = Case(2, 200m, false, 40m);
            // With ActId 0 the manual 40 is ignored, so 200 times 0.5 yields 100.
            unsaved.ActId = 0;

            Assert.Equal(100m, unsaved.nfp_tp);
        }
    }
}
