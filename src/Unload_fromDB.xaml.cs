/*
 * A WPF window that exports sanction records to Excel and moves the sanction reference list to and
 * from an XML file. The two date pickers pick a month range, and each report snaps both picks to
 * the last day of their month. The combo box's value, if set, is added as an extra usl_ok
 * condition to the sank queries. Each report first runs a count query to size its arrays, then
 * reads the rows, fills a sheet of a workbook made from a template, and shows Excel.
 * UnloadSanctions writes Sanctions.xml with child elements in a fixed order, and LoadSanctions
 * reads them back by position. Changing the start date switches two year-specific connection
 * strings.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml;
using DbFramework;

namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for Unload_fromDB.xaml
    /// </summary>
    public partial class Unload_fromDB : Window
    {
        /// <summary>
        /// Prepares the window: hides Button3 for most companies and preselects the previous
        /// calendar month in both pickers.
        /// </summary>
        public Unload_fromDB()
        {
            InitializeComponent();
            // Button3 stays visible only when the configured company value is 45. Button_Click_2
            // checks the same value to choose its S_IST filter.
            if (Convert.ToInt32(App.Current.config["company"]) != 45) this.Button3.Visibility = Visibility.Collapsed;

            // In January the previous month is December of last year, so month minus one cannot be
            // used. Both pickers get the 31st of December of the year before.
            if (DateTime.Now.Month == 1)
            {
                this.datepickS.SelectedDate = Convert.ToDateTime((DateTime.Now.Year - 1) + "-" + 12 + "-" + 31);
                this.datepickE.SelectedDate = Convert.ToDateTime((DateTime.Now.Year - 1) + "-" + 12 + "-" + 31);
            }
            else
            {
                // Last day of the previous month in the current year. In May, for example, both
                // pickers get April 30.
                string zp = Convert.ToString(Utils.getLastDayOfMonth((DateTime.Now.Year), DateTime.Now.Month - 1));
                this.datepickS.SelectedDate = Convert.ToDateTime((DateTime.Now.Year) + "-" + (DateTime.Now.Month - 1) + "-" + zp);
                this.datepickE.SelectedDate = Convert.ToDateTime((DateTime.Now.Year) + "-" + (DateTime.Now.Month - 1) + "-" + zp);
            }

            // The combo box is filled in the Loaded handler, after the window's visual tree
            // exists, not in the constructor.
            this.Loaded += new RoutedEventHandler(Unload_fromDB_Loaded);
        }

        private void Unload_fromDB_Loaded(object sender, RoutedEventArgs e)
        {
            // The selected item's SelectedValue later becomes the usl_ok value in every report's
            // SQL.
            this.comboBox1.ItemsSource = ItemUfDB.GetItems();
        }

        /// <summary>
        /// Exports the raw sank rows for the chosen month range, with 13 columns per row, into a
        /// workbook based on Templates\base.xls.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The start pick is snapped to the last day of its month. Any day picked in a 30-day
            // month becomes that month's 30th. The value is rebuilt as a "year-month-day" string
            // and parsed again with the current culture.
            string LD = Convert.ToString(Utils.getLastDayOfMonth((Convert.ToDateTime(this.datepickS.SelectedDate).Year), Convert.ToDateTime(this.datepickS.SelectedDate).Month));
            DateTime DS = Convert.ToDateTime((Convert.ToDateTime(this.datepickS.SelectedDate).Year) + "-" + (Convert.ToDateTime(this.datepickS.SelectedDate).Month) + "-" + LD);

            // The end pick is snapped the same way, so the range runs from the start month's last
            // day to the end month's last day, both inclusive under BETWEEN.
            LD = Convert.ToString(Utils.getLastDayOfMonth((Convert.ToDateTime(this.datepickE.SelectedDate).Year), Convert.ToDateTime(this.datepickE.SelectedDate).Month));
            DateTime DE = Convert.ToDateTime((Convert.ToDateTime(this.datepickE.SelectedDate).Year) + "-" + (Convert.ToDateTime(this.datepickE.SelectedDate).Month) + "-" + LD);
            string zp = "";

            // With no selection there is no usl_ok condition and all service types are included.
            // Otherwise the selected value is placed straight into the SQL text.
            if (this.comboBox1.SelectedValue != null)
            {
                zp = " and usl_ok=" + this.comboBox1.SelectedValue.ToString();
            }
            int num = 0;
            // DbWorker is disposed at the end of the block. The Excel instance created inside it
            // stays open.
            using (DbWorker mdb = new DbWorker(sank.Current))
            {
                DbCommand Dc = mdb.CreateCommand();
                // The parameters are bound once. The command is reused with new CommandText, so
                // @DS and @DE stay valid for both queries.
                AddParameter(Dc, "@DS", DS);
                AddParameter(Dc, "@DE", DE);
                // Only {0} appears in the template, so only the usl_ok condition is put into the
                // text. The dates travel as parameters.
                Dc.CommandText = string.Format(@"select count(*)
                                                from sank 
                                                    where date_report between @DS and @DE {0}", zp, DS, DE);
                // The count sizes every column array. When it is zero the arrays are empty and the
                // sheet gets no rows.
                num = Convert.ToInt32(Dc.ExecuteScalar());
                int[] Code = new int[num];
                int[] Usl_ok = new int[num];
                int[] Id_report = new int[num];
                string[] Date_report = new string[num];
                int[] Idcase = new int[num];
                decimal[] S_sum = new decimal[num];
                int[] S_tip = new int[num];
                int[] S_osn = new int[num];
                string[] S_com = new string[num];
                string[] Id_akt = new string[num];
                int[] S_penalty = new int[num];
                decimal[] S_ist = new decimal[num];
                int[] MCOD = new int[num];
                int i = 0;
                // The column order here fixes the DR indices below: 0 is S_CODE through 12 is
                // MCOD.
                Dc.CommandText = string.Format(@"select S_CODE,USL_OK,ID_REPORT,DATE_REPORT,IDCASE,S_SUM,S_TIP,S_OSN,S_COM,ID_AKT,S_PENALTY,S_IST,MCOD
                                                from sank 
                                                    where date_report between @DS and @DE {0}", zp, DS, DE);
                DbDataReader DR = Dc.ExecuteReader();
                while (DR.Read())
                {
                    Code[i] = Convert.ToInt32(DR[0]);
                    Usl_ok[i] = Convert.ToInt32(DR[1]);
                    Id_report[i] = Convert.ToInt32(DR[2]);
                    // DATE_REPORT, S_COM and ID_AKT are kept as their ToString text and are not
                    // converted.
                    Date_report[i] = DR[3].ToString();
                    Idcase[i] = Convert.ToInt32(DR[4]);
                    S_sum[i] = Convert.ToDecimal(DR[5]);
                    S_tip[i] = Convert.ToInt32(DR[6]);
                    S_osn[i] = Convert.ToInt32(DR[7]);
                    S_com[i] = DR[8].ToString();
                    Id_akt[i] = DR[9].ToString();
                    S_penalty[i] = Convert.ToInt32(DR[10]);
                    S_ist[i] = Convert.ToDecimal(DR[11]);
                    MCOD[i] = Convert.ToInt32(DR[12]);


                    i += 1;
                }
                // The reader is closed before any further use of the command or connection.
                DR.Close();
                Microsoft.Office.Interop.Excel.Application app = new Microsoft.Office.Interop.Excel.Application();
                // Workbooks.Add with a file path creates a new, unsaved workbook based on the
                // template and leaves the template file unchanged. The path depends on the
                // process's current directory.
                Microsoft.Office.Interop.Excel.Workbook WB = app.Workbooks.Add(Environment.CurrentDirectory + "\\Templates\\base.xls");

                Microsoft.Office.Interop.Excel.Worksheet sheet = (Microsoft.Office.Interop.Excel.Worksheet)WB.Worksheets.get_Item(1);

                // Data starts at sheet row 2. Column n holds the n-th selected field.
                for (int j = 0; j < num; j++)
                {
                    sheet.Cells[2 + j, 1] = Code[j];
                    sheet.Cells[2 + j, 2] = Usl_ok[j];
                    sheet.Cells[2 + j, 3] = Id_report[j];
                    sheet.Cells[2 + j, 4] = Date_report[j];
                    sheet.Cells[2 + j, 5] = Idcase[j];
                    sheet.Cells[2 + j, 6] = S_sum[j];
                    sheet.Cells[2 + j, 7] = S_tip[j];
                    sheet.Cells[2 + j, 8] = S_osn[j];
                    sheet.Cells[2 + j, 9] = S_com[j];
                    sheet.Cells[2 + j, 10] = Id_akt[j];
                    sheet.Cells[2 + j, 11] = S_penalty[j];
                    sheet.Cells[2 + j, 12] = S_ist[j];
                    sheet.Cells[2 + j, 13] = MCOD[j];
                }
                // The workbook is shown to the user and not saved. Saving is left to the user in
                // Excel.
                app.Visible = true;
            }
        }


        /// <summary>
        /// Builds the acts registry on sheet 1, with one row per act and service type. It then
        /// fills sheet 2 with per-organisation sums, one column per MTypes entry.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string LD = Convert.ToString(Utils.getLastDayOfMonth((Convert.ToDateTime(this.datepickS.SelectedDate).Year), Convert.ToDateTime(this.datepickS.SelectedDate).Month));
            DateTime DS = Convert.ToDateTime((Convert.ToDateTime(this.datepickS.SelectedDate).Year) + "-" + (Convert.ToDateTime(this.datepickS.SelectedDate).Month) + "-" + LD);

            LD = Convert.ToString(Utils.getLastDayOfMonth((Convert.ToDateTime(this.datepickE.SelectedDate).Year), Convert.ToDateTime(this.datepickE.SelectedDate).Month));
            DateTime DE = Convert.ToDateTime((Convert.ToDateTime(this.datepickE.SelectedDate).Year) + "-" + (Convert.ToDateTime(this.datepickE.SelectedDate).Month) + "-" + LD);
            string zp = "";

            if (this.comboBox1.SelectedValue != null)
            {
                zp = " and usl_ok=" + this.comboBox1.SelectedValue.ToString();
            }
            int num = 0;
            using (DbWorker mdb = new DbWorker(sank.Current))
            {
                DbCommand Dc = mdb.CreateCommand();
                AddParameter(Dc, "@DS", DS);
                AddParameter(Dc, "@DE", DE);
                // This count groups by ID_AKT, while the data query below groups by ActNumber. The
                // count is taken as the number of rows to expect.
                Dc.CommandText = string.Format(@"select count(*)
                                                from 
                                                    (select MCOD,a.ReportNumber,ID_AKT,a.DateStarts,mt.Text,mo.ShortName,sum(S_SUM) s_sum
                                                    from sank s join Acts a on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK join MedOrgs mo on mo.Code=s.MCOD
                                                    where date_report between @DS and @DE {0} and S_TIP=1
                                                    group by MCOD,a.ReportNumber,ID_AKT,a.DateStarts,mt.Text,mo.ShortName) as qqq", zp, DS, DE);
                // The count sizes the eight arrays. Later reads fill them by index i.
                num = Convert.ToInt32(Dc.ExecuteScalar());
                int[] mcod = new int[num];
                string[] Report = new string[num];
                string[] ActN = new string[num];
                string[] Date = new string[num];
                string[] Name = new string[num];
                string[] Mcod = new string[num];
                int[] Count = new int[num];
                decimal[] Sum = new decimal[num];

                int i = 0;

                // The inner query makes one row per case (IDCASE) inside each act. The outer query
                // then counts those rows, so c is the number of cases per act, and s_sum totals
                // their sums. The right('00000'+ActNumber,6) ordering pads act numbers so they
                // sort by value: '7' becomes '000007' and comes before '12', which becomes
                // '000012'.
                Dc.CommandText = string.Format(@"select MCOD,a.ReportNumber,a.ActNumber,a.DateStarts,Text,ShortName,COUNT(*)c,sum(S_SUM) s_sum
                                                from(
                                                    select MCOD,a.ReportNumber,a.ActNumber,a.DateStarts,mt.Text,mo.ShortName,COUNT(*)c,sum(S_SUM) s_sum
                                                    from sank s join Acts a on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK join MedOrgs mo on mo.Code=s.MCOD
                                                    where date_report between @DS and @DE {0} and S_TIP=1
                                                    group by MCOD,a.ReportNumber,a.ActNumber,a.DateStarts,mt.Text,mo.ShortName,IDCASE) as a
                                                group by MCOD,a.ReportNumber,a.ActNumber,a.DateStarts,Text,ShortName
                                                order by right('00000'+a.ActNumber,6)", zp, DS, DE);
                DbDataReader DR = Dc.ExecuteReader();
                while (DR.Read())
                {
                    // The integer MCOD goes into mcod. The organisation's ShortName, read at index
                    // 5, is stored in the array named Mcod.
                    mcod[i] = Convert.ToInt32(DR[0]);
                    Report[i] = DR[1].ToString();
                    ActN[i] = DR[2].ToString();
                    Date[i] = DR[3].ToString();
                    Name[i] = DR[4].ToString();
                    Mcod[i] = DR[5].ToString();
                    Count[i] = Convert.ToInt32(DR[6]);
                    Sum[i] = Convert.ToDecimal(DR[7]);

                    i += 1;
                }
                DR.Close();
                Microsoft.Office.Interop.Excel.Application app = new Microsoft.Office.Interop.Excel.Application();
                // The registry template is filled from row 4 down.
                Microsoft.Office.Interop.Excel.Workbook WB = app.Workbooks.Add(Environment.CurrentDirectory + "\\Templates\\реестр актов.xls");

                Microsoft.Office.Interop.Excel.Worksheet sheet = (Microsoft.Office.Interop.Excel.Worksheet)WB.Worksheets.get_Item(1);

                for (int j = 0; j < num; j++)
                {
                    // Column 1 gets a running number starting at 1, following the act-number
                    // ordering.
                    sheet.Cells[4 + j, 1] = j + 1;
                    sheet.Cells[4 + j, 2] = mcod[j];
                    sheet.Cells[4 + j, 3] = Report[j];
                    sheet.Cells[4 + j, 4] = ActN[j];
                    // DateStarts is read as text and parsed again so that only the day, month and
                    // year are written, as dd.MM.yyyy.
                    sheet.Cells[4 + j, 5] = Convert.ToDateTime(Date[j]).ToString("dd.MM.yyyy");
                    sheet.Cells[4 + j, 6] = Name[j];
                    sheet.Cells[4 + j, 7] = Mcod[j];
                    sheet.Cells[4 + j, 8] = Count[j];
                    sheet.Cells[4 + j, 9] = Sum[j];
                }
                // Sheet 2 is a matrix: one row per organisation and one column per MTypes entry.
                sheet = (Microsoft.Office.Interop.Excel.Worksheet)WB.Worksheets.get_Item(2);
                // The number of MTypes rows sizes usl. The select * reader below keeps only each
                // row's first column.
                Dc.CommandText = string.Format(@"select count(*)from MTypes");
                int k=Convert.ToInt32(Dc.ExecuteScalar());
                int[] usl = new int[k];
                int q = 0;
                Dc.CommandText = string.Format(@"select * from MTypes");
                DR=Dc.ExecuteReader();
                while (DR.Read())
                {
                    usl[q] = Convert.ToInt32(DR[0]);
                    q++;
                }
                DR.Close();
                // One pass per MTypes entry. Each pass runs two queries and writes one column.
                for (int j = 0; j < k; j++)
                {
                    // Because MedOrgs is left-joined and grouped by organisation, this count
                    // equals the number of organisations whatever the filters.
                    Dc.CommandText = string.Format(@"select COUNT(*)
                                                    from(
                                                        select mo.ShortName,mo.Code,sum(S_SUM) s_sum
                                                        from MedOrgs mo left join (
                                                        select MCOD,ID_AKT,a.DateStarts,mt.Text,sum(S_SUM) s_sum
                                                        from  sank s join Acts a on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK
                                                        where date_report between @DS and @DE {0} and S_TIP=1
                                                        group by MCOD,ID_AKT,a.DateStarts,mt.Text) as qqq on mo.Code=qqq.MCOD
                                                        group by mo.Code,mo.ShortName) as www", zp, DS, DE);
                    // num is reused here as the organisation count. The registry arrays above are
                    // no longer needed.
                    num = Convert.ToInt32(Dc.ExecuteScalar());
                    // Sum is replaced with a fresh array on each pass, so an earlier type's values
                    // cannot carry over.
                    Sum = new decimal[num];

                    // MedOrgs is left-joined and grouped by organisation alone, so every
                    // organisation gets exactly one row, with or without sanctions and however
                    // many acts it has. That keeps every column aligned by row when the rows are
                    // ordered by mo.Code.
                    Dc.CommandText = string.Format(@"select mo.ShortName,mo.Code,sum(S_SUM) s_sum
                                                from MedOrgs mo left join (
                                                select MCOD,ID_AKT,a.DateStarts,mt.Text,sum(S_SUM) s_sum
                                                from  sank s join Acts a on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK
                                                where date_report between @DS and @DE {0} and S_TIP=1 and usl_ok={3}
                                                group by MCOD,ID_AKT,a.DateStarts,mt.Text) as qqq on mo.Code=qqq.MCOD
                                                group by mo.Code,mo.ShortName
                                                order by mo.Code", zp, DS, DE, usl[j]);
                    DR = Dc.ExecuteReader();
                    i = 0;
                    while (DR.Read())
                    {
                        // Organisations with no matching sanctions come back with a NULL sum and
                        // are written as 0.
                        Sum[i] = DR[2] == DBNull.Value ? 0 : Convert.ToDecimal(DR[2]);
                        i += 1;
                    }
                    DR.Close();
                    for (int j1 = 0; j1 < num; j1++)
                    {
                        // Rows start at 3, and the type's column is 4 + j. The first MTypes entry
                        // goes to column D, the third to column F.
                        sheet.Cells[3 + j1, 4 + j] = Sum[j1];
                    }
                }
                app.Visible = true;
            }
        }

        /// <summary>
        /// Summarises sanctions by refusal reason and service type. Each case is counted once,
        /// under its largest sanction sum.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // isact becomes the S_IST value in the queries: 2 when the company value is 45,
            // otherwise 1.
            int isact = 2;
            if (Convert.ToInt32(App.Current.config["company"]) != 45) isact = 1;
            string LD = Convert.ToString(Utils.getLastDayOfMonth((Convert.ToDateTime(this.datepickS.SelectedDate).Year), Convert.ToDateTime(this.datepickS.SelectedDate).Month));
            DateTime DS = Convert.ToDateTime((Convert.ToDateTime(this.datepickS.SelectedDate).Year) + "-" + (Convert.ToDateTime(this.datepickS.SelectedDate).Month) + "-" + LD);
            // DS1 is the first day of the start month. The query templates have no {3}
            // placeholder, so it never enters the SQL.
            DateTime DS1 = Convert.ToDateTime((Convert.ToDateTime(this.datepickS.SelectedDate).Year) + "-" + (Convert.ToDateTime(this.datepickS.SelectedDate).Month) + "-" + 1);

            LD = Convert.ToString(Utils.getLastDayOfMonth((Convert.ToDateTime(this.datepickE.SelectedDate).Year), Convert.ToDateTime(this.datepickE.SelectedDate).Month));
            DateTime DE = Convert.ToDateTime((Convert.ToDateTime(this.datepickE.SelectedDate).Year) + "-" + (Convert.ToDateTime(this.datepickE.SelectedDate).Month) + "-" + LD);
            string zp = "";

            if (this.comboBox1.SelectedValue != null)
            {
                zp = " and usl_ok=" + this.comboBox1.SelectedValue.ToString();
            }
            int num = 0;
            using (DbWorker mdb = new DbWorker(sank.Current))
            {
                DbCommand Dc = mdb.CreateCommand();
                AddParameter(Dc, "@DS", DS);
                AddParameter(Dc, "@DE", DE);
                // For each case, the inner query picks the largest sanction sum. The outer join
                // keeps the row with that sum, ties going to the lowest S_CODE, so each case is
                // counted once under a single refusal code.
                Dc.CommandText = string.Format(@"select count(*) from (SELECT Code,Kod,Description,COUNT(*) c,sum(ms) ee,MTypes.Text
                                                from(
                                                SELECT qqq.IDCASE,Sanctions.Code,Sanctions.Id,Kod,Description,ms,qqq.USL_OK
                                                from(
                                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode,USL_OK
                                                FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                                where date_report between @DS and @DE
                                                and DSsank<=sank.date_report and (DEsank>=sank.DATE_REPORT or DEsank is null)
                                                and ID_AKT>0 and S_IST={4} and S_TIP=1 {0}
                                                group by IDCASE,USL_OK) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                                                where S_SUM=ms  and DSsank<=sank.date_report and (DEsank>=sank.DATE_REPORT or DEsank is null) and S_TIP=1 and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms and s2.S_TIP=1)
                                                group by qqq.IDCASE,Sanctions.Code,Sanctions.Id,Kod,Description,ms,qqq.USL_OK
                                                ) as qqq join MTypes on MTypes.Id=qqq.USL_OK
                                                group by Code,Kod,Description,MTypes.Text) as ttt", zp, DS, DE, DS1, isact);
                // The count query wraps the same grouping as the data query, so it gives the
                // number of summary rows.
                num = Convert.ToInt32(Dc.ExecuteScalar());
                int[] C = new int[num];
                string[] Code = new string[num];
                string[] Description = new string[num];
                int[] Count = new int[num];
                decimal[] S_sum = new decimal[num];
                string[] Text = new string[num];
                int i = 0;
                // Example: a case has S_TIP=1 rows with sums 100 (S_CODE 5), 300 (S_CODE 7) and
                // 300 (S_CODE 9). Then ms is 300, and the row with S_CODE 7 is kept. The case adds
                // 1 to its reason's count and 300 to its total. A reason's Kod must also be valid
                // on the row's date_report, based on DSsank and DEsank.
                Dc.CommandText = string.Format(@"SELECT Code,Kod,Description,COUNT(*) c,sum(ms),MTypes.Text
                                                from(
                                                SELECT qqq.IDCASE,Sanctions.Code,Sanctions.Id,Kod,Description,ms,qqq.USL_OK
                                                from(
                                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode,USL_OK
                                                FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                                where date_report between @DS and @DE
                                                and DSsank<=sank.date_report and (DEsank>=sank.DATE_REPORT or DEsank is null)
                                                and ID_AKT>0 and S_IST={4} and S_TIP=1 {0}
                                                group by IDCASE,USL_OK) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                                                where S_SUM=ms and DSsank<=sank.date_report and (DEsank>=sank.DATE_REPORT or DEsank is null) and S_TIP=1 and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms and s2.S_TIP=1)
                                                group by qqq.IDCASE,Sanctions.Code,Sanctions.Id,Kod,Description,ms,qqq.USL_OK
                                                ) as qqq join MTypes on MTypes.Id=qqq.USL_OK
                                                group by Code,Kod,Description,MTypes.Text
                                                order by Code,Kod,Description,MTypes.Text", zp, DS, DE, DS1, isact);
                DbDataReader DR = Dc.ExecuteReader();
                while (DR.Read())
                {
                    // The reader gives Code at index 0 and Kod at index 1. Kod goes into C and is
                    // written to column 2.
                    C[i] = Convert.ToInt32(DR[1]);
                    Code[i] = DR[0].ToString();
                    Description[i] = DR[2].ToString();
                    Count[i] = Convert.ToInt32(DR[3]);
                    S_sum[i] = Convert.ToDecimal(DR[4]);
                    Text[i] = DR[5].ToString();

                    i += 1;
                }
                DR.Close();
                Microsoft.Office.Interop.Excel.Application app = new Microsoft.Office.Interop.Excel.Application();
                // This template is filled from row 2 down, with one row per reason and service
                // type.
                Microsoft.Office.Interop.Excel.Workbook WB = app.Workbooks.Add(Environment.CurrentDirectory + "\\Templates\\свод по кодам отказа.xls");

                Microsoft.Office.Interop.Excel.Worksheet sheet = (Microsoft.Office.Interop.Excel.Worksheet)WB.Worksheets.get_Item(1);

                for (int j = 0; j < num; j++)
                {
                    sheet.Cells[2 + j, 1] = Code[j];
                    sheet.Cells[2 + j, 2] = C[j];
                    sheet.Cells[2 + j, 3] = Description[j];
                    sheet.Cells[2 + j, 4] = Count[j];
                    sheet.Cells[2 + j, 5] = S_sum[j];
                    sheet.Cells[2 + j, 6] = Text[j];
                }
                app.Visible = true;
            }
        }

        /// <summary>
        /// SelectedDate.Value throws InvalidOperationException when no start date is picked.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // The sanctions are exported as they stood on the picked start date.
            UnloadSanctions(this.datepickS.SelectedDate.Value);
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // Imports the sanctions from Sanctions.xml in the working directory.
            LoadSanctions();
        }

        /// <summary>
        /// Writes every Sanctions row valid on dt to Sanctions.xml. Each row becomes a SANCTION
        /// element under a SANCTIONS root.
        /// </summary>
        public void UnloadSanctions(DateTime dt)
        {
            XDocument reestr = new XDocument();

            using (DbWorker mdb = new DbWorker(sank.Current))
            {
                DbCommand Dc = mdb.CreateCommand();
                reestr.Add(new XElement("SANCTIONS"));
                // A row counts as valid when it starts on or before dt and either has no end date
                // or ends on or after dt.
                Dc.CommandText = @"SELECT Id,Kod,Code,nfpMultiplier,FineMultiplier,Description,Type,DSsank,DEsank
                                                    FROM Sanctions
                                                    WHERE DSsank<=@dt and (DEsank>=@dt or DEsank is null)";
                AddParameter(Dc, "@dt", dt);
                DbDataReader DR = Dc.ExecuteReader();
                while (DR.Read())
                {
                    string DE="";
                    // DSsank is written as yyyy-MM-dd, so LoadSanctions can parse it back with
                    // Convert.ToDateTime.
                    string DS = Convert.ToDateTime(DR["DSsank"]).Date.ToString("yyyy-MM-dd");
                    // A null DEsank becomes an empty element, which LoadSanctions turns back into
                    // DBNull. Otherwise the date is written with the current culture's default
                    // DateTime format, including the time part.
                    if (DR["DEsank"] != DBNull.Value) DE = Convert.ToDateTime(DR["DEsank"]).Date.ToString();
                    // The child order (Kod, Code, nfpMultiplier, FineMultiplier, Description,
                    // Type, DSsank, DEsank) is a contract. LoadSanctions reads ChildNodes[0] to
                    // [7] by position. Id is selected but not exported.
                    XElement Z = new XElement("SANCTION",
                                 new XElement("Kod", DR["Kod"]),
                                 new XElement("Code", DR["Code"]),
                                 new XElement("nfpMultiplier", DR["nfpMultiplier"]),
                                 new XElement("FineMultiplier", DR["FineMultiplier"]),
                                 new XElement("Description", DR["Description"]),
                                 new XElement("Type", DR["Type"]),
                                 new XElement("DSsank", DS),
                                 new XElement("DEsank", DE)
                    );
                    reestr.Root.Add(Z);
                }
                // The relative file name resolves against the process's current directory, and an
                // existing file is overwritten.
                reestr.Save("Sanctions.xml");
                MessageBox.Show("Выгрузка завершена");
            }
        }

        /// <summary>
        /// Reads Sanctions.xml and upserts each sanction into the Sanctions table. A row with the
        /// same Code, Type and DSsank is updated, and any other record is inserted.
        /// </summary>
        public void LoadSanctions()
        {
            using (DbWorker mdb = new DbWorker(sank.Current))
            {
                // The file is parsed twice. The XDocument is used only to count SANCTION elements,
                // and the XmlDocument is walked node by node.
                XDocument orders = XDocument.Load("Sanctions.xml");
                XmlDocument Pdocs = new XmlDocument();
                Pdocs.Load("Sanctions.xml");
                int Kod = 0;
                string Code="";
                decimal nfpMultiplier=0;
                decimal FineMultiplier=0;
                string Description="";
                int Type=0;
                DateTime DSsank = default(DateTime);
                string DEsank = "";
                // Numbers in the file use a point. Swapping it for the current culture's separator
                // lets Convert.ToDecimal parse "1.5" as 1.5 even where the culture uses a comma.
                string ss = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                int zap = orders.Root.Elements("SANCTION").Count();
                for (int k = 0; k < zap; k++)
                {
                    // Every child of the root is treated as a SANCTION record with at least eight
                    // children.
                    foreach (XmlNode Pdoc in Pdocs.DocumentElement.ChildNodes)
                    {
                        foreach (XmlNode cc in Pdoc.ChildNodes)
                        {
                            // Fields are taken by position, not by element name, so they depend on
                            // the order UnloadSanctions writes.
                            Kod = Convert.ToInt32(Pdoc.ChildNodes[0].InnerText);
                            Code=Convert.ToString(Pdoc.ChildNodes[1].InnerText);
                            nfpMultiplier = Convert.ToDecimal(Pdoc.ChildNodes[2].InnerText.Replace(".", ss));
                            FineMultiplier = Convert.ToDecimal(Pdoc.ChildNodes[3].InnerText.Replace(".", ss));
                            Description = Convert.ToString(Pdoc.ChildNodes[4].InnerText);
                            Type = Convert.ToInt32(Pdoc.ChildNodes[5].InnerText);
                            DSsank = Convert.ToDateTime(Pdoc.ChildNodes[6].InnerText);
                            DEsank = Convert.ToString(Pdoc.ChildNodes[7].InnerText);
                        }
                        // An empty DEsank text means the sanction has no end date, and it is
                        // stored as NULL.
                        object DEvalue = DEsank == "" ? (object)DBNull.Value : DEsank;
                        // New commands are created for each record, so parameters from earlier
                        // records do not pile up on the same command.
                        DbCommand Dc = mdb.CreateCommand();
                        DbCommand Dc1 = mdb.CreateCommand();
                        AddParameter(Dc, "@Kod", Kod);
                        AddParameter(Dc, "@Code", Code);
                        AddParameter(Dc, "@nfpMultiplier", nfpMultiplier);
                        AddParameter(Dc, "@FineMultiplier", FineMultiplier);
                        AddParameter(Dc, "@Description", Description);
                        AddParameter(Dc, "@Type", Type);
                        AddParameter(Dc, "@DSsank", DSsank);
                        AddParameter(Dc, "@DEsank", DEvalue);
                        // Code, Type and DSsank act as the match key. Kod and the other fields can
                        // change on an existing row.
                        Dc.CommandText = "select id from Sanctions where Code=@Code and Type=@Type and DSsank=@DSsank";
                        // Only an Int32 result counts as a match. With no row, ExecuteScalar
                        // returns null and the record is inserted.
                        if (Dc.ExecuteScalar() is Int32)
                        {
                            // The update leaves ForMek alone, so existing rows keep their flag.
                            Dc.CommandText = @"update Sanctions set nfpMultiplier=@nfpMultiplier, FineMultiplier=@FineMultiplier, Description=@Description, Kod=@Kod, DEsank=@DEsank
                                                    where Code=@Code and Type=@Type and DSsank=@DSsank";
                        }
                        else
                        {
                            // New rows start with ForMek=0. The statement below may raise it
                            // straight away.
                            Dc.CommandText = @"insert into Sanctions (Kod,Code,nfpMultiplier,FineMultiplier,Description,Type,DSsank,DEsank,ForMek) 
                                      values (@Kod,@Code,@nfpMultiplier,@FineMultiplier,@Description,@Type,@DSsank,@DEsank,0)";
                        }
                        Dc.ExecuteNonQuery();

                        // Any row whose Code starts with 5 and still has ForMek=0 is set to 1.
                        // This runs after every upsert.
                        Dc1.CommandText = "update Sanctions set ForMek=1 where Code like '5%' and ForMek=0";
                        Dc1.ExecuteNonQuery();
                    }
                }
                MessageBox.Show("Загрузка завершена");
            }
        }

        /// <summary>
        /// CreateParameter comes from the command itself, so the parameter matches whatever
        /// provider DbWorker uses. The database type is inferred from the value, and DBNull is
        /// passed through as NULL.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        private void datepickS_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
          // An empty or cleared picker text is skipped. Otherwise the text is parsed back to a
          // date to get its year.
          if (this.datepickS.Text != "") SelectedYearBase(Convert.ToInt32(Convert.ToDateTime(this.datepickS.Text).Year));
        }

        /// <summary>
        /// Reads config.xml again on each call and points PolDb and StacDb at the connection
        /// strings for that year. For a year Y, the keys are "polconstrY" and "stacconstrY".
        /// </summary>
        private void SelectedYearBase(int year)
        {
            ConfigFile config = new ConfigFile();
            config.Open("config.xml");
                PolDb.Current.ConnectionString = config["polconstr" + year];

            StacDb.Current.ConnectionString = config["stacconstr" + year];
        }
    }
}
