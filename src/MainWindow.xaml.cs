/*
 * Describes one record with policy and document numbers, a date range, four decimal amounts,
 * report data, and two string views of the dates for display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.Common;
using DbFramework;
using ActsExpertise;
using System.Windows.Threading;
using System.Data.SqlClient;
using FirebirdSql.Data.FirebirdClient;

namespace ActsExpertise
{
    public class Event
    {
        public int Id { get; set; }
        public string PolicyNumber { get; set; }
        public string DocNumber { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal fp_tp { get; set; }
        public decimal fp_fin { get; set; }
        public decimal fp_ffoms { get; set; }
        public decimal fp_tfoms { get; set; }
        public DateTime RepStartDate { get; set; }
        public int ReportYear { get; set; }
        public string Diag { get; set; }
        public string Usl_ok { get; set; }
        /// <summary>
        /// Formats StartDate as dd.MM.yy, so 5 March 2024 gives 05.03.24; an unset date gives
        /// 01.01.01.
        /// </summary>
        public string datestart
        {
            get { return string.Format("{0:dd.MM.yy}", StartDate); }
        }
        /// <summary>
        /// Same format, applied to EndDate.
        /// </summary>
        public string dateend
        {
            get { return string.Format("{0:dd.MM.yy}", EndDate); }
        }


    }

}
