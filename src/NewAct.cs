/*
 * Builds a new Act in a WPF dialog and hands it back through the public Act field, with
 * DialogResult set to true. The act is built from the organisation, period and company chosen on
 * the main window. Double-clicking a report row either collects matching unassigned case ids and
 * report years from the sank table (SelForNewAct) or copies an existing act (dataGrid2). The
 * public New_Act builds a fully detailed act from the get_info_schet and get_info_sluch stored
 * procedures, choosing one of four database workers by medical type. The two buttons build
 * single-case zero acts, and the second one also inserts its hand-entered case into nPresentRep
 * and sank. Every path reads the "company" config value, and all but the dataGrid2 copy depend on
 * the organisation selected in the main window's listBox1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dapper;
using DbFramework;

using FirebirdSql.Data.FirebirdClient;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для NewAct.xaml
    /// </summary>
    public partial class NewAct : Window
    {
        /// <summary>
        /// The act built by whichever path succeeds. It is assigned just before DialogResult is set
        /// to true, so a caller that gets true from ShowDialog finds it filled. Paths that fail or
        /// return early leave it as it was.
        /// </summary>
        public Act Act;
        /// <summary>
        /// Case ids of the selected report row, ordered by report year. SelForNewAct replaces this
        /// 100-element starting array with one sized exactly to its count query. After that call,
        /// Length equals the number of rows the count query found.
        /// </summary>
        public int[] idcase = new int[100];
        /// <summary>
        /// Parallel to idcase: yearRep[k] is YEAR(DATE_REPORT) for idcase[k], and both are filled
        /// by the same reader loop.
        /// </summary>
        public int[] yearRep = new int[100];
        /// <summary>
        /// y1 is the report year of the first row read, which is the earliest because the rows are
        /// ordered by year. y2 is the year of the last row whose year differs from y1. When all
        /// rows share one year, y2 is set to y1 if it is still 0.
        /// </summary>
        public int y1, y2;


        public NewAct()
        {
            // InitializeComponent creates the XAML-defined grids and buttons, and every handler
            // below reads those controls.
            InitializeComponent();
        }

        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The three report grids share one path: a double-click on any of them passes that
            // grid to SelForNewAct, which reads its SelectedItem.
            SelForNewAct(dataGrid1);
        }

        private void dataGrid3_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelForNewAct(dataGrid3);
        }

        private void dataGrid4_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelForNewAct(dataGrid4);
        }

        /// <summary>
        /// Builds an act header for the double-clicked RegView row and collects the matching sank
        /// cases that have no act yet (ID_AKT is null) into idcase, yearRep, y1 and y2. The count
        /// query and the fill query run on one command with the same parameters; only CommandText
        /// changes between them. The act's report id, sum and count stay 0 on this path. When the
        /// selection is not a RegView, nothing happens and the dialog stays open.
        /// </summary>
        public void SelForNewAct(DataGrid dg)
        {
            try
            {
                // The period and organisation come from the main window. This needs
                // App.Current.MainWindow to be a MainWindow with an LPUView selected in listBox1;
                // otherwise a cast or a later member access throws, and the catch shows the
                // message.
                MainWindow w = (MainWindow)(App.Current.MainWindow);
                RegView v = dg.SelectedItem as RegView;

                // The "company" setting is parsed as an integer. Only the value 45 selects S_IST 2
                // below; every other value selects 1. A non-numeric setting throws into the catch.
                int selComOwner = Convert.ToInt32(App.Current.config["company"]);
                int select_nca = 0;

                if (selComOwner == 45)
                {
                    select_nca = 2;//для рсмо
                }
                else
                {
                    select_nca = 1;//для стак и поликл
                }

                if (v != null)
                {
                    LPUView lpu = (LPUView)w.listBox1.SelectedItem;

                    // Maps expid to the S_TIP filter: 0–2 give 2, 3–5 give 3, and 6 or 7 give 1.
                    // Any other value, negatives included, leaves 0, which is still sent as
                    // @s_tip. Example: expid 4 passes only the second test, so sel_uslok is 3.
                    int sel_uslok = 0;
                    if (v.expid >= 0 && v.expid <= 2) { sel_uslok = 2; }
                    if (v.expid >= 3 && v.expid <= 5) { sel_uslok = 3; }
                    if (v.expid == 6 || v.expid == 7) { sel_uslok = 1; }

                    // These three stay zero on this path because get_info_schet is not called
                    // here; they reach the act as IdReport, FullSumReport and FullCountReport.
                    decimal sumv = 0;
                    int idr = 0;
                    int recordcount = 0;

                    #region Генерируем Act
                    // Month and MonthEnd are combo-box indexes plus one, so index 0 is month 1 and
                    // no selection gives 0. Both years come from the selected organisation's
                    // DateV, and ActNumber starts empty.
                    Act act = new Act()
                    {
                        Month = (short)(w.comboBox3.SelectedIndex + 1),
                        Year = (short)lpu.DateV.Year,
                        MonthEnd = (short)(w.MonthEnd.SelectedIndex + 1),
                        YearEnd = (short)lpu.DateV.YearEnd,

                        MedOrg = lpu.MO,
                        ExpTypeId = v.expid,
                        MTypeId = v.mid,
                        ActNumber = "",
                        OwnerId = Convert.ToInt32(App.Current.config["company"])
                    };
                    act.DateStartExp = DateTime.Now;
                    // Each of these picks the first entry of a list held by the new Act. First
                    // throws InvalidOperationException on an empty list; the outer catch shows
                    // that, and no act is returned.
                    act.Expert = act.Experts.First();
                    act.Reason = act.Reasons.First();
                    act.MedDoc = act.MedDocs.First();
                    act.Economist = act.Economists.First();
                    act.Director = act.Directors.First();
                    act.IdReport = idr;
                    act.FullSumReport = sumv;
                    act.FullCountReport = recordcount;

                    // Every path that fills an act from report or user data sets MedDocId to 5;
                    // the copy made in dataGrid2_MouseDoubleClick does not set it.
                    act.MedDocId = 5;
                    #endregion

                    using (var dbw = new DbWorker(sank.Current))
                    {
                        // The period start is built as the text "01-month-year" and parsed with
                        // the current culture; Month 3 and Year 2016 give "01-3-2016". The end
                        // uses the day returned by Utils.getLastDayOfMonth for MonthEnd and
                        // YearEnd. DATE_REPORT must fall between the two, both ends included.
                        DateTime dateS = Convert.ToDateTime("01-" + act.Month + "-" + act.Year);
                        string lastDay = Convert.ToString(Utils.getLastDayOfMonth(act.YearEnd, act.MonthEnd));
                        DateTime dateE = Convert.ToDateTime(lastDay + "-" + act.MonthEnd + "-" + act.YearEnd);

                        // @nca filters Sanctions.type. It becomes 2 only when mid is 4 and the
                        // current clock year is 2015, because act.DateStartExp was just set to
                        // DateTime.Now; otherwise it is 1. The report period plays no part in this
                        // choice.
                        int nca = 1;
                        if (v.mid == 4)
                        {
                            if (act.DateStartExp.Year == 2015)
                            {
                                nca = 2;
                            }
                        }

                        // One command carries all nine parameters for both queries, so both query
                        // texts must use the same parameter names. @dateExp, the current time,
                        // must fall inside the sanction's DSsank–DEsank window, which is
                        // open-ended when DEsank is null.
                        DbCommand selCmdMek = dbw.CreateCommand();
                        AddParameter(selCmdMek, "@dateS", dateS);
                        AddParameter(selCmdMek, "@dateE", dateE);
                        AddParameter(selCmdMek, "@mcod", lpu.MO.Code);
                        AddParameter(selCmdMek, "@nca", nca);
                        AddParameter(selCmdMek, "@s_ist", select_nca);
                        AddParameter(selCmdMek, "@usl_ok", v.mid);
                        AddParameter(selCmdMek, "@s_tip", sel_uslok);
                        AddParameter(selCmdMek, "@dateExp", act.DateStartExp);
                        AddParameter(selCmdMek, "@paramgroup", v.paramgroup);

                        #region кол-во
                        // For expid 6 the count joins back to sank and keeps only the row with the
                        // highest sum per case, ties going to the lowest code; other types count
                        // grouped cases directly.
                        if (v.expid == 6)
                        {
                            selCmdMek.CommandText = "\r\n                        SELECT count(*)" +
                            "\r\n                            from(" +
                            "\r\n                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode" +
                            "\r\n                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod" +
                            "\r\n                                    where DATE_REPORT >=@dateS and DATE_REPORT<=@dateE and MCOD=@mcod and type=@nca and (@dateExp>=DSsank and (@dateExp<=DEsank or DEsank is null)) and ID_AKT is null and S_IST=@s_ist and USL_OK=@usl_ok and S_TIP=@s_tip and PARAM_GROUP=@paramgroup" +
                            "\r\n                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod" +
                            "\r\n                            where S_SUM=ms and type=@nca and (@dateExp>=DSsank and (@dateExp<=DEsank or DEsank is null)) and S_TIP=@s_tip  and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms and s2.S_TIP=@s_tip)";
                        }
                        else
                        {
                            // For types other than 6, each distinct combination of IDCASE,
                            // sanction Code, sanction Id and report year counts once. So a case
                            // with sanctions under two different codes counts twice.
                            selCmdMek.CommandText = "\r\n                        SELECT count(*)" +
                            "\r\n                            from(" +
                            "\r\n                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode" +
                            "\r\n                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod" +
                            "\r\n                                    where DATE_REPORT >=@dateS and DATE_REPORT<=@dateE and MCOD=@mcod and type=@nca and (@dateExp>=DSsank and (@dateExp<=DEsank or DEsank is null)) and ID_AKT is null and S_IST=@s_ist and USL_OK=@usl_ok and S_TIP=@s_tip and PARAM_GROUP=@paramgroup" +
                            "\r\n                                    group by IDCASE,Code,Id,YEAR(DATE_REPORT)) as qqq ";
                        }
                        // The timeout is raised to 120 seconds for the grouped queries. The
                        // setting stays on the command, and it is set again before the fill query.
                        selCmdMek.CommandTimeout = 120;

                        // cnt sizes idcase and yearRep exactly, so the fill query must return no
                        // more rows than this count. A count of 0 gives empty arrays, and the
                        // reader loop below then stores nothing.
                        int cnt = Convert.ToInt32(selCmdMek.ExecuteScalar());
                        this.idcase = new int[cnt];
                        this.yearRep = new int[cnt];
                        #endregion

                        #region заполнение
                        if (v.expid == 6)
                        {
                            // For expid 6, the fill repeats the count's per-case choice: highest
                            // sum, with ties going to the lowest code. It returns case id,
                            // sanction code, sanction id and report year, ordered by year so the
                            // loop meets the years in ascending order.
                            selCmdMek.CommandText = "\r\n                        SELECT qqq.IDCASE,Sanctions.Code,Sanctions.Id,YEAR(DATE_REPORT) yearRep" +
                            "\r\n                            from(" +
                            "\r\n                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode" +
                            "\r\n                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod" +
                            "\r\n                                    where DATE_REPORT >=@dateS and DATE_REPORT<=@dateE and MCOD=@mcod and type=@nca and (@dateExp>=DSsank and (@dateExp<=DEsank or DEsank is null)) and ID_AKT is null and S_IST=@s_ist and USL_OK=@usl_ok and S_TIP=@s_tip and PARAM_GROUP=@paramgroup" +
                            "\r\n                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod" +
                            "\r\n                            where S_SUM=ms and type=@nca and (@dateExp>=DSsank and (@dateExp<=DEsank or DEsank is null)) and S_TIP=@s_tip  and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms and s2.S_TIP=@s_tip)" +
                            "\r\n                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id,YEAR(DATE_REPORT)" +
                            "\r\n                            order by YEAR(DATE_REPORT)";
                        }
                        else
                        {
                            // Grouping also by Code, Id and year can return more than one row per
                            // IDCASE; the count query above groups the same way.
                            selCmdMek.CommandText = "\r\n                        SELECT qqq.IDCASE,Code,Id,Y yearRep" +
                            "\r\n                            from(" +
                            "\r\n                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode,Code,Id,YEAR(DATE_REPORT)y" +
                            "\r\n                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod" +
                            "\r\n                                    where DATE_REPORT >=@dateS and DATE_REPORT<=@dateE and MCOD=@mcod and type=@nca and (@dateExp>=DSsank and (@dateExp<=DEsank or DEsank is null)) and ID_AKT is null and S_IST=@s_ist and USL_OK=@usl_ok and S_TIP=@s_tip and PARAM_GROUP=@paramgroup" +
                            "\r\n                                    group by IDCASE,Code,Id,YEAR(DATE_REPORT)) as qqq " +
                            "\r\n                            group by qqq.IDCASE,Code,Id,Y" +
                            "\r\n                            order by Y";
                        }
                        selCmdMek.CommandTimeout = 120;

                        // Column 0 (IDCASE) and column 3 (the report year) are stored at
                        // consecutive positions. Because rows come in year order, y1 is the first
                        // year read and y2 ends as the last year that differs from it. Example:
                        // years 2015, 2015 and 2016 give y1 2015 and y2 2016.
                        DbDataReader rdr1 = selCmdMek.ExecuteReader();
                        int i1 = 0;
                        while (rdr1.Read())
                        {
                            idcase[i1] = Convert.ToInt32(rdr1[0]);
                            yearRep[i1] = Convert.ToInt32(rdr1[3]);
                            if (i1 == 0) y1 = Convert.ToInt32(rdr1[3]);
                            if (y1 != Convert.ToInt32(rdr1[3])) y2 = Convert.ToInt32(rdr1[3]);
                            i1 += 1;
                        }
                        #endregion
                    }

                    // When no row's year differs from y1, y2 keeps the value it already had; if
                    // that is 0, it becomes y1, so a one-year selection gives y1 equal to y2.
                    if (y2 == 0) y2 = y1;

                    this.Act = act;

                    // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog
                    // then returns true. Act is assigned first so it is ready when the caller
                    // resumes.
                    this.DialogResult = true;
                }
            }
            catch (Exception excp)
            {
                // Shows the message from the deepest of up to two nested inner exceptions: the
                // inner exception's own inner one if present, else the inner one, else this
                // exception. Deeper nesting is not followed. The window stays open and Act is not
                // set.
                if (excp.InnerException != null)
                {
                    if (excp.InnerException.InnerException != null)
                    {
                        MessageBox.Show(excp.InnerException.InnerException.Message);
                    }
                    else
                    {
                        MessageBox.Show(excp.InnerException.Message);
                    }
                }
                else
                {
                    MessageBox.Show(excp.Message);
                }
            }

        }



        /// <summary>
        /// Builds a detailed act for the RegView selected in dataGrid1, in four steps. First,
        /// get_info_schet gives the invoice's total sum, case count and report id. Then one
        /// Expertise is created per case from sank, one sanction is chosen per case, and
        /// get_info_sluch fills each case's details. is_pd reaches only the Firebird get_info_schet
        /// call. Failures inside the Firebird procedure calls show a message and return early;
        /// everything else falls to the outer catch.
        /// </summary>
        public void New_Act(int is_pd)
        {
            try
            {
                MainWindow w = (MainWindow)(App.Current.MainWindow);
                RegView v = this.dataGrid1.SelectedItem as RegView;

                int selComOwner = Convert.ToInt32(App.Current.config["company"]);
                int select_nca = 0;
                if (selComOwner == 45)
                {
                    select_nca = 2;//для рсмо
                }
                else
                {
                    select_nca = 1;//для стак и поликл
                }

                // neiz is the company number from config, sent unchanged as @smo to
                // get_info_schet.
                int neiz = selComOwner;

                if (v != null)
                {

                    LPUView lpu = (LPUView)w.listBox1.SelectedItem;

                    // Unlike SelForNewAct, only expid 6 maps to S_TIP 1 here, so expid 7 leaves
                    // sel_uslok at 0. The 0–2 and 3–5 ranges map to 2 and 3 as before.
                    int sel_uslok = 0;
                    if (v.expid >= 0 && v.expid <= 2) { sel_uslok = 2; }
                    if (v.expid >= 3 && v.expid <= 5) { sel_uslok = 3; }
                    if (v.expid == 6) { sel_uslok = 1; }

                    decimal sumv = 0;
                    int recordcount = 0;
                    int idr = 0;
                    string polis = "";
                    string nHistory = "";
                    string usl_ok = "";
                    string ccode = "";
                    DateTime dS = default(DateTime);
                    DateTime dE = default(DateTime);


                    // All four workers stay open for the whole method. They are disposed together
                    // when it leaves, whether it finishes normally, returns early or throws.
                    using (var pol = new DbWorker(PolDb.Current))
                    using (var stac = new DbWorker(StacDb.Current))
                    using (var amb = new DbWorker(AmbDbEx.Current))
                    using (var disp = new DbWorker(DispDb.Current))
                    {

                        SqlCommand selCmd_full = (SqlCommand)amb.CreateCommand();
                        SqlCommand selCmd_sl = (SqlCommand)amb.CreateCommand();
                        FbCommand selCmd_pol_amb_stac = (FbCommand)disp.CreateCommand();
                        FbCommand selCmd_pol_amb_stac_ = (FbCommand)disp.CreateCommand();
                        // Routing by mid: 4 uses the amb worker's SqlCommand objects. Otherwise, 3
                        // takes its Firebird pair from pol, 30 and 300–309 take it from disp, and
                        // every other value takes it from stac.
                        if (v.mid == 4)
                        {
                            selCmd_full = (SqlCommand)amb.CreateCommand();
                        }
                        else
                        {
                            if (v.mid == 3)
                            {
                                selCmd_pol_amb_stac = (FbCommand)pol.CreateCommand();
                                selCmd_pol_amb_stac_ = (FbCommand)pol.CreateCommand();
                            }
                            else
                            {
                                // Integer division makes mid / 10 equal 30 for 300 through 309;
                                // for example, 305 / 10 is 30. So those codes share the disp route
                                // with 30 itself.
                                if (v.mid == 30 || v.mid / 10 == 30)
                                {
                                    selCmd_pol_amb_stac = (FbCommand)disp.CreateCommand();
                                    selCmd_pol_amb_stac_ = (FbCommand)disp.CreateCommand();
                                }
                                else
                                {
                                    selCmd_pol_amb_stac = (FbCommand)stac.CreateCommand();
                                    selCmd_pol_amb_stac_ = (FbCommand)stac.CreateCommand();
                                }
                            }
                        }

                        #region полное сост счета
                        if (v.mid == 4)
                        {
                            //вызов хран. процедуры для стационара
                            selCmd_full.CommandText = "get_info_schet";
                            selCmd_full.CommandType = CommandType.StoredProcedure;
                            // The SQL Server procedure gets v.date_rep as both dates, so the call
                            // covers one report date. @is_pd is fixed at 0 here whatever New_Act
                            // received.
                            selCmd_full.Parameters.Add("@mcod", SqlDbType.Int).Value = lpu.MO.Code;
                            selCmd_full.Parameters.Add("@date_1", SqlDbType.Date).Value = v.date_rep;
                            selCmd_full.Parameters.Add("@date_2", SqlDbType.Date).Value = v.date_rep;
                            selCmd_full.Parameters.Add("@usl_ok", SqlDbType.Int).Value = v.mid;
                            selCmd_full.Parameters.Add("@smo", SqlDbType.Int).Value = neiz;
                            selCmd_full.Parameters.Add("@is_mek", SqlDbType.Int).Value = 0;
                            selCmd_full.Parameters.Add("@is_pd", SqlDbType.Int).Value = 0;
                            selCmd_full.Parameters.Add("@summav", SqlDbType.Money).Direction = ParameterDirection.Output;
                            selCmd_full.Parameters.Add("@sl_count", SqlDbType.Int).Direction = ParameterDirection.Output;
                            selCmd_full.Parameters.Add("@id_report", SqlDbType.Int).Direction = ParameterDirection.Output;
                            // Results come back in the three output parameters after
                            // ExecuteNonQuery. Convert.ToDecimal and Convert.ToInt32 throw
                            // InvalidCastException on DBNull, so a null output here ends in the
                            // outer catch, not in zero.
                            selCmd_full.ExecuteNonQuery();

                            //сумма
                            sumv = Convert.ToDecimal(selCmd_full.Parameters["@summav"].Value);
                            //кол-во
                            recordcount = Convert.ToInt32(selCmd_full.Parameters["@sl_count"].Value);
                            //id отчета
                            idr = Convert.ToInt32(selCmd_full.Parameters["@id_report"].Value);
                        }
                        else
                        {
                            selCmd_pol_amb_stac.CommandText = "get_info_schet";
                            selCmd_pol_amb_stac.CommandType = CommandType.StoredProcedure;
                            // The transaction is always begun on the stac connection. It is
                            // attached to the command only when the command was created from stac,
                            // that is for mid other than 3, 4, 30 and 300–309. Commit is called
                            // after the read in every case that reaches it.
                            FbTransaction fbt_full = (FbTransaction)stac.Connection.BeginTransaction();

                            if (v.mid != 3 && v.mid != 4 && v.mid != 30 && v.mid / 10 != 30)
                            {
                                selCmd_pol_amb_stac.Transaction = fbt_full;
                            }
                            //вызов хран. процедуры для других счетов из другой бд
                            selCmd_pol_amb_stac.Parameters.Add("@mcod", FbDbType.Integer).Value = lpu.MO.Code;
                            selCmd_pol_amb_stac.Parameters.Add("@date_1", FbDbType.Date).Value = v.date_rep;
                            selCmd_pol_amb_stac.Parameters.Add("@date_2", FbDbType.Date).Value = v.date_rep;
                            selCmd_pol_amb_stac.Parameters.Add("@usl_ok", FbDbType.Integer).Value = v.mid;
                            selCmd_pol_amb_stac.Parameters.Add("@smo", FbDbType.Integer).Value = neiz;
                            selCmd_pol_amb_stac.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                            // is_pd is the only caller-supplied value in this call; all other
                            // inputs come from the selected row, organisation and config.
                            selCmd_pol_amb_stac.Parameters.Add("@is_pd", FbDbType.Integer).Value = is_pd; //для определения условия формирования 0 - нет пд диагонозов, 1 - есть пд диагнозь
                            selCmd_pol_amb_stac.Parameters.Add("@summav", FbDbType.Decimal).Direction = ParameterDirection.Output;
                            selCmd_pol_amb_stac.Parameters.Add("@sl_count", FbDbType.Integer).Direction = ParameterDirection.Output;
                            selCmd_pol_amb_stac.Parameters.Add("@id_report", FbDbType.Integer).Direction = ParameterDirection.Output;
                            try
                            {
                                // The Firebird procedure returns its values as a result row:
                                // column 0 is the sum, 1 the case count and 2 the report id, and
                                // each DBNull becomes 0. If several rows come back, the last one
                                // wins; if none do, all three stay 0.
                                FbDataReader fbrdr = selCmd_pol_amb_stac.ExecuteReader();

                                while (fbrdr.Read())
                                {
                                    sumv = fbrdr[0] is DBNull ? 0 : Convert.ToDecimal(fbrdr[0]);
                                    recordcount = fbrdr[1] is DBNull ? 0 : Convert.ToInt32(fbrdr[1]);
                                    idr = fbrdr[2] is DBNull ? 0 : Convert.ToInt32(fbrdr[2]);
                                }

                                fbrdr.Close();

                                fbt_full.Commit();

                            }
                            catch (Exception e_full)
                            {
                                // Returning here skips Commit and leaves the dialog open without
                                // an act. The using blocks still dispose all four workers.
                                MessageBox.Show(e_full.Message);
                                return;
                            }
                        }


                        #endregion

                        int act_number = 0;
                        if (sel_uslok == 1)
                        {
                            using (var dbe = new DbWorker(sank.Current))
                            {
                                DbCommand selCmd = dbe.CreateCommand();
                                selCmd.CommandText = string.Format("select top 1 mekNumber from MEKnumbers order by mekNumber desc");
                                // The act number is the highest mekNumber in MEKnumbers plus one;
                                // 117 gives "118". On an empty table ExecuteScalar returns null,
                                // Convert.ToInt32 turns that into 0, and the number becomes 1.
                                // Nothing is written to MEKnumbers here.
                                act_number = Convert.ToInt32(selCmd.ExecuteScalar()) + 1;

                            }
                        }

                        // ActNumber is filled only for S_TIP 1; every other type gets an empty
                        // number, as in SelForNewAct.
                        Act act = new Act()
                        {
                            Month = (short)(w.comboBox3.SelectedIndex + 1),
                            Year = (short)lpu.DateV.Year,
                            MonthEnd = (short)(w.MonthEnd.SelectedIndex + 1),
                            YearEnd = (short)lpu.DateV.YearEnd,


                            MedOrg = lpu.MO,
                            ExpTypeId = v.expid,
                            MTypeId = v.mid,
                            ActNumber = (sel_uslok == 1) ? act_number.ToString() : "",
                            OwnerId = Convert.ToInt32(App.Current.config["company"])
                        };

                        act.DateStartExp = DateTime.Now;
                        act.Expert = act.Experts.First();
                        act.Reason = act.Reasons.First();
                        act.MedDoc = act.MedDocs.First();
                        act.Economist = act.Economists.First();
                        act.Director = act.Directors.First();
                        act.IdReport = idr;
                        act.FullSumReport = sumv;
                        act.FullCountReport = recordcount;
                        act.MedDocId = 5;//от чьего имени пришел счет, для экспертов не важенго поставил по умолчанию 5

                        // These parallel arrays hold, position by position, the case id, sanction
                        // id and sanction code from the selection query. Their length v.Count is
                        // also the loop bound below, so that query must return no more than
                        // v.Count rows.
                        int[] rar_idcase = new int[v.Count];
                        int[] rar_san_id = new int[v.Count];
                        string[] rar_ccode = new string[v.Count];

                        // Returns one row per DATE_REPORT and IDCASE, with fp_tp as the summed
                        // S_SUM, Id as IDCASE and both dates as DATE_REPORT. It filters by the
                        // report id from get_info_schet and by year and month; the year comes from
                        // cmbYear's text, not from DateV. The loop below overwrites these event
                        // fields, so this query mainly fixes how many expertises there are.
                        string sqlselEx = "SELECT 'PolicyNumber','DocNumber',DATE_REPORT StartDate,DATE_REPORT EndDate,sum(S_SUM) fp_tp,0,IDCASE Id" +
                            "\r\n                        FROM sank" +
                            "\r\n                        where YEAR(DATE_REPORT)=@year and MONTH(DATE_REPORT)=@month and MCOD=@mcod and ID_REPORT=@idr  and ID_AKT is null and S_IST=@s_ist and USL_OK=@usl_ok and S_TIP=@s_tip" +
                            "\r\n                        group by DATE_REPORT ,IDCASE";




                        using (var dbw1 = new DbWorker(sank.Current))
                        {
                            // Dapper maps each row to an Event by column name, and each Event
                            // becomes an Expertise linked back to this act. Sanction is
                            // Sanctions[2] for medical type 4 and Sanctions[1] otherwise;
                            // SanctionId is set per case later. ToList runs the query while this
                            // worker's connection is still open.
                            act.Expertises = dbw1.Connection.Query<Event>(sqlselEx, new
                                                            {
                                                                month = w.comboBox3.SelectedIndex + 1,
                                                                year = w.cmbYear.Text,
                                                                mcod = lpu.MO.Code,
                                                                idr = idr,
                                                                s_ist = select_nca,
                                                                usl_ok = v.mid,
                                                                s_tip = sel_uslok
                                                            })
                                                            .Select(ev =>
                                                                new Expertise()
                                                                {
                                                                    Sanction = (act.MTypeId == 4) ? ActsDb.Current.Sanctions[2] : ActsDb.Current.Sanctions[1],
                                                                    UseFine = false,
                                                                    ForeignId = ev.Id,
                                                                    Act = act,
                                                                    Event = ev
                                                                })
                                                            .ToList();
                        }


                        using (var dbw1 = new DbWorker(sank.Current))
                        {
                            // Same @nca rule as in SelForNewAct: 2 only for mid 4 while the clock
                            // year is 2015, otherwise 1.
                            int nca = 1;
                            if (v.mid == 4)
                            {
                                if (act.DateStartExp.Year == 2015)
                                {
                                    nca = 2;
                                }
                            }

                            var selDel = dbw1.CreateCommand();

                            // Chooses one sanction per case. Among a case's rows with the highest
                            // S_SUM, it keeps the one with the lowest S_CODE, then returns IDCASE
                            // with that sanction's Code and Id. The filters are those of the
                            // expertise query plus the sanction type and validity-window
                            // conditions.
                            selDel.CommandText = "\r\n                        SELECT qqq.IDCASE,Sanctions.Code,Sanctions.Id" +
                            "\r\n                            from(" +
                            "\r\n                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode" +
                            "\r\n                                    FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod" +
                            "\r\n                                    where YEAR(DATE_REPORT)=@year and MONTH(DATE_REPORT)=@month and MCOD=@mcod and ID_REPORT=@idr and type=@nca and (@dateExp>=DSsank and (@dateExp<=DEsank or DEsank is null)) and ID_AKT is null and S_IST=@s_ist and USL_OK=@usl_ok and S_TIP=@s_tip" +
                            "\r\n                                    group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod" +
                            "\r\n                            where S_SUM=ms and type=@nca and (@dateExp>=DSsank and (@dateExp<=DEsank or DEsank is null)) and S_TIP=@s_tip  and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms and s2.S_TIP=@s_tip)" +
                            "\r\n                            group by qqq.IDCASE,Sanctions.Code,Sanctions.Id";
                            AddParameter(selDel, "@month", w.comboBox3.SelectedIndex + 1);
                            AddParameter(selDel, "@year", w.cmbYear.Text);
                            AddParameter(selDel, "@mcod", lpu.MO.Code);
                            AddParameter(selDel, "@idr", idr);
                            AddParameter(selDel, "@nca", nca);
                            AddParameter(selDel, "@s_ist", select_nca);
                            AddParameter(selDel, "@usl_ok", v.mid);
                            AddParameter(selDel, "@s_tip", sel_uslok);
                            AddParameter(selDel, "@dateExp", act.DateStartExp);

                            // Rows are stored in the order they arrive, and the loop later pairs
                            // them with the expertises by position only. Each expertise's Event.Id
                            // and Id are then overwritten with rar_idcase at the same index.
                            DbDataReader rdr = selDel.ExecuteReader();
                            int i1 = 0;
                            while (rdr.Read())
                            {
                                rar_idcase[i1] = Convert.ToInt32(rdr[0]);
                                rar_ccode[i1] = Convert.ToString(rdr[1]);
                                rar_san_id[i1] = Convert.ToInt32(rdr[2]);
                                i1 += 1;
                            }
                        }

                        #region детализация 



                        // Parameters are declared once, before the loop. The loop only sets their
                        // values and directions, so the same command object runs once per case.
                        if (v.mid == 4)
                        {
                            //вызов хран. процедуры для стационара


                            selCmd_sl.CommandText = "get_info_sluch";
                            selCmd_sl.CommandType = CommandType.StoredProcedure;
                            // The SQL Server @nHistory is Int, while the Firebird one is VarChar;
                            // either way the value is read back with Convert.ToString.
                            selCmd_sl.Parameters.Add("@id_report", SqlDbType.Int);
                            selCmd_sl.Parameters.Add("@idcase", SqlDbType.Int);
                            selCmd_sl.Parameters.Add("@sumv", SqlDbType.Money);
                            selCmd_sl.Parameters.Add("@polis", SqlDbType.VarChar);
                            selCmd_sl.Parameters.Add("@nHistory", SqlDbType.Int);
                            selCmd_sl.Parameters.Add("@date_1", SqlDbType.DateTime);
                            selCmd_sl.Parameters.Add("@date_2", SqlDbType.DateTime);
                            selCmd_sl.Parameters.Add("@dr", SqlDbType.DateTime);
                            selCmd_sl.Parameters.Add("@ds", SqlDbType.VarChar);
                            selCmd_sl.Parameters.Add("@usl_ok", SqlDbType.VarChar);
                            
                        }
                        else
                        {
                            selCmd_pol_amb_stac_.CommandText = "get_info_sluch";
                            selCmd_pol_amb_stac_.CommandType = CommandType.StoredProcedure;

                            selCmd_pol_amb_stac_.Parameters.Add("@id_report", FbDbType.Integer);
                            selCmd_pol_amb_stac_.Parameters.Add("@idcase", FbDbType.Integer);
                            selCmd_pol_amb_stac_.Parameters.Add("@sumv", FbDbType.Decimal);
                            selCmd_pol_amb_stac_.Parameters.Add("@polis", FbDbType.VarChar);
                            selCmd_pol_amb_stac_.Parameters.Add("@nHistory", FbDbType.VarChar);
                            selCmd_pol_amb_stac_.Parameters.Add("@date_1", FbDbType.Date);
                            selCmd_pol_amb_stac_.Parameters.Add("@date_2", FbDbType.Date);
                            selCmd_pol_amb_stac_.Parameters.Add("@dr", FbDbType.Date);
                            selCmd_pol_amb_stac_.Parameters.Add("@ds", FbDbType.VarChar);
                            selCmd_pol_amb_stac_.Parameters.Add("@usl_ok", FbDbType.VarChar);
                            
                        }
                        #endregion


                        // The loop bound is v.Count, so act.Expertises must hold at least v.Count
                        // entries for ElementAt(i) to succeed; a shorter list throws
                        // ArgumentOutOfRangeException into the outer catch.
                        for (int i = 0; i < v.Count; i++)
                        {
                            #region детализация 
                            if (v.mid == 4)
                            {

                                selCmd_sl.Parameters["@id_report"].Value = idr;
                                selCmd_sl.Parameters["@idcase"].Value = rar_idcase[i];
                                // Directions and sizes are set again on each pass, though they do
                                // not change. Variable-length output strings need a Size; it caps
                                // polis and ds at 30 characters and usl_ok at 50.
                                selCmd_sl.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                selCmd_sl.Parameters["@polis"].Direction = ParameterDirection.Output;
                                selCmd_sl.Parameters["@polis"].Size = 30;
                                selCmd_sl.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                selCmd_sl.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                selCmd_sl.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                selCmd_sl.Parameters["@dr"].Direction = ParameterDirection.Output;
                                selCmd_sl.Parameters["@ds"].Direction = ParameterDirection.Output;
                                selCmd_sl.Parameters["@ds"].Size = 30;
                                selCmd_sl.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                selCmd_sl.Parameters["@usl_ok"].Size = 50;
                                selCmd_sl.ExecuteNonQuery();



                                // A DBNull sum or date makes the Convert call throw into the outer
                                // catch. polis, nHistory, ds and usl_ok go through
                                // Convert.ToString, which turns DBNull into an empty string.
                                sumv = Convert.ToDecimal(selCmd_sl.Parameters["@sumv"].Value);
                                polis = Convert.ToString(selCmd_sl.Parameters["@polis"].Value);
                                nHistory = Convert.ToString(selCmd_sl.Parameters["@nHistory"].Value);
                                dS = Convert.ToDateTime(selCmd_sl.Parameters["@date_1"].Value);
                                dE = Convert.ToDateTime(selCmd_sl.Parameters["@date_2"].Value);
                                ccode = Convert.ToString(selCmd_sl.Parameters["@ds"].Value);
                                usl_ok = Convert.ToString(selCmd_sl.Parameters["@usl_ok"].Value);

                            }
                            else
                            {
                                selCmd_pol_amb_stac_.CommandText = "get_info_sluch";
                                selCmd_pol_amb_stac_.CommandType = CommandType.StoredProcedure;
                                // A new transaction on the stac connection is begun for each case
                                // and committed after that case's read. As with get_info_schet, it
                                // is attached only when the command belongs to stac.
                                FbTransaction fbt_sluch = (FbTransaction)stac.Connection.BeginTransaction();

                                if (v.mid != 3 && v.mid != 4 && v.mid != 30 && v.mid / 10 != 30)
                                {
                                    selCmd_pol_amb_stac_.Transaction = fbt_sluch;
                                }

                                // Only @id_report and @idcase are inputs; the same report id from
                                // get_info_schet is sent for every case.
                                selCmd_pol_amb_stac_.Parameters["@id_report"].Value = idr;
                                selCmd_pol_amb_stac_.Parameters["@idcase"].Value = rar_idcase[i];
                                selCmd_pol_amb_stac_.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                selCmd_pol_amb_stac_.Parameters["@polis"].Direction = ParameterDirection.Output;
                                selCmd_pol_amb_stac_.Parameters["@polis"].Size = 30;
                                selCmd_pol_amb_stac_.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                selCmd_pol_amb_stac_.Parameters["@nHistory"].Size = 50;
                                selCmd_pol_amb_stac_.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                selCmd_pol_amb_stac_.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                selCmd_pol_amb_stac_.Parameters["@dr"].Direction = ParameterDirection.Output;
                                selCmd_pol_amb_stac_.Parameters["@ds"].Direction = ParameterDirection.Output;
                                selCmd_pol_amb_stac_.Parameters["@ds"].Size = 30;
                                selCmd_pol_amb_stac_.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                selCmd_pol_amb_stac_.Parameters["@usl_ok"].Size = 50;


                                try
                                {
                                    // Columns 0 to 6 are sum, policy, history number, start date,
                                    // end date, diagnosis code and care type. Only the sum is
                                    // guarded against DBNull; a null date makes Convert.ToDateTime
                                    // throw into the catch below. The variables are declared
                                    // outside the loop, so a case whose call returns no row keeps
                                    // the previous case's values.
                                    FbDataReader fbrdr = selCmd_pol_amb_stac_.ExecuteReader();

                                    while (fbrdr.Read())
                                    {
                                        sumv = fbrdr[0] is DBNull ? 0 : Convert.ToDecimal(fbrdr[0]);
                                        polis = Convert.ToString(fbrdr[1]);
                                        nHistory = Convert.ToString(fbrdr[2]);
                                        dS = Convert.ToDateTime(fbrdr[3]);
                                        dE = Convert.ToDateTime(fbrdr[4]);
                                        ccode = Convert.ToString(fbrdr[5]);
                                        usl_ok = Convert.ToString(fbrdr[6]);

                                    }

                                    fbrdr.Close();
                                    fbt_sluch.Commit();

                                }
                                catch (Exception e_sluch)
                                {
                                    // Returning here drops the act under construction: no dialog
                                    // result is set, and the details already filled in stay only
                                    // on this local object.
                                    MessageBox.Show(e_sluch.Message);
                                    return;
                                }
                            }

                            #endregion


                            // Expertise i receives the values from call i, so the order of
                            // rar_idcase decides which details land on which expertise.
                            act.Expertises.ElementAt(i).Event.DocNumber = nHistory;


                            act.Expertises.ElementAt(i).Event.EndDate = dE;
                            act.Expertises.ElementAt(i).Event.StartDate = dS;
                            act.Expertises.ElementAt(i).Event.RepStartDate = dS;

                            act.Expertises.ElementAt(i).Event.fp_tp = sumv;

                            // rar_idcase[i] becomes both the Event id and the expertise Id, so it
                            // replaces whatever Id the expertise query mapped from IDCASE.
                            act.Expertises.ElementAt(i).Event.Id = rar_idcase[i];
                            act.Expertises.ElementAt(i).Event.PolicyNumber = polis;

                            act.Expertises.ElementAt(i).Event.Diag = ccode;
                            act.Expertises.ElementAt(i).Event.Usl_ok = usl_ok;
                            act.Expertises.ElementAt(i).Id = rar_idcase[i];//твой случай для вставки
                            act.Expertises.ElementAt(i).SanctionId = rar_san_id[i];//id санкции

                            // The diagnosis and doctor text fields start blank, with DopDiag a
                            // single space.
                            act.Expertises.ElementAt(i).OsnDiag = "";
                            act.Expertises.ElementAt(i).DopDiag = " ";
                            act.Expertises.ElementAt(i).Doctor = "";

                            // These dates are reset to today's date on every pass. After the loop,
                            // DateStartExp no longer holds the time of day that the selection
                            // query used as @dateExp.
                            act.DateStarts = DateTime.Now.Date;
                            act.DateStartExp = act.DateStarts;
                            act.DateEndExp = act.DateStarts;
                            // Each expertise gets the first entry of the act's Diags; First throws
                            // on an empty list.
                            act.Expertises.ElementAt(i).Diags = act.Diags.First();

                        }

                        this.Act = act;

                        this.DialogResult = true;

                    }
                }

            }
            catch (Exception excp)
            {
                if (excp.InnerException != null)
                {
                    if (excp.InnerException.InnerException != null)
                    {
                        MessageBox.Show(excp.InnerException.InnerException.Message);
                    }
                    else
                    {
                        MessageBox.Show(excp.InnerException.Message);
                    }
                }
                else
                {
                    MessageBox.Show(excp.Message);
                }
            }

        }

        /// <summary>
        /// Makes a new act from the Act selected in dataGrid2. It copies the period, organisation
        /// and medical type, and sets the fixed ActNumber "123". ExpTypeId below 2 becomes 2, and
        /// any other value becomes 5: 1 gives 2, while 2 and 3 give 5. There is no try/catch here,
        /// so an exception leaves the handler.
        /// </summary>
        private void dataGrid2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MainWindow w = (MainWindow)(App.Current.MainWindow);

            Act undo = this.dataGrid2.SelectedItem as Act;
            if (undo != null)
            {
                

                Act nact = new Act()
                {
                    Month = undo.Month,
                    Year = undo.Year,
                    MonthEnd = undo.MonthEnd,
                    YearEnd = undo.YearEnd,
                    MedOrg = undo.MedOrg,
                    ExpTypeId = undo.ExpTypeId < 2 ? 2 : 5,
                    MTypeId = undo.MTypeId,
                    ActNumber = "123",
                    OwnerId = Convert.ToInt32(App.Current.config["company"])
                };
                nact.Expert = nact.Experts.First();
                nact.Reason = nact.Reasons.First();
                // This is a new List over the same Expertise objects, which are reference types
                // because the foreach below assigns to their members. Setting SanctionId to 1
                // therefore also changes them as seen through the selected act.
                nact.Expertises = new List<Expertise>(undo.Expertises);

                foreach (Expertise item in nact.Expertises)
                {
                    item.SanctionId = 1;
                }

                // The new act is passed to the static Act.LoadEvents as a one-element array before
                // it is handed back.
                Act.LoadEvents(new Act[] { nact });



                this.Act = nact;
                this.DialogResult = true;
            }

        }

        /// <summary>
        /// Builds a zero act with one blank expertise for a care type chosen in the Usl_ok dialog.
        /// It fetches only the invoice totals from get_info_schet and takes a single sank row as
        /// the event template. If the choice is cancelled, uslok_code stays 0 and nothing is built.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int uslok_code = 0;
            string uslok_name = "";

            MainWindow w = (MainWindow)(App.Current.MainWindow);
            LPUView lpu = (LPUView)w.listBox1.SelectedItem;


            int currCompany = Convert.ToInt32(App.Current.config["company"]);
            int select_nca = 0;
            // nullOwner becomes the act's ExpTypeId. It is 6 by default and becomes 7 only when
            // company 45 answers No to the prompt below.
            int nullOwner = 6;
            if (currCompany == 45)
            {
                select_nca = 2;//для рсмо
            }
            else
            {
                select_nca = 1;//для стак и поликл
            }

            int nullpd = 0;
            int currCompanyNull = 45;
            // The period comes from DateV's own months, not from the combo boxes. The start is
            // "year-month-01", and the end is the last day of MonthEnd in YearEnd as given by
            // Utils.getLastDayOfMonth. Both strings are parsed with the current culture.
            string lastDay = Convert.ToString(Utils.getLastDayOfMonth(lpu.DateV.YearEnd, lpu.DateV.MonthEnd));
            DateTime dateS = Convert.ToDateTime(lpu.DateV.Year + "-" + lpu.DateV.Month + "-01");
            DateTime dateE = Convert.ToDateTime(lpu.DateV.YearEnd + "-" + lpu.DateV.MonthEnd + "-" + lastDay);

            // Usl_ok receives the organisation code, the period end and the S_IST value; its code
            // and text are read only when ShowDialog returns true.
            Usl_ok uslok = new Usl_ok(lpu.MO.Code, dateE, select_nca);
            if (uslok.ShowDialog().Value)
            {
                uslok_code = uslok.Uslok_Code;
                uslok_name = uslok.Uslok_Text;
            }

            try
            {
                if (uslok_code != 0)
                {
                    decimal summav = 0;
                    int nullCaseId = 0;
                    int recordcount = 0;

                    using (var pol = new DbWorker(PolDb.Current))
                    using (var stac = new DbWorker(StacDb.Current))
                    using (var db = new DbWorker(AmbDbEx.Current))
                    using (var dispdb = new DbWorker(DispDb.Current))
                    {
                        // Routing by care type matches New_Act: 4 uses the amb worker's SQL Server
                        // command; 3 uses pol, 30 and 300–309 use dispdb, and every other value
                        // uses stac.
                        SqlCommand selCmd1 = (SqlCommand)db.CreateCommand();//стационар

                        FbCommand selCmd5 = (FbCommand)dispdb.CreateCommand();


                        if (uslok_code == 4)
                        {
                            selCmd1 = (SqlCommand)db.CreateCommand();//стационар
                        }
                        else
                        {
                            if (uslok_code == 3)
                            {
                                selCmd5 = (FbCommand)pol.CreateCommand();//поликлиника
                            }
                            else
                            {
                                if (uslok_code == 30 || uslok_code / 10 == 30)
                                {
                                    selCmd5 = (FbCommand)dispdb.CreateCommand();
                                }
                                else
                                {
                                    selCmd5 = (FbCommand)stac.CreateCommand();
                                }
                            }
                        }

                        #region Полное состояние счета для нулевого
                        // For company 45, a prompt picks one of two kinds: Yes keeps ExpTypeId 6
                        // and sends the company as @smo, while No gives ExpTypeId 7, S_IST 3 and
                        // @smo 0. For other companies, care types 3 and 4 ask a second question
                        // that sets @is_pd to 1 for Yes and 2 for No. Every other case leaves
                        // @is_pd at 0.
                        currCompanyNull = currCompany;
                        if (currCompany == 45)
                        {
                            if (System.Windows.MessageBox.Show("Создать нуливой акт МЭК? (если нет программа создаст нуливой акт повторного МЭК)", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                //МЭК
                                nullOwner = 6;
                                currCompanyNull = currCompany;
                            }
                            else
                            {
                                //повторный мэк
                                select_nca = 3;
                                currCompanyNull = 0;
                                nullOwner = 7;
                            }
                        }
                        else
                        {
                            if (uslok_code == 3 || uslok_code == 4)
                            {
                                if (System.Windows.MessageBox.Show("Создать нуливой акт МЭК по ПРИКРЕПЛЕННОМУ населению? (если нет программа создаст нуливой акт МЭК по НЕ ПРИКРЕПЛЕННОМУ населению)", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    nullpd = 1;
                                }
                                else
                                {
                                    nullpd = 2;
                                }
                            }
                        }
                        #endregion

                        #region запрос на полное состояние счета
                        if (uslok_code == 4)
                        {
                            //стационар
                            selCmd1.CommandText = "get_info_schet";
                            // SQL Server path for type 4. Totals come back in output parameters,
                            // and a DBNull is turned into 0 here instead of throwing. No report id
                            // is requested, so the act's IdReport is left unset.
                            selCmd1.CommandType = CommandType.StoredProcedure;
                            selCmd1.Parameters.Add("@mcod", SqlDbType.Int).Value = lpu.MO.Code;
                            selCmd1.Parameters.Add("@date_1", SqlDbType.Date).Value = dateS;
                            selCmd1.Parameters.Add("@date_2", SqlDbType.Date).Value = dateE;
                            selCmd1.Parameters.Add("@usl_ok", SqlDbType.Int).Value = uslok_code;
                            selCmd1.Parameters.Add("@smo", SqlDbType.Int).Value = currCompanyNull;
                            selCmd1.Parameters.Add("@is_mek", SqlDbType.Int).Value = 0;
                            selCmd1.Parameters.Add("@is_pd", SqlDbType.Int).Value = nullpd;
                            selCmd1.Parameters.Add("@summav", SqlDbType.Money).Direction = ParameterDirection.Output;
                            selCmd1.Parameters.Add("@sl_count", SqlDbType.Int).Direction = ParameterDirection.Output;
                            selCmd1.ExecuteNonQuery();



                            //сумма по счету
                            if (selCmd1.Parameters["@summav"].Value is DBNull)
                            {
                                summav = 0;
                            }
                            else
                            {
                                summav = Convert.ToDecimal(selCmd1.Parameters["@summav"].Value);
                            }


                            //кол-во случаев по счету
                            if (selCmd1.Parameters["@sl_count"].Value is DBNull)
                            {
                                recordcount = 0;
                            }
                            else
                            {
                                recordcount = Convert.ToInt32(selCmd1.Parameters["@sl_count"].Value);
                            }


                        }
                        else
                        {
                            //для других счетов
                            FbTransaction fbt5 = null;
                            // The transaction and the connection come from the same worker, chosen
                            // by care type as before, so the new FbCommand always runs inside its
                            // own connection's transaction.
                            FbConnection fbconn = null;
                            if (uslok_code == 3)
                            {
                                fbt5 = (FbTransaction)pol.Connection.BeginTransaction();
                                fbconn = (FbConnection)pol.Connection;
                            }
                            else
                            {
                                if (uslok_code == 30 || uslok_code / 10 == 30)
                                {
                                    fbt5 = (FbTransaction)dispdb.Connection.BeginTransaction();
                                    fbconn = (FbConnection)dispdb.Connection;
                                }
                                else
                                {
                                    fbt5 = (FbTransaction)stac.Connection.BeginTransaction();
                                    fbconn = (FbConnection)stac.Connection;
                                }
                            }
                            selCmd5 = new FbCommand("get_info_schet", fbconn, fbt5);
                            selCmd5.CommandType = CommandType.StoredProcedure;
                            selCmd5.Parameters.Add("@mcod", FbDbType.Integer).Value = lpu.MO.Code;
                            selCmd5.Parameters.Add("@date_1", FbDbType.Date).Value = dateS;
                            selCmd5.Parameters.Add("@date_2", FbDbType.Date).Value = dateE;
                            selCmd5.Parameters.Add("@usl_ok", FbDbType.Integer).Value = uslok_code;
                            selCmd5.Parameters.Add("@smo", FbDbType.Integer).Value = currCompanyNull;
                            selCmd5.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                            selCmd5.Parameters.Add("@is_pd", FbDbType.Integer).Value = nullpd;
                            selCmd5.Parameters.Add("@summav", FbDbType.Decimal).Direction = ParameterDirection.Output;
                            selCmd5.Parameters.Add("@sl_count", FbDbType.Integer).Direction = ParameterDirection.Output;

                            try
                            {
                                // Column 0 is the sum and column 1 the case count; DBNull becomes
                                // 0, the last row wins, and with no rows both stay 0.
                                FbDataReader fbrdr = selCmd5.ExecuteReader();
                                while (fbrdr.Read())
                                {
                                    summav = fbrdr[0] is DBNull ? 0 : Convert.ToDecimal(fbrdr[0]);
                                    recordcount = fbrdr[1] is DBNull ? 0 : Convert.ToInt32(fbrdr[1]);
                                }
                                fbrdr.Close();
                                fbt5.Commit();
                            }
                            catch (Exception e_other)
                            {
                                // Without the invoice totals no zero act is made; the dialog stays
                                // open.
                                MessageBox.Show(e_other.Message);
                                return;
                            }
                        }
                        #endregion


                        // As in the other paths, the act's months come from the combo boxes and
                        // its years from DateV, while the totals above used DateV's months.
                        Act act = new Act()
                        {
                            Month = (short)(w.comboBox3.SelectedIndex + 1),
                            Year = (short)lpu.DateV.Year,
                            MonthEnd = (short)(w.MonthEnd.SelectedIndex + 1),
                            YearEnd = (short)lpu.DateV.YearEnd,
                            MedOrg = lpu.MO,
                            ExpTypeId = nullOwner,
                            MTypeId = uslok_code,
                            ActNumber = "",
                            OwnerId = Convert.ToInt32(App.Current.config["company"])
                        };
                        act.Expert = act.Experts.First();
                        act.Reason = act.Reasons.First();
                        // Only the totals reach this act; the report id and per-case details are
                        // not fetched on this path.
                        act.FullSumReport = summav;
                        act.FullCountReport = recordcount;
                        act.MedDocId = 5;

                        // As written, the query returns one sank row with a zero sum, used as the
                        // template event. When sank is empty the list is empty, and ElementAt(0)
                        // below throws ArgumentOutOfRangeException into the catch.
                        string sqlselEx = string.Format("SELECT top 1 'PolicyNumber','DocNumber',DATE_REPORT StartDate,DATE_REPORT EndDate,0 fp_tp,0,IDCASE Id" +
       "\r\n                            FROM sank", w.comboBox3.SelectedIndex + 1, w.cmbYear.Text, lpu.MO.Code, nullCaseId, select_nca, uslok_code);
                        using (var dbw1 = new DbWorker(sank.Current))
                        {
                            act.Expertises = dbw1.Connection.Query<Event>(sqlselEx)
                                                             .Select(ev =>
                                                                 new Expertise()
                                                                 {
                                                                     Sanction = (act.MTypeId == 4) ? ActsDb.Current.Sanctions[2] : ActsDb.Current.Sanctions[1],
                                                                     UseFine = false,
                                                                     ForeignId = ev.Id,
                                                                     Act = act,
                                                                     Event = ev
                                                                 })
                                                             .ToList();
                        }
                        //Нуливой

                        act.Expertises.ElementAt(0).Event.DocNumber = "";
                        // The single event is reset to describe the whole period with no case: its
                        // dates span dateS to dateE, the sum, case id, policy and diagnosis are
                        // cleared, and Usl_ok holds the care type's display text.
                        act.Expertises.ElementAt(0).Event.EndDate = dateE;
                        act.Expertises.ElementAt(0).Event.StartDate = dateS;
                        act.Expertises.ElementAt(0).Event.RepStartDate = dateS;



                        act.Expertises.ElementAt(0).Event.fp_tp = 0;
                        act.Expertises.ElementAt(0).Event.Id = 0;
                        act.Expertises.ElementAt(0).Event.PolicyNumber = "";
                        act.Expertises.ElementAt(0).Event.Diag = "";
                        act.Expertises.ElementAt(0).Event.Usl_ok = uslok_name;
                        // nullCaseId stays 0, so the expertise Id is 0 here; Button_Click_1 uses
                        // -1 instead.
                        act.Expertises.ElementAt(0).Id = nullCaseId;
                        act.Expertises.ElementAt(0).SanctionId = 1;//id санкции
                        act.Expertises.ElementAt(0).Diags = act.Diags.First();


                        act.DateStarts = DateTime.Now.Date;
                        act.DateStartExp = act.DateStarts;
                        act.DateEndExp = act.DateStarts;
                        // ActReportsDate is set only on this path, to today's date like the other
                        // three dates.
                        act.ActReportsDate = act.DateStarts;

                        int act_number = 0;
                        // A MEK number is drawn only for company 45's first kind (ExpTypeId 6). It
                        // is the highest mekNumber plus one, or 1 when the table is empty; every
                        // other zero act keeps an empty ActNumber.
                        if (nullOwner == 6 && act.OwnerId == 45)
                        {
                            using (var dbe = new DbWorker(sank.Current))
                            {
                                DbCommand selCmd = dbe.CreateCommand();
                                selCmd.CommandText = string.Format("select top 1 mekNumber from MEKnumbers order by mekNumber desc");
                                act_number = Convert.ToInt32(selCmd.ExecuteScalar()) + 1;
                            }
                            act.ActNumber = (nullOwner == 6) ? (act_number).ToString() : "";
                        }


                        this.Act = act;

                        this.DialogResult = true;

                    }
                }
            }
            catch (Exception excp)
            {
                if (excp.InnerException != null)
                {
                    if (excp.InnerException.InnerException != null)
                    {
                        MessageBox.Show(excp.InnerException.InnerException.Message);
                    }
                    else
                    {
                        MessageBox.Show(excp.InnerException.Message);
                    }
                }
                else
                {
                    MessageBox.Show(excp.Message);
                }
            }
        }

        /// <summary>
        /// Builds a one-case act for a case entered by hand in SelExpSMO, and, unlike the other
        /// paths, writes to the database. It inserts the case into nPresentRep, then inserts a
        /// zero-sum sank row that points at it and has ID_REPORT -1. The act and its single
        /// expertise use -1 as report id and case id.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            int uslok_code = 0;
            string uslok_name = "";

            MainWindow w = (MainWindow)(App.Current.MainWindow);
            LPUView lpu = (LPUView)w.listBox1.SelectedItem;

            int currCompany = Convert.ToInt32(App.Current.config["company"]);
            int select_nca = 0;
            if (currCompany == 45)
            {
                select_nca = 2;//для рсмо
            }
            else
            {
                select_nca = 1;//для стак и поликл
            }

            // repDate is the day returned by Utils.getLastDayOfMonth for DateV's start month and
            // year. It is the Usl_ok argument, the DATE_REPORT written below and the default for
            // both case dates.
            string lastDay = Convert.ToString(Utils.getLastDayOfMonth(lpu.DateV.Year, lpu.DateV.Month));
            DateTime repDate = Convert.ToDateTime(lpu.DateV.Year + "-" + lpu.DateV.Month + "-" + lastDay);

            Usl_ok uslok = new Usl_ok(lpu.MO.Code, repDate, select_nca);
            // Unlike Button_Click, cancelling here does not stop the handler: uslok_code stays 0
            // and becomes both the act's MTypeId and the inserted USL_OK.
            if (uslok.ShowDialog().Value)
            {
                uslok_code = uslok.Uslok_Code;
                uslok_name = uslok.Uslok_Text;
            }

            int exptype = 0;
            int payer = 0;
            String polis = "";
            String numk = "";
            String diag = "";
            DateTime Ds = repDate;
            DateTime De = repDate;
            try
            {
                // ExpTypeId starts at 0 and is replaced below by the type chosen in SelExpSMO.
                Act act = new Act()
                {
                    Month = (short)(w.comboBox3.SelectedIndex + 1),
                    Year = (short)lpu.DateV.Year,
                    MonthEnd = (short)(w.MonthEnd.SelectedIndex + 1),
                    YearEnd = (short)lpu.DateV.YearEnd,
                    MedOrg = lpu.MO,
                    ExpTypeId = exptype,
                    MTypeId = uslok_code,
                    ActNumber = "",
                    OwnerId = Convert.ToInt32(App.Current.config["company"])

                };


                // SelExpSMO receives the act's Diags list. When it returns true, its type, payer,
                // policy, history number, diagnosis and dates are copied. Otherwise the defaults
                // stand: type 0, payer 0, empty strings and both dates equal to repDate.
                SelExpSMO slds = new SelExpSMO(act.Diags);
                if (slds.ShowDialog().Value)
                {

                    exptype = slds.exptype;
                    payer = slds.payer;
                    polis = slds.polis;
                    numk = slds.numK;
                    diag = slds.diag;
                    Ds = slds.dS;
                    De = slds.dE;
                }

                act.ExpTypeId = exptype;
                // slds.x is checked whatever the dialog returned. When it is true, the thrown
                // message reaches a message box through the catch, and nothing has been written to
                // the database yet.
                if (slds.x) throw new Exception("Создание акта отменено");

                #region Генерируем Act
                act.Expert = act.Experts.First();
                act.Reason = act.Reasons.First();
                act.MedDocId = 5;

                string sqlselEx = string.Format("SELECT top 1 'PolicyNumber','DocNumber',DATE_REPORT StartDate,DATE_REPORT EndDate,0 fp_tp,0,IDCASE Id" +
       "\r\n                            FROM sank", w.comboBox3.SelectedIndex + 1, w.cmbYear.Text, lpu.MO.Code, -1, select_nca, uslok_code);
                using (var dbw1 = new DbWorker(sank.Current))
                {
                    // Same template mapping as in Button_Click. The template row's ForeignId is
                    // replaced below by the new nPresentRep id.
                    act.Expertises = dbw1.Connection.Query<Event>(sqlselEx)
                                                     .Select(ev =>
                                                         new Expertise()
                                                         {
                                                             Sanction = (act.MTypeId == 4) ? ActsDb.Current.Sanctions[2] : ActsDb.Current.Sanctions[1],
                                                             UseFine = false,
                                                             ForeignId = ev.Id,
                                                             Act = act,
                                                             Event = ev
                                                         })
                                                     .ToList();
                }

                // The event takes the hand-entered values, with fp_tp 0 and Event.Id 0;
                // RepStartDate is repDate rather than the entered start date.
                act.Expertises.ElementAt(0).Event.DocNumber = numk;
                act.Expertises.ElementAt(0).Event.EndDate = De;
                act.Expertises.ElementAt(0).Event.StartDate = Ds;
                act.Expertises.ElementAt(0).Event.RepStartDate = repDate;
                act.Expertises.ElementAt(0).Event.fp_tp = 0;
                act.Expertises.ElementAt(0).Event.Id = 0;
                act.Expertises.ElementAt(0).Event.PolicyNumber = polis;
                act.Expertises.ElementAt(0).Event.Diag = diag;
                act.Expertises.ElementAt(0).Event.Usl_ok = uslok_name;
                act.Expertises.ElementAt(0).Id = -1;
                act.Expertises.ElementAt(0).SanctionId = 1;//id санкции
                act.Expertises.ElementAt(0).Diags = act.Diags.First();

                act.DateStarts = DateTime.Now.Date;
                act.DateStartExp = act.DateStarts;
                act.DateEndExp = act.DateStarts;
                #endregion


                //вставки в БД
                using (DbWorker dbw = new DbWorker(sank.Current))
                {
                    DbCommand selCmd = dbw.CreateCommand();
                    int Id_Null_Ex = 0;
                    // Follows the sel_uslok mapping, with different edges. exptype at most 2,
                    // including 0 and negatives, gives 2; 3–5 give 3; anything above 5 gives 1.
                    // Example: exptype 6 fails both tests and gets 1.
                    if (exptype <= 2)
                    {
                        Id_Null_Ex = 2;
                    }
                    else
                    {
                        if (exptype >= 3 && exptype <= 5)
                        {
                            Id_Null_Ex = 3;
                        }
                        else
                        {
                            Id_Null_Ex = 1;
                        }
                    }
                    Event nullEvent = act.Expertises.ElementAt(0).Event;
                    // The batch inserts the case and returns SCOPE_IDENTITY(), the identity
                    // created in this scope, which comes back as a decimal and is converted to
                    // int. Null strings are sent as empty text.
                    selCmd.CommandText = "insert into nPresentRep (SNpolis,NumHistory,Sdate,Edate,Diag) values (@polis,@numk,@sdate,@edate,@diag); SELECT SCOPE_IDENTITY()";
                    AddParameter(selCmd, "@polis", nullEvent.PolicyNumber ?? "");
                    AddParameter(selCmd, "@numk", nullEvent.DocNumber ?? "");
                    AddParameter(selCmd, "@sdate", nullEvent.StartDate);
                    AddParameter(selCmd, "@edate", nullEvent.EndDate);
                    AddParameter(selCmd, "@diag", nullEvent.Diag ?? "");
                    int idLastNulEx = Convert.ToInt32(selCmd.ExecuteScalar());
                    // The parameters are cleared because the command is reused for the next
                    // statement, which carries its values in the SQL text itself.
                    selCmd.Parameters.Clear();

                    // The sank row has USL_OK as the care type and ID_REPORT -1. DATE_REPORT is
                    // repDate formatted with the current culture and quoted, and IDCASE is the new
                    // nPresentRep id. S_SUM and S_PENALTY are 0, S_TIP is as computed, S_OSN is 0,
                    // ID_AKT is the literal NULL, S_IST comes from the company and SMO is the
                    // chosen payer.
                    selCmd.CommandText = string.Format("insert into sank (USL_OK,ID_REPORT,DATE_REPORT,IDCASE,S_SUM,S_TIP,S_OSN,S_COM,ID_AKT,S_PENALTY,S_IST,MCOD,SMO) " +
                        "\r\n                                                    values ({0},{1},'{2}',{3},{4},{5},{6},'{7}',{8},{9},{10},{11},{12})",
                        act.MTypeId, -1, repDate, idLastNulEx, 0, Id_Null_Ex, 0, "случай не предъявленный на оплату"
                            , "NULL", 0, select_nca, act.MedOrgCode, payer);
                    // With ID_AKT left null, the new row matches the "ID_AKT is null" filters used
                    // by the queries in this file.
                    selCmd.ExecuteNonQuery();
                    // IdReport -1 matches the ID_REPORT of the inserted sank row, and ForeignId
                    // links the expertise to the nPresentRep row.
                    act.IdReport = -1;
                    act.Expertises.ElementAt(0).ForeignId = idLastNulEx;
                }
                this.Act = act;
                DialogResult = true;



            }
            catch (Exception excp)
            {
                if (excp.InnerException != null)
                {
                    if (excp.InnerException.InnerException != null)
                    {
                        MessageBox.Show(excp.InnerException.InnerException.Message);
                    }
                    else
                    {
                        MessageBox.Show(excp.InnerException.Message);
                    }
                }
                else
                {
                    MessageBox.Show(excp.Message);
                }
            }
        }

        /// <summary>
        /// Creates the parameter through the command's own provider, so one helper serves SqlClient
        /// and Firebird commands alike. No DbType is set, leaving the provider to infer it from the
        /// value. A null value is stored as DBNull.Value because SqlClient, for one, treats a null
        /// Value as a parameter that was not supplied.
        /// </summary>
        private static void AddParameter(DbCommand cmd, string name, object value)
        {
            DbParameter prm = cmd.CreateParameter();
            prm.ParameterName = name;
            prm.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(prm);
        }

    }
}
