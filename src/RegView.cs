using System;

namespace ActsExpertise
{
    /// <summary>
    /// A row of NewAct's grids: the count of flagged cases of one care type and parameter group
    /// for one expertise type.
    /// </summary>
    public class RegView
    {
        public int Count { get; set; }
        public int expid { get; set; }
        public int mid { get; set; }
        public int paramgroup { get; set; }
        public DateTime date_rep { get; set; }
    }
}
