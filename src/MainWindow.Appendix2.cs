/*
 * Builds a sanctions appendix as a Word document from a .dot template for the organisation
 * selected in listBox1, then shows Word with the result. For each row of the MTypes table, it
 * picks one of four databases by type id and calls a get_info_schet procedure there for the billed
 * sum and case count. It then counts that type's sanctioned cases in the sank database and writes
 * one numbered row per case into the template table the id maps to, filling each row from a
 * get_info_sluch procedure. Type id 4 goes through SQL Server commands and the other ids through
 * Firebird ones. Per-type figures add up into seven groups and overall totals, which then replace
 * the bracketed markers [0] to [42] in the first section.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using DbFramework;
using System.Data.SqlClient;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;
using Excel = Microsoft.Office.Interop.Word;
using System.Reflection;

namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Needs a listBox1 selection holding an LPUView. Its DateV gives the start and end months,
        /// and its Acts[0] gives the header texts, so Acts must have at least one element. Only an
        /// exception that reaches the outer catch closes the document, quits Word and rethrows.
        /// Failures inside the two Firebird procedure calls are only shown in a message box, and
        /// the loop goes on. On success Word is left running and visible, and the document is never
        /// saved here.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
            // Despite the Excel alias, this starts a Word application through Word interop. Word
            // must be quit on every path that does not end by showing it, and the early return and
            // the catch both do so.
            Excel._Application excel = new Excel.Application();
            Excel._Document wordBook = null;

            // Type.Missing is passed by reference for every optional COM argument that is left at
            // Word's default.
            object missing = Type.Missing;
            // Passed as SaveChanges when closing after an error, so the document is discarded
            // without being saved.
            object readOnly = false;
            try
            {
                NewAct formSettingsMeat = new NewAct();
                LPUView current;
                // SelectedIndex is -1 when nothing is selected. Word has already been started at
                // that point, so it is quit before returning.
                if (listBox1.SelectedIndex != -1)
                {
                    current = (LPUView)listBox1.SelectedItem; //Ето ЛПУ.
                }
                else { MessageBox.Show("Выберите ЛПУ"); excel.Quit(ref missing, ref missing, ref missing); return; }

                // The template path is relative to the process's current directory, so the
                // Templates folder must be found from wherever the application was started.
                object wordTemplate = System.Environment.CurrentDirectory + @"\Templates\Приложение2.dot";
                // Documents.Add creates a new unsaved document based on the template and does not
                // write to the template file.
                wordBook = excel.Documents.Add(ref wordTemplate, ref missing, ref missing, ref missing);

                // Word collections are 1-based, so Sections[1] is the first section. Its range is
                // searched for the markers at the end of the method.
                Excel.Section firstSection = wordBook.Sections[1];

                formSettingsMeat.dataGrid1.ItemsSource = current.GetMarkedCases(1);



                // The configured company code picks the source filter: 45 gives S_IST 2, and any
                // other value gives 1. A non-numeric setting makes Convert.ToInt32 throw before
                // any database work.
                int mcod = Convert.ToInt32(App.Current.config["company"]);
                int S_IST = 0;
                // isOms stays 0 here and is sent as @is_pd to get_info_schet.
                int isOms = 0;
                if (mcod == 45)
                    S_IST = 2;
                else
                    S_IST = 1;

                // The company code is also sent as @smo to get_info_schet.
                int smo = mcod;
                decimal Sum = 0;
                int AmbCount = 0;
                string fam = "", polis = "";
                DateTime dateS, dateF;
                DateTime caseDateS = default(DateTime), caseDateF = default(DateTime);
                // totalStat adds billed case counts and sumAmb adds billed sums. totalAmbCases
                // adds sanctioned case counts and sumStat adds sanctioned sums. allowSank takes
                // the first type's billed count.
                int totalStat = 0, totalAmbCases = 0, allowSank = 0;
                decimal sumAmb = 0, sumStat = 0, sumS = 0;
                // Per-group accumulators, where the suffix is the zz value. countN holds billed
                // cases, sumN the billed sum, sankCountN sanctioned cases and sankSumN the
                // sanctioned sum. Group 1 has no count variable, and allowSank stands in for it.
                int count2 = 0, count3 = 0, count4 = 0, count5 = 0, count6 = 0, count7 = 0;
                decimal sum1 = 0, sum2 = 0, sum3 = 0, sum4 = 0, sum5 = 0, sum6 = 0, sum7 = 0;
                int sankCount1 = 0, sankCount2 = 0, sankCount3 = 0, sankCount4 = 0, sankCount5 = 0, sankCount6 = 0, sankCount7 = 0;
                decimal sankSum1 = 0, sankSum2 = 0, sankSum3 = 0, sankSum4 = 0, sankSum5 = 0, sankSum6 = 0, sankSum7 = 0;

                // dateS and dateF are equal. Each is built as a "year-month-day" string from the
                // start month and the day from Utils.getLastDayOfMonth, then parsed. For example,
                // year 2015, month 3 and day 31 give "2015-3-31".
                string p1 = Convert.ToString(Utils.getLastDayOfMonth(current.DateV.Year, current.DateV.Month));
                dateS = Convert.ToDateTime(current.DateV.Year + "-" + current.DateV.Month + "-" + p1);
                dateF = Convert.ToDateTime(current.DateV.Year + "-" + current.DateV.Month + "-" + p1);

                // dateFinish is built the same way from YearEnd and MonthEnd. It is the upper
                // bound for DATE_REPORT and the lower bound for DEsank in the sank queries.
                p1 = Convert.ToString(Utils.getLastDayOfMonth(current.DateV.YearEnd, current.DateV.MonthEnd));
                DateTime dateFinish = Convert.ToDateTime(current.DateV.YearEnd + "-" + current.DateV.MonthEnd + "-" + p1);

                int mtCount = 0;
                // One connection to the sank database stays open for the whole loop. It serves the
                // MTypes reads, the per-type counts and the per-case sanction lists.
                using (DbWorker dwrk = new DbWorker(sank.Current))
                {
                    DbCommand cmd = dwrk.CreateCommand();
                    string sq = "";
                    // With S_IST 2, ID<=30 keeps 30 but drops ids 300 to 309. With S_IST 1, ID!=30
                    // drops 30 but keeps 300 to 309.
                    if (S_IST == 2) sq = "where ID<=30"; else sq = "where ID!=30";
                    cmd.CommandText = string.Format(@"select count(*) from MTypes " + sq + "");
                    // The count sizes every per-type array. The row read below fills them by
                    // position, so both queries must use the same filter.
                    mtCount = Convert.ToInt32(cmd.ExecuteScalar());
                    int[] mtId = new int[mtCount];
                    string[] mt = new string[mtCount];
                    int[] mtCases = new int[mtCount];
                    decimal[] mtSum = new decimal[mtCount];
                    int[] mtSank = new int[mtCount];
                    decimal[] mtSankSum = new decimal[mtCount];
                    // Case rows already written to each template table, indexed by zz.
                    int[] tableRows = new int[8];
                    cmd.CommandText = string.Format(@"select * from MTypes " + sq + "");
                    DbDataReader reader1 = cmd.ExecuteReader();
                    int i = 0;
                    // Column 0 is taken as the type id and column 1 as its name, in the order the
                    // database returns the rows.
                    while (reader1.Read())
                    {
                        mtId[i] = Convert.ToInt32(reader1[0]);
                        mt[i] = Convert.ToString(reader1[1]);
                        i++;
                    }
                    reader1.Close();
                    // Each type is handled in turn: its billed totals, its sanctioned case count,
                    // the table rows for those cases, and finally its share of the group totals.
                    for (int j = 0; j < mtCount; j++)
                    {
                        // The four source connections are opened anew for each type and disposed
                        // at the end of that type's iteration.
                        using (DbWorker pol = new DbWorker(PolDb.Current))
                        using (DbWorker stac = new DbWorker(StacDb.Current))
                        using (DbWorker ambEx = new DbWorker(AmbDbEx.Current))
                        using (DbWorker disp = new DbWorker(DispDb.Current))
                        {
                            // The commands start on the SQL Server worker ambEx and the Firebird
                            // worker disp, then are re-pointed by type id below. Each "as" cast
                            // yields null if the worker's provider does not match.
                            SqlCommand cmd1 = ambEx.CreateCommand() as SqlCommand;
                            SqlCommand cmd1_e = ambEx.CreateCommand() as SqlCommand;
                            FbCommand cmd2 = disp.CreateCommand() as FbCommand;
                            FbCommand cmd2_e = disp.CreateCommand() as FbCommand;
                            // Routing by type id: 4 stays on ambEx, 3 uses pol, 30 and 300 to 309
                            // use disp, and every other id uses stac. Integer division sends 300
                            // to 309 to disp, for example 305 / 10 == 30. 30 itself needs its own
                            // test because 30 / 10 is 3.
                            if (mtId[j] == 4)
                            {
                                cmd1 = ambEx.CreateCommand() as SqlCommand;
                            }
                            else if (mtId[j] == 3)
                            {
                                cmd2 = pol.CreateCommand() as FbCommand;
                                cmd2_e = pol.CreateCommand() as FbCommand;
                            }
                            else if (mtId[j] == 30 || mtId[j] / 10 == 30)
                            {
                                cmd2 = disp.CreateCommand() as FbCommand;
                                cmd2_e = disp.CreateCommand() as FbCommand;
                            }
                            else
                            {
                                cmd2 = stac.CreateCommand() as FbCommand;
                                cmd2_e = stac.CreateCommand() as FbCommand;
                            }

                            // Type 4 calls get_info_schet on SQL Server with the organisation
                            // code, the type id as @usl_ok and @is_mek fixed at 0. The start
                            // month's last day is sent as both date bounds.
                            if (mtId[j] == 4)
                            {
                                cmd1.CommandText = "get_info_schet";
                                cmd1.CommandType = CommandType.StoredProcedure;
                                cmd1.Parameters.Add("@mcod", SqlDbType.Int).Value = current.MO.Code;
                                cmd1.Parameters.Add("@date_1", SqlDbType.Date).Value = dateF;
                                cmd1.Parameters.Add("@date_2", SqlDbType.Date).Value = dateF;
                                cmd1.Parameters.Add("@usl_ok", SqlDbType.Int).Value = mtId[j];
                                cmd1.Parameters.Add("@smo", SqlDbType.Int).Value = smo;
                                cmd1.Parameters.Add("@is_mek", SqlDbType.Int).Value = 0;
                                cmd1.Parameters.Add("@is_pd", SqlDbType.Int).Value = isOms;
                                // The sum and case count come back as output parameters, which
                                // hold values only after ExecuteNonQuery returns.
                                cmd1.Parameters.Add("@summav", SqlDbType.Money).Direction = ParameterDirection.Output;
                                cmd1.Parameters.Add("@sl_count", SqlDbType.Int).Direction = ParameterDirection.Output;
                                cmd1.ExecuteNonQuery();
                                // DBNull outputs become 0, so a type with no billing still adds
                                // zeros to the totals.
                                Sum = cmd1.Parameters["@summav"].Value is DBNull ? decimal.Zero : Convert.ToDecimal(cmd1.Parameters["@summav"].Value);
                                AmbCount = cmd1.Parameters["@sl_count"].Value is DBNull ? 0 : Convert.ToInt32(cmd1.Parameters["@sl_count"].Value);
                                mtSum[j] = Sum;
                                mtCases[j] = AmbCount;
                            }
                            else
                            {
                                // A transaction is begun and committed on stac first. The working
                                // transaction is then begun on the connection that matches the
                                // type id, and the command is bound to that connection and
                                // transaction.
                                FbTransaction t1 = (FbTransaction)stac.Connection.BeginTransaction();
                                t1.Commit();
                                FbConnection con1 = (FbConnection)stac.Connection;
                                if (mtId[j] == 3)
                                {
                                    t1 = (FbTransaction)pol.Connection.BeginTransaction();
                                    con1 = (FbConnection)pol.Connection;
                                }
                                else if (mtId[j] == 30 || mtId[j] / 10 == 30)
                                {
                                    t1 = (FbTransaction)disp.Connection.BeginTransaction();
                                    con1 = (FbConnection)disp.Connection;
                                }
                                else
                                {
                                    t1 = (FbTransaction)stac.Connection.BeginTransaction();
                                    con1 = (FbConnection)stac.Connection;
                                }
                                // Same procedure and parameters as the SQL Server branch, with
                                // Firebird types. Here the sum and count are read from result
                                // columns 0 and 1 rather than from the output parameters.
                                cmd2 = new FbCommand("get_info_schet", con1, t1);
                                cmd2.CommandType = CommandType.StoredProcedure;
                                cmd2.Parameters.Add("@mcod", FbDbType.Integer).Value = current.MO.Code;
                                cmd2.Parameters.Add("@date_1", FbDbType.Date).Value = dateF;
                                cmd2.Parameters.Add("@date_2", FbDbType.Date).Value = dateF;
                                cmd2.Parameters.Add("@usl_ok", FbDbType.Integer).Value = mtId[j];
                                cmd2.Parameters.Add("@smo", FbDbType.Integer).Value = smo;
                                cmd2.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                                cmd2.Parameters.Add("@is_pd", FbDbType.Integer).Value = isOms;
                                cmd2.Parameters.Add("@summav", FbDbType.Decimal).Direction = ParameterDirection.Output;
                                cmd2.Parameters.Add("@sl_count", FbDbType.Integer).Direction = ParameterDirection.Output;
                                try
                                {
                                    reader1 = cmd2.ExecuteReader();
                                    // If several rows come back, the values from the last row are
                                    // kept.
                                    while (reader1.Read())
                                    {
                                        Sum = reader1[0] is DBNull ? decimal.Zero : Convert.ToDecimal(reader1[0]);
                                        AmbCount = reader1[1] is DBNull ? 0 : Convert.ToInt32(reader1[1]);
                                    }
                                    reader1.Close();
                                    // The type's transaction is committed only after the reader is
                                    // closed, and the results are stored only when the whole call
                                    // succeeded.
                                    t1.Commit();
                                    mtSum[j] = Sum;
                                    mtCases[j] = AmbCount;
                                }
                                catch (Exception exc)
                                {
                                    // On a failure the message is shown and the loop goes on.
                                    // mtSum[j] and mtCases[j] keep the zero they got when the
                                    // array was created.
                                    MessageBox.Show(exc.Message);
                                }
                            }

                            // Counts the distinct (DATE_REPORT, IDCASE) pairs of sanctions with an
                            // act (ID_AKT > 0) and S_TIP 1 for this organisation, source and type,
                            // reported from dateS to dateFinish. A case reported on two dates
                            // counts twice. The dates go into the text in DateTime's default
                            // format for the current culture.
                            cmd.CommandText = string.Format(@"select count(*) from(
                                 SELECT IDCASE
                                 FROM sank
                                 where DATE_REPORT>='{0}'  and DATE_REPORT<='{1}' and MCOD={2} and S_IST={4} and USL_OK={5} and S_TIP={6} and ID_AKT > 0                       
                                 group by DATE_REPORT,IDCASE)as qqq",dateS,dateFinish,current.MO.Code,smo,S_IST,mtId[j],1);
                            int misSankCount1 = 0;
                            reader1 = cmd.ExecuteReader();
                            while (reader1.Read())
                            {
                                misSankCount1 = Convert.ToInt32(reader1[0]);
                            }
                            reader1.Close();
                            // This count sets how many table rows are written for the type and how
                            // large the per-case arrays are.
                            mtSank[j] = misSankCount1;
                            // zz is the 1-based template table and totals group for the type: 1,
                            // 11 and 12 go to 1; 24 to 2; 22 to 3; 23 to 4; 3 to 5; 4 to 6; 30 and
                            // 300 to 309 to 7. Any other id leaves zz at 0, which matches no group
                            // in the totals switch.
                            int zz = 0;
                            switch (mtId[j])
                            {
                                case 1:
                                    zz = 1;
                                    break;
                                case 11:
                                    zz = 1;
                                    break;
                                case 12:
                                    zz = 1;
                                    break;
                                case 3:
                                    zz = 5;
                                    break;
                                case 4:
                                    zz = 6;
                                    break;
                                case 22:
                                    zz = 3;
                                    break;
                                case 23:
                                    zz = 4;
                                    break;
                                case 24:
                                    zz = 2;
                                    break;
                                case 30: zz = 7; break;
                                case 300: zz = 7; break;
                                case 301: zz = 7; break;
                                case 302: zz = 7; break;
                                case 303: zz = 7; break;
                                case 304: zz = 7; break;
                                case 305: zz = 7; break;
                                case 306: zz = 7; break;
                                case 307: zz = 7; break;
                                case 308: zz = 7; break;
                                case 309: zz = 7; break;
                            }
                            // A type with no sanctioned cases writes no rows but still reaches the
                            // totals below.
                            if (misSankCount1 > 0)
                            {
                                // Tables[zz] counts tables in document order from 1, so the
                                // template's tables must appear in group order.
                                Excel.Table finalTable = wordBook.Tables[zz];
                                // A table shared with an earlier type gets a new row and numbers on below its rows.
                                int r0 = tableRows[zz];
                                if (r0 > 0)
                                    finalTable.Rows.Add(ref missing);
                                tableRows[zz] += misSankCount1;

                                // The per-case arrays are filled by position from the sanction
                                // list. The case ids feed get_info_sluch, and the codes fill
                                // column 7.
                                int[] patCase = new int[misSankCount1];
                                int[] patSank = new int[misSankCount1];
                                string[] patSankName = new string[misSankCount1];

                                // p2 selects the Sanctions.type used by the list query. It is 2
                                // only for type 4 when the start year is 2015, and 1 otherwise.
                                int p2 = 1;

                                if (mtId[j] == 4)
                                {
                                    if (current.DateV.Year == 2015)
                                        p2 = 2;
                                }


                                cmd = dwrk.CreateCommand();
                                // The inner query takes each case's largest s_sum among sanctions
                                // valid for the period. The outer join keeps the sanction rows
                                // that carry that sum, which gives each case its Code and Id. A
                                // sanction is valid when DSsank is on or before the first day of
                                // the start month ({8}, for example "2015-3-1") and DEsank is
                                // empty or on or after dateFinish.
                                cmd.CommandText = String.Format(@"
                        SELECT qqq.IDCASE,Sanctions.Code,Sanctions.Id
                            from(
                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                    where DATE_REPORT>='{0}'  and DATE_REPORT<='{1}' and MCOD={2} and type={4} and ('{8}'>=DSsank and ('{1}'<=DEsank or DEsank is null)) and ID_AKT > 0 and S_IST={5} and USL_OK={6} and S_TIP={7}
                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                            where S_SUM=ms and type={4} and ('{8}'>=DSsank and ('{1}'<=DEsank or DEsank is null)) and S_IST={5} and USL_OK={6} and S_TIP={7}
                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id", dateS, dateFinish, current.MO.Code, smo, p2,S_IST,mtId[j],1,current.DateV.Year+"-"+current.DateV.Month+"-1");
                                reader1 = cmd.ExecuteReader();
                                int countt = 0;
                                // Rows are stored in reader order, one per (IDCASE, Code, Id)
                                // group.
                                while (reader1.Read())
                                {
                                    patCase[countt] = Convert.ToInt32(reader1[0]);
                                    patSankName[countt] = Convert.ToString(reader1[1]);
                                    patSank[countt] = Convert.ToInt32(reader1[2]);

                                    countt++;
                                }
                                reader1.Close();
                                
                                // Type 4 uses one SQL Server get_info_sluch command for all its
                                // cases. Its parameters are added once here, and their directions
                                // and sizes are set inside the case loop.
                                if (mtId[j] == 4)
                                {
                                    cmd1_e.CommandText = "get_info_sluch";
                                    cmd1_e.CommandType = CommandType.StoredProcedure;
                                    cmd1_e.Parameters.Add("@idcase", SqlDbType.Int);
                                    cmd1_e.Parameters.Add("@sumv", SqlDbType.Money);
                                    cmd1_e.Parameters.Add("@polis", SqlDbType.VarChar);
                                    cmd1_e.Parameters.Add("@nHistory", SqlDbType.Int);
                                    cmd1_e.Parameters.Add("@date_1", SqlDbType.DateTime);
                                    cmd1_e.Parameters.Add("@date_2", SqlDbType.DateTime);
                                    cmd1_e.Parameters.Add("@dr", SqlDbType.DateTime);
                                    cmd1_e.Parameters.Add("@ds", SqlDbType.VarChar);
                                    cmd1_e.Parameters.Add("@usl_ok", SqlDbType.VarChar);
                                }
                                else
                                {
                                    // The Firebird get_info_sluch command is bound to the type's
                                    // connection with a transaction that is committed right away.
                                    // Each case gives the command a fresh transaction later.
                                    FbTransaction t1 = (FbTransaction)stac.Connection.BeginTransaction();
                                    t1.Commit();
                                    FbConnection con1 = (FbConnection)stac.Connection;
                                    if (mtId[j] == 3)
                                    {
                                        t1 = (FbTransaction)pol.Connection.BeginTransaction();
                                        con1 = (FbConnection)pol.Connection;
                                    }
                                    else if (mtId[j] == 30 || mtId[j] / 10 == 30)
                                    {
                                        t1 = (FbTransaction)disp.Connection.BeginTransaction();
                                        con1 = (FbConnection)disp.Connection;
                                    }
                                    else
                                    {
                                        t1 = (FbTransaction)stac.Connection.BeginTransaction();
                                        con1 = (FbConnection)stac.Connection;
                                    }
                                    cmd2_e = new FbCommand("get_info_sluch", con1, t1);
                                    cmd2_e.CommandType = CommandType.StoredProcedure;
                                    cmd2_e.Parameters.Add("@idcase", FbDbType.Integer);
                                    cmd2_e.Parameters.Add("@sumv", FbDbType.Decimal);
                                    cmd2_e.Parameters.Add("@polis", FbDbType.VarChar);
                                    cmd2_e.Parameters.Add("@nHistory", FbDbType.VarChar);
                                    cmd2_e.Parameters.Add("@date_1", FbDbType.Date);
                                    cmd2_e.Parameters.Add("@date_2", FbDbType.Date);
                                    cmd2_e.Parameters.Add("@dr", FbDbType.Date);
                                    cmd2_e.Parameters.Add("@ds", FbDbType.VarChar);
                                    cmd2_e.Parameters.Add("@usl_ok", FbDbType.VarChar);
                                    t1.Commit();
                                }


                                // Data rows start at row 3, below any rows an earlier type wrote,
                                // so the first two rows of each table are left as they are. A row
                                // is added after every case except the last. A table that starts
                                // with one empty data row therefore ends with one data row per case.
                                for (int i1 = 0; i1 < misSankCount1; i1++)
                                {

                                    if (mtId[j] == 4)
                                    {
                                        // Only @idcase is an input. Every other parameter is set
                                        // to output before each call, and the string outputs get a
                                        // size so their values can be returned.
                                        cmd1_e.Parameters["@idcase"].Value = patCase[i1];
                                        cmd1_e.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                        cmd1_e.Parameters["@polis"].Direction = ParameterDirection.Output;
                                        cmd1_e.Parameters["@polis"].Size = 30;
                                        cmd1_e.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                        cmd1_e.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                        cmd1_e.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                        cmd1_e.Parameters["@dr"].Direction = ParameterDirection.Output;
                                        cmd1_e.Parameters["@ds"].Direction = ParameterDirection.Output;
                                        cmd1_e.Parameters["@ds"].Size = 30;
                                        cmd1_e.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                        cmd1_e.Parameters["@usl_ok"].Size = 50;
                                        cmd1_e.ExecuteNonQuery();
                                        // A NULL sum becomes 0 and a NULL date DateTime.MinValue,
                                        // as in the Firebird branch below.
                                        sumS = cmd1_e.Parameters["@sumv"].Value is DBNull ? decimal.Zero : Convert.ToDecimal(cmd1_e.Parameters["@sumv"].Value);
                                        // Convert.ToString turns a DBNull polis or nHistory value
                                        // into an empty string.
                                        polis = Convert.ToString(cmd1_e.Parameters["@polis"].Value);
                                        fam = Convert.ToString(cmd1_e.Parameters["@nHistory"].Value);
                                        caseDateS = cmd1_e.Parameters["@date_1"].Value is DBNull ? Convert.ToDateTime(null) : Convert.ToDateTime(cmd1_e.Parameters["@date_1"].Value);
                                        caseDateF = cmd1_e.Parameters["@date_2"].Value is DBNull ? Convert.ToDateTime(null) : Convert.ToDateTime(cmd1_e.Parameters["@date_2"].Value);
                                        var dS = Convert.ToString(cmd1_e.Parameters["@ds"].Value);
                                        var uslok = Convert.ToString(cmd1_e.Parameters["@usl_ok"].Value);
                                        // Entries are numbered on through the table with a
                                        // trailing dot, for example "1.", "2.".
                                        finalTable.Cell(r0 + i1 + 3, 1).Range.Text = (r0 + i1 + 1).ToString() + ".";
                                        finalTable.Cell(r0 + i1 + 3, 2).Range.Text = polis;
                                        finalTable.Cell(r0 + i1 + 3, 3).Range.Text = fam;
                                        // A missing date has become DateTime.MinValue and prints
                                        // as 01.01.0001.
                                        finalTable.Cell(r0 + i1 + 3, 4).Range.Text = caseDateS.ToString("dd.MM.yyyy");
                                        finalTable.Cell(r0 + i1 + 3, 5).Range.Text = caseDateF.ToString("dd.MM.yyyy");
                                        // The "0,0.00" format groups thousands with the culture's
                                        // separator and keeps two decimals. Its two integer
                                        // placeholders force at least two digits, so 1234.5 gives
                                        // 1,234.50 and 5 gives 05.00 with comma grouping.
                                        finalTable.Cell(r0 + i1 + 3, 6).Range.Text = sumS.ToString("0,0.00");
                                        finalTable.Cell(r0 + i1 + 3, 7).Range.Text = patSankName[i1];
                                        if (i1 != misSankCount1 - 1)
                                            finalTable.Rows.Add(ref missing);
                                        // Each case's sum adds to the type's sanctioned total,
                                        // which later feeds sumStat and the group's sankSum.
                                        mtSankSum[j] += sumS;
                                    }
                                    else
                                    {
                                        // Each case gets its own transaction on the type's
                                        // connection, after the same begin-and-commit on stac.
                                        // That transaction is committed once the reader is closed.
                                        FbTransaction t1 = (FbTransaction)stac.Connection.BeginTransaction();
                                        t1.Commit();
                                        FbConnection con1 = (FbConnection)stac.Connection;
                                        if (mtId[j] == 3)
                                        {
                                            t1 = (FbTransaction)pol.Connection.BeginTransaction();
                                            con1 = (FbConnection)pol.Connection;
                                        }
                                        else if (mtId[j] == 30 || mtId[j] / 10 == 30)
                                        {
                                            t1 = (FbTransaction)disp.Connection.BeginTransaction();
                                            con1 = (FbConnection)disp.Connection;
                                        }
                                        else
                                        {
                                            t1 = (FbTransaction)stac.Connection.BeginTransaction();
                                            con1 = (FbConnection)stac.Connection;
                                        }
                                        // The command keeps the connection chosen when it was
                                        // built, and only its transaction is replaced here.
                                        cmd2_e.Transaction = t1;
                                        cmd2_e.Parameters["@idcase"].Value = patCase[i1];
                                        cmd2_e.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                        cmd2_e.Parameters["@polis"].Direction = ParameterDirection.Output;
                                        cmd2_e.Parameters["@polis"].Size = 30;

                                        cmd2_e.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                        cmd2_e.Parameters["@nHistory"].Size = 50;

                                        cmd2_e.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                        cmd2_e.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                        cmd2_e.Parameters["@dr"].Direction = ParameterDirection.Output;
                                        cmd2_e.Parameters["@ds"].Direction = ParameterDirection.Output;
                                        cmd2_e.Parameters["@ds"].Size = 30;
                                        cmd2_e.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                        cmd2_e.Parameters["@usl_ok"].Size = 50;
                                        try
                                        {
                                            // Columns 0 to 4 give the sum, polis, history, start
                                            // date and end date. When column 0 is NULL, the text
                                            // fields become empty and both dates become
                                            // DateTime.MinValue.
                                            reader1 = cmd2_e.ExecuteReader();
                                            while (reader1.Read())
                                            {
                                                sumS = reader1[0] is DBNull ? decimal.Zero : Convert.ToDecimal(reader1[0]);
                                                polis = reader1[0] is DBNull ? "" : Convert.ToString(reader1[1]);
                                                fam = reader1[0] is DBNull ? "" : Convert.ToString(reader1[2]);
                                                caseDateS = reader1[0] is DBNull ? Convert.ToDateTime(null) : Convert.ToDateTime(reader1[3]);
                                                caseDateF = reader1[0] is DBNull ? Convert.ToDateTime(null) : Convert.ToDateTime(reader1[4]);
                                                if (!(reader1[0] is DBNull)) Convert.ToString(reader1[5]);
                                                if (!(reader1[0] is DBNull)) Convert.ToString(reader1[6]);
                                            }
                                            reader1.Close();
                                            cmd2_e.Transaction.Commit();
                                        }
                                        catch (Exception exc)
                                        {
                                            // After a failure the message is shown, and the loop
                                            // still goes on to write the row.
                                            MessageBox.Show(exc.Message);
                                        }
                                        // Cells are filled at row r0 + i1 + 3 with number r0 + i1
                                        // + 1. For example, type 11 with two cases writes rows 3
                                        // and 4, numbered 1. and 2. A later type 12 with one case
                                        // has r0 = 2 and writes row 5, numbered 3.
                                        finalTable.Cell(r0 + i1 + 3, 1).Range.Text = (r0 + i1 + 1).ToString() + ".";
                                        finalTable.Cell(r0 + i1 + 3, 2).Range.Text = polis;
                                        finalTable.Cell(r0 + i1 + 3, 3).Range.Text = fam;
                                        finalTable.Cell(r0 + i1 + 3, 4).Range.Text = caseDateS.ToString("dd.MM.yyyy");
                                        finalTable.Cell(r0 + i1 + 3, 5).Range.Text = caseDateF.ToString("dd.MM.yyyy");
                                        finalTable.Cell(r0 + i1 + 3, 6).Range.Text = sumS.ToString("0,0.00");
                                        finalTable.Cell(r0 + i1 + 3, 7).Range.Text = patSankName[i1];
                                        if (i1 != misSankCount1 - 1)
                                            finalTable.Rows.Add(ref missing);
                                        mtSankSum[j] += sumS;
                                    }
                                }
                            }

                            // These overall totals cover every type, including ids that map to no
                            // group.
                            totalAmbCases += mtSank[j];
                            sumAmb += mtSum[j];
                            totalStat += mtCases[j];
                            sumStat += mtSankSum[j];
                            // allowSank is set to mtCases[0], the billed count of the first MTypes
                            // row, whichever type this iteration handles. It stands for group 1's
                            // count in markers [5] and [21].
                            allowSank = mtCases[0];
                            // Each type's billed and sanctioned figures are added to its group, the table that zz names.
                            switch (zz)
                            {
                                // Group 1 adds no case count here; allowSank takes its place.
                                case 1: sum1 += mtSum[j]; sankCount1 += mtSank[j]; sankSum1 += mtSankSum[j]; break;
                                case 2: count2 += mtCases[j]; sum2 += mtSum[j]; sankCount2 += mtSank[j]; sankSum2 += mtSankSum[j]; break;
                                case 3: count3 += mtCases[j]; sum3 += mtSum[j]; sankCount3 += mtSank[j]; sankSum3 += mtSankSum[j]; break;
                                case 4: count4 += mtCases[j]; sum4 += mtSum[j]; sankCount4 += mtSank[j]; sankSum4 += mtSankSum[j]; break;
                                case 5: count5 += mtCases[j]; sum5 += mtSum[j]; sankCount5 += mtSank[j]; sankSum5 += mtSankSum[j]; break;
                                case 6: count6 += mtCases[j]; sum6 += mtSum[j]; sankCount6 += mtSank[j]; sankSum6 += mtSankSum[j]; break;
                                case 7: count7 += mtCases[j]; sum7 += mtSum[j]; sankCount7 += mtSank[j]; sankSum7 += mtSankSum[j]; break;
                            }
                        }
                    }

                    string[] errorNames = new string[current.Acts[0].Expertises.Count];
                    int[] errorCount = new int[current.Acts[0].Expertises.Count];

                    // Each call searches the first section for one bracketed marker and passes its
                    // value as the tenth argument, ReplaceWith. Every other Find.Execute argument
                    // is left Missing. Read as literal text, the closing bracket keeps [1] from
                    // matching inside [10] to [19].
                    firstSection.Range.Find.Execute("[0]", missing, missing, missing, missing, missing, missing, missing, missing, current.Acts[0].Period, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[1]", missing, missing, missing, missing, missing, missing, missing, missing, current.Acts[0].MedOrg.ShortName, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[2]", missing, missing, missing, missing, missing, missing, missing, missing, current.Acts[0].OwnerName, missing, missing, missing, missing, missing);
                    // [3] to [5] take the billed case total, the billed sum total and allowSank.
                    // [6] to [18] then give group 1's sum, followed by the count and sum of each
                    // group from 2 to 7.
                    firstSection.Range.Find.Execute("[3]", missing, missing, missing, missing, missing, missing, missing, missing, totalStat, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[4]", missing, missing, missing, missing, missing, missing, missing, missing, sumAmb, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[5]", missing, missing, missing, missing, missing, missing, missing, missing, allowSank, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[6]", missing, missing, missing, missing, missing, missing, missing, missing, sum1, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[7]", missing, missing, missing, missing, missing, missing, missing, missing, count2, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[8]", missing, missing, missing, missing, missing, missing, missing, missing, sum2, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[9]", missing, missing, missing, missing, missing, missing, missing, missing, count3, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[10]", missing, missing, missing, missing, missing, missing, missing, missing, sum3, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[11]", missing, missing, missing, missing, missing, missing, missing, missing, count4, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[12]", missing, missing, missing, missing, missing, missing, missing, missing, sum4, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[13]", missing, missing, missing, missing, missing, missing, missing, missing, count5, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[14]", missing, missing, missing, missing, missing, missing, missing, missing, sum5, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[15]", missing, missing, missing, missing, missing, missing, missing, missing, count6, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[16]", missing, missing, missing, missing, missing, missing, missing, missing, sum6, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[17]", missing, missing, missing, missing, missing, missing, missing, missing, count7, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[18]", missing, missing, missing, missing, missing, missing, missing, missing, sum7, missing, missing, missing, missing, missing);
                    // [19] to [34] are billed minus sanctioned figures: the totals first, then
                    // group 1 through allowSank and sum1, then each group's count and sum. For
                    // example, 120 billed and 15 sanctioned cases give 105.
                    firstSection.Range.Find.Execute("[19]", missing, missing, missing, missing, missing, missing, missing, missing, totalStat - totalAmbCases, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[20]", missing, missing, missing, missing, missing, missing, missing, missing, sumAmb - sumStat, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[21]", missing, missing, missing, missing, missing, missing, missing, missing, allowSank - sankCount1, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[22]", missing, missing, missing, missing, missing, missing, missing, missing, sum1 - sankSum1, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[23]", missing, missing, missing, missing, missing, missing, missing, missing, count2 - sankCount2, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[24]", missing, missing, missing, missing, missing, missing, missing, missing, sum2 - sankSum2, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[25]", missing, missing, missing, missing, missing, missing, missing, missing, count3 - sankCount3, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[26]", missing, missing, missing, missing, missing, missing, missing, missing, sum3 - sankSum3, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[27]", missing, missing, missing, missing, missing, missing, missing, missing, count4 - sankCount4, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[28]", missing, missing, missing, missing, missing, missing, missing, missing, sum4 - sankSum4, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[29]", missing, missing, missing, missing, missing, missing, missing, missing, count5 - sankCount5, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[30]", missing, missing, missing, missing, missing, missing, missing, missing, sum5 - sankSum5, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[31]", missing, missing, missing, missing, missing, missing, missing, missing, count6 - sankCount6, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[32]", missing, missing, missing, missing, missing, missing, missing, missing, sum6 - sankSum6, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[33]", missing, missing, missing, missing, missing, missing, missing, missing, count7 - sankCount7, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[34]", missing, missing, missing, missing, missing, missing, missing, missing, sum7 - sankSum7, missing, missing, missing, missing, missing);
                    // [35] to [42] are the sanctioned case counts, first overall and then for
                    // groups 1 to 7.
                    firstSection.Range.Find.Execute("[35]", missing, missing, missing, missing, missing, missing, missing, missing, totalAmbCases, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[36]", missing, missing, missing, missing, missing, missing, missing, missing, sankCount1, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[37]", missing, missing, missing, missing, missing, missing, missing, missing, sankCount2, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[38]", missing, missing, missing, missing, missing, missing, missing, missing, sankCount3, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[39]", missing, missing, missing, missing, missing, missing, missing, missing, sankCount4, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[40]", missing, missing, missing, missing, missing, missing, missing, missing, sankCount5, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[41]", missing, missing, missing, missing, missing, missing, missing, missing, sankCount6, missing, missing, missing, missing, missing);
                    firstSection.Range.Find.Execute("[42]", missing, missing, missing, missing, missing, missing, missing, missing, sankCount7, missing, missing, missing, missing, missing);
                }
            }
            catch (Exception ex)
            {
                // The document is closed without saving only if it was created. Word is then quit
                // so no hidden instance remains, and the exception is rethrown to the caller.
                if (wordBook != null)
                    wordBook.Close(ref readOnly, ref missing, ref missing);
                excel.Quit(ref missing, ref missing, ref missing);
                wordBook = null;
                excel = null;
                throw ex;
            }

            // Reached only when no exception escaped. The filled document stays open and unsaved
            // in the now visible Word window.
            excel.Visible = true;
        }

    }

    
}
