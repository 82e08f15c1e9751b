/*
 * Holds one expertise act, read from the Acts table together with its expertises and linked by id
 * to reference data cached in ActsDb.Current. Load runs a single join and uses Dapper
 * multi-mapping to build each Act with its Expertises list. The computed properties derive totals,
 * counts and percentages from that list and from the rf* amounts set by other code. LoadEvents and
 * CheckSum send each act by MTypeId to one of four source databases, and CheckSum compares that
 * database's MEK sum with FullSumSank. Several setters raise PropertyChanged so bound UI controls
 * refresh.
 */
using DbFramework;
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Data.Common;



namespace ActsExpertise
{
    /// <summary>
    /// Mapped to the Acts table, with each stored column marked by a Column attribute; properties
    /// without one are computed or are set by other code after loading.
    /// </summary>
    [Table("Acts")]
    public class Act : INotifyPropertyChanged
    {
        /// <summary>
        /// Month names in calendar order. Period reads them with Month - 1, so index 0 is the first
        /// month and Month and MonthEnd must be 1 to 12.
        /// </summary>
        private static string[] Months = { "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь",
                                           "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" };

        [Column("Id", true)]
        public int Id { set; get; }

        [Column("MedOrgCode", false)]
        public int MedOrgCode { set; get; }

        [Column("ExpertId", false)]
        public int ExpertId { set; get; }

        [Column("ExpTypeId", false)]
        public int ExpTypeId { set; get; }

        [Column("MTypeId", false)]
        public int MTypeId { set; get; }

        [Column("ReasonId", false)]
        public int ReasonId { set; get; }

        /// <summary>
        /// A total set from outside the class, used only as the divisor of expercent.
        /// </summary>
        public int evCount { get; set; }
        public int expercent
        {
            get
            {
                // Integer percentage of evCount covered by the loaded expertises, truncated: 3
                // expertises out of 8 give 300 / 8 = 37. An evCount of 0 throws
                // DivideByZeroException.
                return (100 * (this.Expertises.Count)) / evCount;
            }
        }

        /// <summary>
        /// The four rfp amounts are set by other code; each is paired with the nfp sum of the same
        /// name, and their difference is the matching afp value.
        /// </summary>
        public decimal rfptpsum { get; set; }
        public decimal rfpfinsum { get; set; }
        public decimal rfpffomssum { get; set; }
        public decimal rfptfomssum { get; set; }

        public decimal rfpsum
        {
            get
            {
                // Total of the four rfp components.
                return this.rfptpsum + this.rfpfinsum + this.rfpffomssum + this.rfptfomssum;
            }
        }


        public decimal afptpsum
        {
            get
            {
                // Each afp component is the rfp amount minus the nfp sum over the expertises. For
                // example, rfptpsum 1000 and nfptpsum 150 give afptpsum 850.
                return this.rfptpsum - this.nfptpsum;
            }
        }
        public decimal afpfinsum
        {
            get
            {
                return this.rfpfinsum - this.nfpfinsum;
            }
        }
        public decimal afpffomssum
        {
            get
            {
                return this.rfpffomssum - this.nfpffomssum;
            }
        }
        public decimal afptfomssum
        {
            get
            {
                return this.rfptfomssum - this.nfptfomssum;
            }
        }

        public decimal afpsum
        {
            get
            {
                // Totals the four afp components, which equals rfpsum minus nfpsum.
                return this.afptpsum + this.afpfinsum + this.afpffomssum + this.afptfomssum;
            }
        }

        public decimal nfptpsum
        {
            get
            {
                // Each nfp component sums one field across every loaded expertise, so it changes
                // when Expertises changes and is recomputed on every read.
                return Expertises.Sum(i => i.nfp_tp);
            }
        }
        public decimal nfpfinsum
        {

            get
            {
                return Expertises.Sum(i => i.nfp_fin);
            }
        }
        public decimal nfpffomssum
        {

            get
            {
                return Expertises.Sum(i => i.nfp_ffoms);
            }
        }
        public decimal nfptfomssum
        {

            get
            {
                return Expertises.Sum(i => i.nfp_tfoms);
            }
        }

        public decimal nfpsum
        {
            get
            {
                return this.nfptpsum + this.nfpfinsum + this.nfpffomssum + this.nfptfomssum;
            }
        }

        public decimal fsum
        {
            get
            {
                // Each expertise's fine is divided by 100 before it is added to the total.
                return Expertises.Sum(i => i.fine / 100);
            }
        }

        public int fcount
        {
            get
            {
                // Counts only expertises whose UseFine compares equal to true.
                return Expertises.Count(i => i.UseFine == true);
            }
        }

        public int fpercent
        {
            get
            {
                // Integer percentage of expertises with a fine. For example, 2 of 7 gives 200 / 7
                // = 28. An empty Expertises collection throws DivideByZeroException.
                return 100 * (this.fcount) / (this.Expertises.Count);
            }
        }


        public int dcount
        {
            get
            {
                // Expertises with SanctionId 2 or higher are counted here, and dpercent uses the
                // same count.
                return Expertises.Count(i => i.SanctionId >= 2);
            }
        }

        public int dpercent
        {
            get
            {
                // Truncated integer percentage, worked out the same way as fpercent.
                return 100 * (this.dcount) / (this.Expertises.Count);
            }
        }

        public string datestart
        {
            get
            {
                // In the custom format, « and » are literal characters around the two-digit day,
                // and MMMM is the month name in the current culture. The result is always the
                // first day of Month in Year.
                return String.Format("{0:«dd» MMMM yyyy}", new DateTime(this.Year, this.Month, 1));
            }
        }

        public string dateend
        {
            get
            {
                // The last day of the act's month: the code moves to the first of the next month
                // and steps back one day, so for Month 2 of a leap year the day is 29.
                return String.Format("{0:«dd» MMMM yyyy}", new DateTime(this.Year, this.Month, 1).AddMonths(1).AddDays(-1));
            }
        }

        public decimal FullSumReport { set; get; }

        public int FullCountReport { set; get; }

        public int IdReport { set; get; }

        public int ParamGroup { set; get; }

        public int FullCountSank
        {
            get
            {
                // An act whose only expertise has SanctionId 1 or 2 and whose ExpTypeId is 6 or 7
                // counts as having no sanctioned cases. Every other act counts all of its
                // expertises.
                if (Expertises.Count == 1 && (Expertises.ElementAt(0).SanctionId == 1 || Expertises.ElementAt(0).SanctionId == 2) && (this.ExpTypeId == 6 || this.ExpTypeId == 7))
                    return 0;
                else
                    return Expertises.Count;
            }
        }

        public decimal FullSumSank
        {
            get
            {
                decimal FSS = 0;
                // Uses the same exclusion rule as FullCountSank, so the count and the sum agree on
                // which acts are zero.
                if (Expertises.Count == 1 && (Expertises.ElementAt(0).SanctionId == 1 || Expertises.ElementAt(0).SanctionId == 2) && (this.ExpTypeId == 6 || this.ExpTypeId == 7))
                    return 0;
                // Opens a new ActsDb connection and runs the query each time the property is read.
                // CheckSum reads it up to three times.
                if (this != null)
                    using (var db = new DbWorker(ActsDb.Current))
                    {
                        DbCommand SumSank = db.CreateCommand();
                        // The sank rows are summed for this act's Id, joined to its expertises by
                        // act id and case id. Because the query filters on one act and groups by
                        // ActId, it returns at most one row. When no rows match, ExecuteScalar
                        // returns null and Convert.ToDecimal turns that into 0.
                        SumSank.CommandText = String.Format(@"select sum(s.S_SUM)as ss
                                                            from sank s 
                                                            join Expertises e on s.ID_AKT=e.ActId and s.IDCASE=e.ForeignId
                                                            where s.ID_AKT={0}
                                                            group by ActId", this.Id);
                        FSS = Convert.ToDecimal(SumSank.ExecuteScalar());
                    }
                return FSS;
            }
        }

        /// <summary>
        /// Adds up the first column over every row the command returns; a NULL counts as 0.
        /// </summary>
        private static decimal SumOfRows(DbCommand command)
        {
            decimal sum = 0;
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    sum += reader.IsDBNull(0) ? 0 : Convert.ToDecimal(reader.GetValue(0));
            return sum;
        }

        /// <summary>
        /// Checks the act's MEK sanction total against the total recorded in the source database
        /// for its MTypeId. It shows a message box and returns false when the two differ, and also
        /// returns false for an MTypeId it does not handle.
        /// </summary>
        public bool CheckSum()
        {

            DateTime StartDate;
            DateTime EndDate;
            // StartDate and EndDate cover the calendar month in Month and Year; the queries use
            // only EndDate.
            StartDate = new DateTime(this.Year, this.Month, 1);
            EndDate = StartDate.AddMonths(1).AddDays(-1);
            // This grouping of MTypeId values matches the groups in LoadEvents, so an act is
            // checked against the same database its events come from.
            switch (this.MTypeId)
            {
                case 1:
                case 11:
                case 12:
                case 22:
                case 23:
                case 24:

                    using (var db = new DbWorker(StacDb.Current))
                    {
                        Byte Oplat = 0;
                        Byte TipStac = 0;
                        // Turns the stationary MTypeId into the OPLAT and TIP_STAC codes the query
                        // filters on. For example, 12 gives OPLAT 7 with TIP_STAC 1, and 23 gives
                        // OPLAT 1 with TIP_STAC 3. The outer case list already limits the values,
                        // so the default branch is never reached.
                        switch (this.MTypeId)
                        {
                            case 1:
                                Oplat = 1;
                                TipStac = 1;
                                break;
                            case 11:
                                Oplat = 6;
                                TipStac = 1;
                                break;
                            case 12:
                                Oplat = 7;
                                TipStac = 1;
                                break;
                            case 22:
                                Oplat = 1;
                                TipStac = 2;
                                break;
                            case 23:
                                Oplat = 1;
                                TipStac = 3;
                                break;
                            case 24:
                                Oplat = 1;
                                TipStac = 4;
                                break;
                            default:
                                return false;
                        }
                        DbCommand Cm = db.CreateCommand();
                        // EndDate is placed into the SQL text by String.Format with the default
                        // DateTime text for the current culture, so the literal has to match how
                        // the database parses R.DATE_END.
                        Cm.CommandText = String.Format(@"select sum(coalesce(S.SUM_MEK, 0)) as SANK_MEK
                                                    from REPORTS R
                                                    inner join LPU_MCOD L on L.LPU_ID = R.LPU
                                                    inner join STACION S on S.REPN = R.REPN
                                                    where (R.SEE1 = 1) and
                                                          (R.SEE2 = 1) and
                                                          (R.INOGOR = 1) and
                                                          (L.MCOD = {0}) and
                                                          (R.DATE_END = '{1}') and
                                                          (R.TIP_STAC = {2}) and
                                                          (R.OPLAT = {3})
                                                    group by R.REPN, r.sum_sf,r.oplat
                                                    ", this.MedOrgCode, EndDate, TipStac, Oplat);
                        // The rows are grouped by report, and a clinic may have several
                        // reports in the period, so SumOfRows adds them all up. When no report
                        // matches, the sum is 0.
                        if (SumOfRows(Cm) != this.FullSumSank)
                        {
                            // When the sums differ, the message runs the query a second time to
                            // show the database sum.
                            MessageBox.Show("Сумма МЭК в актах " + this.FullSumSank + " не равна сумме МЭК в стационаре " + SumOfRows(Cm));
                            return false;
                        }
                        else
                            return true;
                    }
                case 3:
                    using (var db = new DbWorker(PolDb.Current))
                    {
                        DbCommand Cm = db.CreateCommand();
                        // Matches reports by the month number only, with no year filter, and
                        // leaves out statistical tickets whose TERR value is the one the query
                        // excludes.
                        Cm.CommandText = String.Format(@"select sum(coalesce(S.S_MEK, 0)) as SANK_MEK
                                                        from REPORT R
                                                        inner join LPU l on L.c_ogrn=r.lpu_ogrn
                                                        inner join STATTALON S on (S.ID_REPORT = R.ID_REPORT) and
                                                              (S.TERR <> '1137')
                                                        where (R.ECONOMSTATE = 4) and
                                                              (L.MKOD = {0}) and
                                                              (R.MONTHINDEX = {1})
                                                        group by R.ID_REPORT, R.ID_FYSMANUAL  ", this.MedOrgCode, this.Month);
                        // Uses the same comparison as the stationary branch: a mismatch shows both
                        // sums and returns false.
                        if (SumOfRows(Cm) != this.FullSumSank)
                        {
                            MessageBox.Show("Сумма МЭК в актах " + this.FullSumSank + " не равна сумме МЭК в поликлиннике " + SumOfRows(Cm));
                            return false;
                        }
                        else
                            return true;
                    }
                case 30:
                case 300:
                case 301:
                case 302:
                case 303:
                case 304:
                case 307:

                    using (var db = new DbWorker(DispDb.Current))
                    {
                        DbCommand Cm = db.CreateCommand();
                        // EndDate is formatted with the "d" short-date pattern of the current
                        // culture. The query leaves out cards for the two SMO codes it lists.
                        Cm.CommandText = String.Format(@"select sum(coalesce(K.SANK_MEK, 0)) as SANK_MEK
                                                            from KARTA K
                                                            inner join REPORT R on R.ID_REP = K.ID_REP
                                                            where (R.MO = {0}) and
                                                                  (R.DATE_2 = '{1}') and
                                                                  (K.SMO <> '45001') and
                                                                  (K.SMO <> '45002') and
                                                                  (R.SEE = '1')
                                                            group by R.ID_REP, R.DATE_2
                                                            order by R.ID_REP, R.DATE_2  
                                                            ", this.MedOrgCode, EndDate.ToString("d"));
                        if (SumOfRows(Cm) != this.FullSumSank)
                        {
                            MessageBox.Show("Сумма МЭК в актах " + this.FullSumSank + " не равна сумме МЭК в ДД " + SumOfRows(Cm));
                            return false;
                        }
                        else
                            return true;
                    }
                case 4:
                    using (var db = new DbWorker(AmbDbEx.Current))
                    {
                        DbCommand Cm = db.CreateCommand();
                        // Filters on the month, the year and Payer 45, with one grouped row per
                        // report, so SumOfRows adds the reports together.
                        Cm.CommandText = String.Format(@"SELECT sum(COALESCE (c.SANK_MEK, 0)) as SANK_MEK
                                                        from Reports r
                                                             inner JOIN Cases c on c.ReportId = r.Id
                                                        where (r.MOCode = {0}) and
                                                              (r.Month = {1}) and
                                                              (r.Payer = 45) and
                                                              (r.Year = {2})
                                                        GROUP by r.id, r.Number", this.MedOrgCode, this.Month, this.Year);
                        if (SumOfRows(Cm) != this.FullSumSank)
                        {
                            MessageBox.Show("Сумма МЭК в актах " + this.FullSumSank + " не равна сумме МЭК в скорой " + SumOfRows(Cm));
                            return false;
                        }
                        else
                            return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds a map from each SanctionId to the number of expertises carrying it. For example,
        /// sanctions 1, 1 and 3 give {1: 2, 3: 1}. The count is repeated for every expertise, so a
        /// duplicate id just rewrites the same value.
        /// </summary>
        public IEnumerable GetSanctions()
        {

            Dictionary<int?, int> sanctCounts = new Dictionary<int?, int>();

            foreach (Expertise i in Expertises)
            {
                sanctCounts[i.SanctionId] = Expertises.Count(ins => ins.SanctionId == i.SanctionId);
            }

            // Removes the null key from the map before returning it.
            sanctCounts.Remove(null);
            return sanctCounts;
        }

        public IEnumerable<Expertise> GetExpertises()
        {

            // The predicate accepts every item, so the result is a lazily evaluated view of all of
            // Expertises.
            return Expertises.Where(
                i =>
                {
                    return true;
                }
                );
        }

        /// <summary>
        /// ActNumber, ReportNumber, Conclusion and Recommendation each store their value in a
        /// public backing field and then raise PropertyChanged under their own property name.
        /// </summary>
        [Column("ActNumber", false)]
        public string ActNumber
        {
            set
            {
                _ActNumber = value;
                OnPropertyChanged("ActNumber");
            }
            get { return _ActNumber; }
        }
        public string _ActNumber;

        [Column("Month", false)]
        public Int16 Month { set; get; }

        [Column("Year", false)]
        public Int16 Year { set; get; }

        [Column("MonthEnd", false)]
        public Int16 MonthEnd { set; get; }

        [Column("YearEnd", false)]
        public Int16 YearEnd { set; get; }

        [Column("OwnerId", false)]
        public int OwnerId { set; get; }
        /// <summary>
        /// Looks up the owner's name by OwnerId in the SMOs table cached in ActsDb.Current.
        /// </summary>
        public string OwnerName
        {
            get
            {
                return ActsDb.Current.SMOs[this.OwnerId]; ;
            }
        }

        /// <summary>
        /// The value is kept as text made by DateTime.ToString() in the current culture and parsed
        /// back with Convert.ToDateTime, so reading it depends on the same culture and drops
        /// fractions of a second. While the backing field is still null, the getter returns
        /// DateTime.MinValue.
        /// </summary>
        [Column("DateStarts", false)]
        public DateTime DateStarts
        {
            set
            {
                _DateStart = value.ToString();
                OnPropertyChanged("DateStarts");
            }
            get { return Convert.ToDateTime(_DateStart); }
        }
        public string _DateStart;

        /// <summary>
        /// Each object property here reads the cached reference table in ActsDb.Current by the
        /// stored id, and its setter only copies the id from the given object. The object passed to
        /// the setter is not kept.
        /// </summary>
        public MO MedOrg
        {
            get
            {
                return ActsDb.Current.MedOrgs[this.MedOrgCode];
            }
            set
            {
                this.MedOrgCode = value.Code;
            }
        }
        public string ExpTypeString
        {
            get
            {
                return ActsDb.Current.ExpTypes[this.ExpTypeId];
            }
        }

        public string MTypeString
        {
            get
            {
                return ActsDb.Current.MTypes[this.MTypeId];
            }
        }

        public Reason Reason
        {
            set
            {
                this.ReasonId = value.Id;
            }
            get
            {
                return ActsDb.Current.Reasons[this.ReasonId];
            }
        }

        public Expert Expert
        {
            set
            {
                this.ExpertId = value.ExpertId;
            }
            get
            {
                return ActsDb.Current.Experts[this.ExpertId];
            }
        }

        public MedDoc MedDoc
        {
            set
            {
                this.MedDocId = value.Id;
            }
            get
            {
                return ActsDb.Current.MedDocs[this.MedDocId];
            }
        }

        public Economist Economist
        {
            set
            {
                this.EconId = value.ID;
            }
            get
            {
                return ActsDb.Current.Economists[this.EconId];
            }
        }

        public Director Director
        {
            set
            {
                this.DirectId = value.ID;
            }
            get
            {
                return ActsDb.Current.Directors[this.DirectId];
            }
        }

        /// <summary>
        /// Load fills this collection. The computed totals and percentages above all read it.
        /// </summary>
        public ICollection<Expertise> Expertises { set; get; }
        public string Period
        {
            get
            {
                String date = "";
                // A single month prints as "Month Year". A longer period prints both ends joined
                // by " - ", using MonthEnd and YearEnd.
                if (this.Month == this.MonthEnd && this.Year == this.YearEnd)
                {
                    date = Months[this.Month - 1] + " " + this.Year.ToString();
                }
                else
                {
                    date = Months[this.Month - 1] + " " + this.Year.ToString() + " - " + Months[this.MonthEnd - 1] + " " + this.YearEnd.ToString();
                }
                return date;
            }
        }

        [Column("ReportNumber", false)]
        public string ReportNumber
        {
            set
            {
                _ReportNumber = value;
                OnPropertyChanged("ReportNumber");
            }
            get { return _ReportNumber; }
        }
        public string _ReportNumber;

        [Column("PurposeExp", false)]
        public String PurposeExp { set; get; }

        [Column("DateStartExp", false)]
        public DateTime DateStartExp { set; get; }

        [Column("DateEndExp", false)]
        public DateTime DateEndExp { set; get; }

        [Column("ActReportsDate", false)]
        public DateTime ActReportsDate { set; get; }

        [Column("MedDocId", false)]
        public int MedDocId { set; get; }

        [Column("EconId", false)]
        public int EconId { set; get; }

        [Column("DirectId", false)]
        public int DirectId { set; get; }

        [Column("DopDoc", false)]
        public string DopDoc { set; get; }

        [Column("Conclusion", false)]
        public string Conclusion
        {
            set
            {
                _Conclusion = value;
                OnPropertyChanged("Conclusion");
            }
            get { return _Conclusion; }
        }
        public string _Conclusion;

        [Column("Recommendation", false)]
        public string Recommendation
        {
            set
            {
                _Recommendation = value;
                OnPropertyChanged("Recommendation");
            }
            get { return _Recommendation; }
        }
        public string _Recommendation;





        public IEnumerable<Reason> Reasons
        {
            get
            {
                // The << operator binds tighter than &, so each reason's mask is tested against
                // the bit numbered ExpTypeId. For example, ExpTypeId 3 tests bit value 8, and a
                // reason with mask 10 (binary 1010) is listed.
                return ActsDb.Current.Reasons.Values.Where(r => (r.mask & 1 << this.ExpTypeId) != 0);
            }
        }

        public IEnumerable<Expert> Experts
        {
            get
            {

                // Picks which group of experts is shown: fromtf is 0 unless ExpTypeId / 3 is not
                // 1, meaning ExpTypeId falls outside 3 to 5 for non-negative values. In that case
                // OwnerId 45 gives 1, 45001 gives 2 and 45002 gives 3, and any other owner leaves
                // it at 0.
                int fromtf = 0;
                if (this.ExpTypeId / 3 != 1)
                    if (this.OwnerId == 45)
                        fromtf = 1;
                if (this.ExpTypeId / 3 != 1)
                    if (this.OwnerId == 45001)
                        fromtf = 2;
                if (this.ExpTypeId / 3 != 1)
                    if (this.OwnerId == 45002)
                        fromtf = 3;

                // Only experts whose FromTFOMS equals the fromtf value computed above are
                // returned.
                return ActsDb.Current.Experts.Values.Where(e => e.FromTFOMS == fromtf);
            }
        }

        public IEnumerable<Diags> Diags
        {
            get
            {
                return ActsDb.Current.Diags.Values;
            }
        }

        public IEnumerable<MedDoc> MedDocs
        {
            get
            {
                return ActsDb.Current.MedDocs.Values;
            }
        }

        public IEnumerable<Economist> Economists
        {
            get
            {
                return ActsDb.Current.Economists.Values;
            }
        }

        public IEnumerable<Director> Directors
        {
            get
            {
                return ActsDb.Current.Directors.Values;
            }
        }

        public IEnumerable<Sanction> Sanctions
        {
            get
            {
                // When DateEndExp falls in the year tested here, sanctions are filtered by type:
                // Type 2 for MTypeId 4 and Type 1 for every other type. A sanction qualifies when
                // DateEndExp lies within its DSsank to DEsank range, or when it started on or
                // before that date and its DEsank equals the value parsed from the literal, which
                // marks an open end.
                if (DateEndExp.Year == 2015)
                {
                    DateTime dt = DateEndExp;
                    if (this.MTypeId == 4)
                        return
                            ActsDb.Current.Sanctions.Values.Where(
                            s =>
                        ((dt >= s.DSsank) && (dt <= s.DEsank) && (s.Type == 2)) ||
                            ((dt >= s.DSsank) && (s.DEsank == Convert.ToDateTime("01.01.0001")) && (s.Type == 2)));
                    else
                        return
                            ActsDb.Current.Sanctions.Values.Where(
                            s =>
                        ((dt >= s.DSsank) && (dt <= s.DEsank) && (s.Type == 1)) ||
                            ((dt >= s.DSsank) && (s.DEsank == Convert.ToDateTime("01.01.0001")) && (s.Type == 1)));
                }
                else
                {
                    DateTime dt = DateEndExp;
                    // Outside that year, the check date is replaced by the current time, and
                    // sanctions of every Type that are valid now are returned.
                    dt = DateTime.Now;
                    return
                        ActsDb.Current.Sanctions.Values.Where(
                        s =>
                    ((dt >= s.DSsank) && (dt <= s.DEsank)) ||
                        ((dt >= s.DSsank) && (s.DEsank == Convert.ToDateTime("01.01.0001"))));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Raises the event only when a handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public static IEnumerable<Act> Load(string where)
        {

            // The where text is appended directly after the join condition, so the caller must
            // include a leading space and keyword, for example " where a.MedOrgCode = 123".
            // Because the join is an inner join, acts that have no expertises are not returned.
            string SQL_dapp = "  select a.*,e.* from Acts a join Expertises e on a.Id=e.ActId" + where;
            using (var db = new DbWorker(ActsDb.Current))
            {
                // Read all Acts
                var lookup = new Dictionary<Int32, Act>();
                // Dapper splits each joined row at its default split column, Id, so the columns of
                // a come first and the second Id column starts the Expertise. The query is
                // buffered by default, so every row is mapped before the connection is disposed.
                db.Connection.Query<Act, Expertise, Act>(
                    SQL_dapp,
                    (a, e) =>
                    {
                        Act act;
                        // Every act arrives once per expertise. The lookup keeps the first Act
                        // instance for each Id and adds each expertise to it, and each expertise
                        // is linked back to that shared Act.
                        if (!lookup.TryGetValue(a.Id, out act))
                            lookup.Add(a.Id, act = a);
                        if (act.Expertises == null)
                            act.Expertises = new List<Expertise>();
                        act.Expertises.Add(e);
                        e.Act = act;
                        return act;
                    });
                // The result is the lookup's values, one Act per Id; the list Query returns is not
                // used.
                return lookup.Values;
            }
        }

        /// <summary>
        /// Sends each act to the source database for its MTypeId, using the same groups that
        /// CheckSum uses. Each database receives a lazily filtered sequence over acts.
        /// </summary>
        public static void LoadEvents(IEnumerable<Act> acts)
        {

            PolDb.Current.LoadEvents(acts.Where(a => a.MTypeId == 3));
            StacDb.Current.LoadEvents(acts.Where(a => (a.MTypeId == 1) || (a.MTypeId >= 11 && a.MTypeId <= 12) || (a.MTypeId >= 22 && a.MTypeId <= 24)));
            AmbDbEx.Current.LoadEvents(acts.Where(a => a.MTypeId == 4));
            // Integer division means MTypeId / 10 == 30 matches 300 to 309, so the dispensary
            // group is 30 plus that range.
            DispDb.Current.LoadEvents(acts.Where(a => (a.MTypeId == 30) || (a.MTypeId / 10 == 30)));
        }
    }
}
