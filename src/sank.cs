/*
 * Maps rows of the sank table that StacDb queries by act, report, case, period and source. Its
 * static Current instance is the SQL-side database handle that LoadEvents opens its worker on.
 */
using System;
using System.ComponentModel.DataAnnotations;
using DbFramework;

namespace ActsExpertise
{
    public class sank : SqlDbBase
    {
        public static sank Current = new sank();

        [Key]
        public int S_CODE { get; set; }
        public byte USL_OK { get; set; }
        public int ID_REPORT { get; set; }
        public DateTime DATE_REPORT { get; set; }
        public int IDCASE { get; set; }
        public decimal S_SUM { get; set; }
        public int S_TIP { get; set; }
        /// <summary>
        /// This value is matched against Sanctions.Kod when StacDb picks an expertise's sanction.
        /// </summary>
        public Int16 S_OSN { get; set; }
        public string S_COM { get; set; }
        public int ID_AKT { get; set; }
        public decimal S_PENALTY { get; set; }
        public byte S_IST { get; set; }
        public int MCOD { get; set; }
        public int SMO { get; set; }
        public decimal SUMV { get; set; }
        public int PARAM_GROUP { get; set; }
    }
}
