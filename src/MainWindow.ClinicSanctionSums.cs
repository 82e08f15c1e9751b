/*
 * Two click handlers build Excel reports from templates in the Templates folder under the current
 * directory, with one row per MO table entry. Each reads the MO codes and names, filtered by
 * pos2>=0 and ordered by pos2, into parallel arrays. It then loops over the UslOk values, the MO
 * rows and the SmoCod values, and FinSankMO also loops over sanction types. Each combination's
 * query results go to worksheet h+1, row 6+y, in a column block chosen by the SmoCod index. The
 * DbCommand com on the sank connection is shared across all iterations. Excel is shown only after
 * every loop has finished, and the workbook is left unsaved.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using DbFramework;
using System.Data.Common;
using System.Windows;
using FirebirdSql.Data.FirebirdClient;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// For each UslOk value, MO row and SmoCod value, this gets a case count from the
        /// get_info_schet procedure and four expertise counts, then writes them to the sheet.
        /// Example: h=2, y=4, j=1 goes to sheet 3, row 10. The values land in columns 13, 14, 16,
        /// 17 and 19, which are 3, 4, 6, 7 and 9 plus Mon[1]=10.
        /// </summary>
        private void MOacks(object sender, RoutedEventArgs e)
        {
            // A separate Excel process is started here and stays hidden until the last line of the
            // method.
            var excel = new Microsoft.Office.Interop.Excel.Application();
            // Workbooks.Add with a path creates a new workbook based on that template file, so the
            // template itself is not written to.
            Microsoft.Office.Interop.Excel.Workbook workbook = excel.Workbooks.Add(System.Environment.CurrentDirectory + @"\Templates\экспертизы МО.xls");
            // This first sheet reference is replaced inside the loop before any cell is written.
            Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[1];
            // This array is indexed by Month-1 and MonthE-1 for the sheet titles. Both combo boxes
            // must therefore have a selection, giving months 1 to 12.
            string[] Mont = new string[] {"Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", "Август",
                                      "Сентябрь", "Октябрь", "Ноябрь", "Декабрь"};
            // These four counters are overwritten for every combination, by ExecuteScalar in the
            // SmoCod 45 branch and by the reader loops otherwise.
            int allAcs = 0;
            int errAcs = 0;
            int allMek = 0;
            int errMek = 0;
            // The DataContext must be a DateView. Its Year and YearEnd are cast to int for both
            // the date range and the title text.
            int Year = (int)((DateView)this.DataContext).Year;
            int YearEnd = (int)((DateView)this.DataContext).YearEnd;
            // SelectedIndex is zero-based, so adding 1 gives the month number used in the date
            // strings and the Mont lookups.
            int Month = comboBox3.SelectedIndex + 1;
            int MonthE = MonthEnd.SelectedIndex + 1;
            int totalMo = 0;
            int caseCount = 0;
            // is_pd is never changed here, so the Firebird call passes 0, the same as the literal
            // 0 in the SQL Server call.
            int is_pd = 0;
            int smoCode = 45;
            // Mon holds column offsets parallel to SmoCod, so each SmoCod entry gets its own block
            // of ten columns.
            int[] Mon = new int[] { 0, 10, 20 };
            // The value 45 selects the Expertises/Acts/sank queries. Every other value reads
            // DownloadedActs instead.
            int[] SmoCod = new int[] { 45, 45001, 45002 };
            // The index h selects worksheet h+1, so these five values fill sheets 1 to 5. The
            // value also picks the database: 4 uses AmbDbEx through SQL Server, 3 uses PolDb, 30
            // uses DispDb and the rest use StacDb.
            int[] UslOk = new int[] { 1, 2, 3, 4,30 };
            // The end date is the last day of MonthE, while the start date below is day 01 of
            // Month. Both are parsed from "d-M-yyyy" strings under the current culture.
            string days = Convert.ToString(Utils.getLastDayOfMonth(YearEnd, MonthE));
            DateTime dateEnd = Convert.ToDateTime(days + "-" + MonthE + "-" + YearEnd);
            DateTime dateStart = Convert.ToDateTime("01" + "-" + Month + "-" + Year);
            // This connection stays open for the whole report and holds the MO list and every
            // table that the count queries read.
            using (DbWorker db = new DbWorker(sank.Current))
            {
                DbCommand com = db.CreateCommand();
                // The rows are counted first so that the code and name arrays can be sized before
                // the second query fills them.
                com.CommandText = string.Format(@"select count(*)
                                                from MO
                                                where pos2>=0");
                totalMo=Convert.ToInt32(com.ExecuteScalar());
                // codes and Names are parallel: index y is the same MO entry in both and becomes
                // sheet row 6+y.
                int[] codes = new int[totalMo];
                string[] Names = new string[totalMo];
                // This query uses the same pos2>=0 filter as the count, and ordering by pos2 fixes
                // the row order in every sheet.
                com.CommandText = string.Format(@"select code,Name
                                                from MO
                                                where pos2>=0
                                                order by pos2");
                DbDataReader zr = com.ExecuteReader();
                int iu = 0;
                while (zr.Read())
                {
                    codes[iu] = Convert.ToInt32(zr[0]);
                    Names[iu] = Convert.ToString(zr[1]);
                    iu++;
                }
                zr.Close();
                // The nesting order is UslOk outer, then MO, then SmoCod. All four DbWorker
                // connections below are opened anew for every one of the 5 × totalMo × 3
                // combinations.
                for (int h = 0; h < UslOk.Count(); h++)
                {
                    for (int y = 0; y < totalMo; y++)
                    {
                        for (int j = 0; j < SmoCod.Count(); j++)
                        {
                            smoCode = SmoCod[j];
                            using (DbWorker foms = new DbWorker(PolDb.Current))
                            {
                                using (DbWorker fom = new DbWorker(StacDb.Current))
                                {
                                    using (DbWorker ff = new DbWorker(AmbDbEx.Current))
                                    {
                                        using (DbWorker zposh = new DbWorker(DispDb.Current))
                                        {
                                            // Default commands are made here, and the UslOk
                                            // branches below replace some of them with commands
                                            // from the matching connection.
                                            SqlCommand comm = (SqlCommand)ff.CreateCommand();
                                            SqlCommand comm1 = (SqlCommand)ff.CreateCommand();
                                            FbCommand comd = (FbCommand)zposh.CreateCommand();
                                            FbCommand comd1 = (FbCommand)zposh.CreateCommand(); 
                                            FbCommand com11 = (FbCommand)zposh.CreateCommand(); 
                                            if (UslOk[h] == 4)
                                            {
                                                comm = (SqlCommand)ff.CreateCommand();
                                            }
                                            else if (UslOk[h] == 3)
                                            {
                                                comd = (FbCommand)foms.CreateCommand();
                                                comd1 = (FbCommand)foms.CreateCommand();
                                            }
                                            else if (UslOk[h] == 30 | UslOk[h] / 10 == 30)
                                            {
                                                comd = (FbCommand)zposh.CreateCommand();
                                                comd1 = (FbCommand)zposh.CreateCommand();
                                            }
                                            else
                                            {
                                                comd = (FbCommand)fom.CreateCommand();
                                                comd1 = (FbCommand)fom.CreateCommand();
                                                com11 = (FbCommand)fom.CreateCommand();
                                            }
                                            // For UslOk 4 the SQL Server procedure returns its
                                            // results through output parameters. Only @sl_count is
                                            // read, and DBNull becomes 0.
                                            if (UslOk[h] == 4)
                                            {
                                                comm.CommandText = @"get_info_schet";
                                                comm.CommandType = System.Data.CommandType.StoredProcedure;
                                                comm.Parameters.Add("@mcod", System.Data.SqlDbType.Int).Value = codes[y];
                                                comm.Parameters.Add("@date_1", System.Data.SqlDbType.Date).Value = dateStart;
                                                comm.Parameters.Add("@date_2", System.Data.SqlDbType.Date).Value = dateEnd;
                                                comm.Parameters.Add("@usl_ok", System.Data.SqlDbType.Int).Value = UslOk[h];
                                                comm.Parameters.Add("@smo", System.Data.SqlDbType.Int).Value = smoCode;
                                                comm.Parameters.Add("@is_mek", System.Data.SqlDbType.Int).Value = 0;
                                                comm.Parameters.Add("@is_pd", System.Data.SqlDbType.Int).Value = 0;
                                                comm.Parameters.Add("@summav", System.Data.SqlDbType.Money).Direction = System.Data.ParameterDirection.Output;
                                                comm.Parameters.Add("@sl_count", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                                                comm.ExecuteNonQuery();
                                                caseCount = comm.Parameters["@sl_count"].Value == System.DBNull.Value ? 0 : Convert.ToInt32(comm.Parameters["@sl_count"].Value);
                                            }
                                            else
                                            {
                                                // A transaction on the StacDb connection is opened
                                                // and committed at once. tr and co are then
                                                // reassigned to the connection that matches the
                                                // UslOk value.
                                                FbTransaction tr=(FbTransaction)fom.Connection.BeginTransaction();
                                                tr.Commit();
                                                FbConnection co = (FbConnection)fom.Connection;
                                                if (UslOk[h] == 3)
                                                {
                                                     tr = (FbTransaction)foms.Connection.BeginTransaction();
                                                     co = (FbConnection)foms.Connection;
                                                }
                                                else if (UslOk[h] == 30 | UslOk[h] / 10 == 30)
                                                {
                                                    tr = (FbTransaction)zposh.Connection.BeginTransaction();
                                                    co = (FbConnection)zposh.Connection;
                                                }
                                                else
                                                {
                                                    tr = (FbTransaction)fom.Connection.BeginTransaction();
                                                    co = (FbConnection)fom.Connection;
                                                }
                                                // The procedure call is bound to the chosen
                                                // connection and its transaction, with the same
                                                // input values as the SQL Server call.
                                                comd = new FbCommand("get_info_schet", co, tr);
                                                comd.CommandType = System.Data.CommandType.StoredProcedure;
                                                comd.Parameters.Add("@mcod", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = codes[y];
                                                comd.Parameters.Add("@date_1", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dateStart;
                                                comd.Parameters.Add("@date_2", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dateEnd;
                                                comd.Parameters.Add("@usl_ok", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = UslOk[h];
                                                comd.Parameters.Add("@smo", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = smoCode;
                                                comd.Parameters.Add("@is_mek", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = 0;
                                                comd.Parameters.Add("@is_pd", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value =is_pd ;
                                                // Output parameters are declared, but the count is
                                                // taken from the second column of the returned row.
                                                comd.Parameters.Add("@summav", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Direction = System.Data.ParameterDirection.Output;
                                                comd.Parameters.Add("@sl_count", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;

                                                // caseCount is reset here so that a value from the
                                                // previous combination cannot be written. If several
                                                // rows come back, the last one wins.
                                                caseCount = 0;
                                                try
                                                {
                                                    FbDataReader dr = comd.ExecuteReader();
                                                    while (dr.Read())
                                                    {
                                                        // If no row comes back, or the call throws,
                                                        // caseCount stays 0.
                                                        caseCount = dr[1] is System.DBNull ? 0 : Convert.ToInt32(dr[1]);
                                                    }
                                                    dr.Close();
                                                    // The transaction is committed only after the reader
                                                    // has been read and closed.
                                                    tr.Commit();
                                                }
                                                catch (Exception exc)
                                                {
                                                    // The error text is shown in a message box and the
                                                    // loop goes on, so that combination's sheet cell
                                                    // gets 0.
                                                    MessageBox.Show(exc.Message);
                                                }

                                            }
                                            // Rows come from Expertises joined to Acts and sank,
                                            // filtered by act start date, MedOrgCode and OwnerId.
                                            // MTypeId must equal the UslOk value or have it as its
                                            // tens. Example: MTypeId 31 matches UslOk 3, since
                                            // 31/10 is 3 in integer division.
                                            if (SmoCod[j] == 45)
                                            {
                                                com = db.CreateCommand();
                                                // ExpTypeId 0 or 1 gives allAcs. The next query adds
                                                // s.S_OSN>0 to the same filter to give errAcs.
                                                com.CommandText = string.Format(@"SELECT count(*)
                                                                                FROM Expertises e join Acts a on e.ActId=a.Id join sank s on a.Id=s.ID_AKT and s.IDCASE=e.ForeignId
                                                                                where a.DateStarts>='{0}' and a.DateStarts<='{1}' 
                                                                                and MedOrgCode={2} and (ExpTypeId=0 or ExpTypeId=1) and OwnerId={3} and (MTypeId={4} or (MTypeId/ 10)={4})",
                                                                                        dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h]);
                                                allAcs = Convert.ToInt32(com.ExecuteScalar());
                                                com.CommandText = string.Format(@"SELECT count(*)
                                                                                  FROM Expertises e join Acts a on e.ActId=a.Id join sank s on a.Id=s.ID_AKT and s.IDCASE=e.ForeignId
                                                                                  where a.DateStarts>='{0}' and a.DateStarts<='{1}' 
                                                                                  and MedOrgCode={2} and (ExpTypeId=0 or ExpTypeId=1) and OwnerId={3} and (MTypeId={4} or (MTypeId/ 10)={4})  and s.S_OSN>0",
                                                                                        dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h]);
                                                errAcs = Convert.ToInt32(com.ExecuteScalar());

                                                // The same pair of counts is repeated for ExpTypeId
                                                // 3 or 4, giving allMek and errMek.
                                                com = db.CreateCommand();
                                                com.CommandText = string.Format(@"SELECT count(*)
                                                                                FROM Expertises e join Acts a on e.ActId=a.Id join sank s on a.Id=s.ID_AKT and s.IDCASE=e.ForeignId
                                                                                where a.DateStarts>='{0}' and a.DateStarts<='{1}' 
                                                                                and MedOrgCode={2} and (ExpTypeId=3 or ExpTypeId=4) and OwnerId={3} and (MTypeId={4} or (MTypeId/ 10)={4})",
                                                                                        dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h]);
                                                allMek = Convert.ToInt32(com.ExecuteScalar());
                                                com.CommandText = string.Format(@"SELECT count(*)
                                                                                  FROM Expertises e join Acts a on e.ActId=a.Id join sank s on a.Id=s.ID_AKT and s.IDCASE=e.ForeignId
                                                                                  where a.DateStarts>='{0}' and a.DateStarts<='{1}' 
                                                                                  and MedOrgCode={2} and (ExpTypeId=3 or ExpTypeId=4) and OwnerId={3} and (MTypeId={4} or (MTypeId/ 10)={4})  and s.S_OSN>0",
                                                                                        dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h]);
                                                errMek = Convert.ToInt32(com.ExecuteScalar());
                                            }
                                            else
                                            {
                                                // DownloadedActs stores MONTH and YEAR columns, so a
                                                // date is built from them as day 01 and day 28. A
                                                // row counts when day 01 of its month is on or after
                                                // dateStart and day 28 is on or before dateEnd.
                                                // Example: Month 3 and MonthE 5 in one year take
                                                // months 3, 4 and 5.
                                                com.CommandText = string.Format(@"SELECT SUM(VerifiedCases)allCase, SUM(RevealedViolations) errCase     
                                                                                  FROM DownloadedActs
                                                                                  where cast(CAST('01-'+cast(MONTH as varchar)+'-'+cast(YEAR as varchar) as varchar) as date)>='{0}'
	                                                                              and cast(CAST('28-'+cast(MONTH as varchar)+'-'+cast(YEAR as varchar) as varchar) as date)<='{1}'
                                                                                  and MOCode={2} and (ExpTypeId=0 or ExpTypeId=1) and SMOCode={3} and (MTypeID={4} or (MTypeID/ 10)={4})", dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h]);
                                                // A SUM without GROUP BY returns exactly one row
                                                // even when nothing matches. NULL sums therefore
                                                // become 0 rather than leaving older values.
                                                DbDataReader zr0 = com.ExecuteReader();
                                                while (zr0.Read())
                                                {
                                                    allAcs = zr0[0] == System.DBNull.Value ? 0 : Convert.ToInt32(zr0[0]);
                                                    errAcs = zr0[1] == System.DBNull.Value ? 0 : Convert.ToInt32(zr0[1]);
                                                }
                                                zr0.Close();
                                                // This second query repeats the first with ExpTypeId
                                                // 3 or 4, filling allMek and errMek.
                                                com.CommandText = string.Format(@"SELECT SUM(VerifiedCases)allCase, SUM(RevealedViolations) errCase     
                                                                                  FROM DownloadedActs
                                                                                  where cast(CAST('01-'+cast(MONTH as varchar)+'-'+cast(YEAR as varchar) as varchar) as date)>='{0}'
	                                                                              and cast(CAST('28-'+cast(MONTH as varchar)+'-'+cast(YEAR as varchar) as varchar) as date)<='{1}' 
                                                                                  and MOCode={2} and (ExpTypeId=3 or ExpTypeId=4) and SMOCode={3} and (MTypeID={4} or (MTypeID/ 10)={4})", dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h]);
                                                zr0 = com.ExecuteReader();
                                                while (zr0.Read())
                                                {
                                                    allMek = zr0[0] == System.DBNull.Value ? 0 : Convert.ToInt32(zr0[0]);
                                                    errMek = zr0[1] == System.DBNull.Value ? 0 : Convert.ToInt32(zr0[1]);
                                                }
                                                zr0.Close();
                                            }
                                            // Only on the first UslOk pass, sheet 6 gets the title
                                            // and each MO's code and name. Nothing else is written
                                            // to it. The write repeats for each SmoCod value with
                                            // the same content.
                                            if (h == 0)
                                            {
                                                worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[6];
                                                worksheet.Cells[1, 2] = "Экспертизы " + Mont[Month - 1] + " " + Year + " - " + Mont[MonthE - 1] + " " + YearEnd;
                                                worksheet.Cells[6 + y, 1] = codes[y];
                                                worksheet.Cells[6 + y, 2] = Names[y];
                                            }
                                            // Sheet h+1 gets the title, code and name on every
                                            // pass, which overwrites identical values. The five
                                            // numbers then go into the SmoCod block.
                                            worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[h + 1];
                                            worksheet.Cells[1, 2] = "Экспертизы " + Mont[Month - 1] + " " + Year + " - " + Mont[MonthE - 1] + " " + YearEnd;
                                            worksheet.Cells[6 + y, 1] = codes[y];
                                            worksheet.Cells[6 + y, 2] = Names[y];
                                            // Within each ten-column block this method writes
                                            // columns 3, 4, 6, 7 and 9 and leaves 5 and 8
                                            // untouched.
                                            worksheet.Cells[6 + y, 3 + Mon[j]] = caseCount;
                                            worksheet.Cells[6 + y, 4 + Mon[j]] = allAcs;
                                            worksheet.Cells[6 + y, 6 + Mon[j]] = errAcs;
                                            worksheet.Cells[6 + y, 7 + Mon[j]] = allMek;
                                            worksheet.Cells[6 + y, 9 + Mon[j]] = errMek;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Excel is made visible only after all queries finish, so the user sees the completed,
            // unsaved workbook.
            excel.Visible = true;
        }

        /// <summary>
        /// For each UslOk value, MO row, SmoCod value and sanction type, this sums the non-payment
        /// and penalty amounts and writes the two totals. Example: h=0, y=0, j=2, w=1 writes sheet
        /// 1, row 6, columns 30 and 31, which are 3 and 4 plus Mon[2]=24 plus TypeSP[1]=3.
        /// </summary>
        private void FinSankMO(object sender, RoutedEventArgs e)
        {
            var excel = new Microsoft.Office.Interop.Excel.Application();
            Microsoft.Office.Interop.Excel.Workbook workbook = excel.Workbooks.Add(System.Environment.CurrentDirectory + @"\Templates\финансовые санкции МО.xls");
            Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[1];
            string[] Mont = new string[] {"Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", "Август",
                                      "Сентябрь", "Октябрь", "Ноябрь", "Декабрь"};
            // These totals are reset to 0 after every write. The GROUP BY queries return no row
            // when nothing matches, and without the reset the previous combination's sums would be
            // written again.
            decimal allNP = 0;
            decimal allP = 0;
            int Year = (int)((DateView)this.DataContext).Year;
            int YearEnd = (int)((DateView)this.DataContext).YearEnd;
            int Month = comboBox3.SelectedIndex + 1;
            int MonthE = MonthEnd.SelectedIndex + 1;
            int totalMo = 0;
            // Mon gives each SmoCod value a block of twelve columns. TypeSP splits that block into
            // three groups of three, one per TypeSank entry, and only the first two columns of
            // each group are written.
            int[] Mon = new int[] { 0, 12, 24 };
            int[] TypeSP = new int[] { 0, 3, 6 };
            int[] SmoCod = new int[] { 45, 45001, 45002 };
            // As in MOacks, index h selects sheet h+1, so the five values fill sheets 1 to 5.
            int[] UslOk = new int[] { 1, 2, 3 ,4,30};
            string days = Convert.ToString(Utils.getLastDayOfMonth(YearEnd, MonthE));
            DateTime dateEnd = Convert.ToDateTime(days + "-" + MonthE + "-" + YearEnd);
            DateTime dateStart = Convert.ToDateTime("01" + "-" + Month + "-" + Year);
            using (DbWorker db = new DbWorker(sank.Current))
            {
                DbCommand com = db.CreateCommand();
                com.CommandText = string.Format(@"select count(*)
                                                from MO
                                                where pos2>=0");
                totalMo=Convert.ToInt32(com.ExecuteScalar());
                int[] codes = new int[totalMo];
                string[] Names = new string[totalMo];
                // These SQL filter fragments are inserted as placeholder {5}, and their index w is
                // parallel to TypeSP.
                string[] TypeSank = new string[] {"(ExpTypeId=6 or ExpTypeId=7)", "(ExpTypeId=0 or ExpTypeId=1)","(ExpTypeId=3 or ExpTypeId=4)" };
                com.CommandText = string.Format(@"select code,Name
                                                from MO
                                                where pos2>=0
                                                order by pos2");
                DbDataReader zr = com.ExecuteReader();
                int iu = 0;
                while (zr.Read())
                {
                    codes[iu] = Convert.ToInt32(zr[0]);
                    Names[iu] = Convert.ToString(zr[1]);
                    iu++;
                }
                zr.Close();
                // The loop order matches MOacks with an extra innermost loop over the three
                // sanction types. All queries run on the single sank connection.
                for (int h = 0; h < UslOk.Count(); h++)
                {
                    for (int y = 0; y < totalMo; y++)
                    {
                        for (int j = 0; j < SmoCod.Count(); j++)
                        {
                            for (int w = 0; w < TypeSank.Count(); w++)
                            {
                                // For SmoCod 45 the sums come from sank rows linked to acts:
                                // S_TIP>=1, ID_AKT>0 and S_IST=2. They are filtered by act start
                                // date, SMO, MCOD, the MTypeId match and the current TypeSank
                                // fragment.
                                if (SmoCod[j] == 45)
                                {
                                    com = db.CreateCommand();
                                    com.CommandText = string.Format(@"select MCOD,ShortName,sum(S_SUM) ssum_np,sum(S_PENALTY) ssum_p 
                                                                from sank s join MO on MO.Code=s.MCOD join Acts a on s.ID_AKT=a.Id
                                                                where (S_TIP>=1 and ID_AKT>0) and S_IST=2
                                                                and a.DateStarts>='{0}' and a.DateStarts<='{1}' and SMO={3} and MCOD={2} and (MTypeId={4} or (MTypeId/10)={4}) and {5}
                                                                group by MCOD,ShortName",
                                        dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h], TypeSank[w]);
                                    DbDataReader zr0 = com.ExecuteReader();
                                    while (zr0.Read())
                                    {
                                        allNP = zr0[2] == System.DBNull.Value ? 0 : Convert.ToDecimal(zr0[2]);
                                        allP = zr0[3] == System.DBNull.Value ? 0 : Convert.ToDecimal(zr0[3]);
                                    }
                                    zr0.Close();
                                }
                                else
                                {
                                    // For other SmoCod values the first sanction type reads sank
                                    // rows without an act: S_TIP=1, ID_AKT null and S_IST=1. These
                                    // rows are filtered by DATE_REPORT and by USL_OK instead of
                                    // MTypeId, and the TypeSank fragment is not applied.
                                    if (w == 0)
                                    {
                                        com = db.CreateCommand();
                                        com.CommandText = string.Format(@"select MCOD,ShortName,sum(S_SUM) ssum_np,sum(S_PENALTY) ssum_p
                                                                    from sank s join MO on MO.Code=s.MCOD
                                                                    where (S_TIP=1 and ID_AKT is null) and S_IST=1
                                                                    and DATE_REPORT>='{0}' and DATE_REPORT<='{1}' and SMO={3} and MCOD={2} and (USL_OK={4} or (USL_OK/10)={4})
                                                                    group by MCOD,ShortName", dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h]);
                                        DbDataReader zr0 = com.ExecuteReader();
                                        while (zr0.Read())
                                        {
                                            allNP = zr0[2] == System.DBNull.Value ? 0 : Convert.ToDecimal(zr0[2]);
                                            allP = zr0[3] == System.DBNull.Value ? 0 : Convert.ToDecimal(zr0[3]);
                                        }
                                        zr0.Close();
                                    }
                                    else
                                    {
                                        // The second and third sanction types for these SmoCod
                                        // values read DownloadedActs by DateStarts and the
                                        // TypeSank fragment. They sum SumNotPay and SumPenalty.
                                        com = db.CreateCommand();
                                        com.CommandText = string.Format(@"select mocode,ShortName,sum(a.SumNotPay) ssum_np,sum(a.SumPenalty) ssum_p
                                                                    from DownloadedActs a join MO on MO.Code=a.MOCode 
                                                                    where DateStarts>='{0}' and DateStarts<='{1}' and SMOCode={3} and MOCode={2} and (MTypeId={4} or (MTypeId/10)={4}) and {5}
                                                                    group by mocode,ShortName",
                                        dateStart, dateEnd, codes[y], SmoCod[j], UslOk[h], TypeSank[w]);
                                        DbDataReader zr0 = com.ExecuteReader();
                                        while (zr0.Read())
                                        {
                                            allNP = zr0[2] == System.DBNull.Value ? 0 : Convert.ToDecimal(zr0[2]);
                                            allP = zr0[3] == System.DBNull.Value ? 0 : Convert.ToDecimal(zr0[3]);
                                        }
                                        zr0.Close();
                                    }
                                }
                                // As in MOacks, sheet 6 receives only the title, code and name
                                // during the first UslOk pass.
                                if (h == 0)
                                {
                                    worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[6];
                                    worksheet.Cells[1, 2] = "Экспертизы " + Mont[Month - 1] + " " + Year + " - " + Mont[MonthE - 1] + " " + YearEnd;
                                    worksheet.Cells[6 + y, 1] = codes[y];
                                    worksheet.Cells[6 + y, 2] = Names[y];
                                }
                                worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[h + 1];
                                worksheet.Cells[1, 2] = "Экспертизы " + Mont[Month - 1] + " " + Year + " - " + Mont[MonthE - 1] + " " + YearEnd;
                                worksheet.Cells[6 + y, 1] = codes[y];
                                worksheet.Cells[6 + y, 2] = Names[y];
                                // Column 3 plus the offsets takes the S_SUM or SumNotPay total,
                                // and the next column takes the penalty total.
                                worksheet.Cells[6 + y, 3 + Mon[j] + TypeSP[w]] = allNP;
                                worksheet.Cells[6 + y, 4 + Mon[j] + TypeSP[w]] = allP;
                                allNP = 0;
                                allP = 0;
                            }
                        }
                    }
                }
            }
            // The workbook is shown unsaved once every combination has been written.
            excel.Visible = true;
        }
    }
}
