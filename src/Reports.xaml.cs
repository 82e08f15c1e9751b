/*
 * Builds statistical report workbooks in Excel for the period chosen in datePicker1 and
 * datePicker2. The data comes from SQL Server table functions and from count procedures in several
 * Firebird and SQL Server databases. button1_Click starts a new Excel instance in exapp,
 * dispatches on listBox1's selected index to one CreateReport method, and only then shows Excel.
 * Each CreateReport method opens a copy of a template from the Templates folder and may first
 * write header counts gathered through DbFramework.DbWorker connections. It then sets the period
 * on the shared repc command with SetPeriod, opens repc's connection and hands a CloseConnection
 * reader to one of the FillReport methods, which write one sheet row per record. Reports 6, 8 and
 * 10 first run BirthdayUp, which fills missing dr values in Expertises and repoints PolDb and
 * StacDb at per-year connection strings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FirebirdSql.Data.FirebirdClient;
using System.Data.SqlClient;
using Excel = Microsoft.Office.Interop.Excel;
using System.Linq.Expressions;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для Reports.xaml
    /// </summary>
    public partial class Reports : Window
    {
        /// <summary>
        /// Shared by every report method and by BirthdayUp. Each caller replaces CommandText, and
        /// its single connection must be closed before the next caller opens it. FillReport's
        /// reader close does that through CommandBehavior.CloseConnection, and BirthdayUp calls
        /// Close explicitly. SqlConnection.Open on a connection that is still open throws
        /// InvalidOperationException, so these open/close pairs have to stay balanced.
        /// </summary>
        private SqlCommand repc;

        /// <summary>
        /// Reassigned by button1_Click on every click. The CreateReport methods add their workbooks
        /// to whichever instance is current, so they can only run after that assignment. Earlier
        /// instances are not quit here.
        /// </summary>
        private Excel.Application exapp;

        /// <summary>
        /// Builds repc's connection once for the window's lifetime; the connection itself is opened
        /// and closed around each report rather than kept open.
        /// </summary>
        public Reports()
        {
            InitializeComponent();

            repc = new SqlCommand();
            // The connection string is taken when the window is built, so later changes to
            // sank.Current.ConnectionString are not picked up by this connection.
            repc.Connection = new SqlConnection(sank.Current.ConnectionString);

            // Starts with tf checked. Reports 3.3, 3.4, 3.6 and 3.7 only act on smo: while it is
            // unchecked they query the unsuffixed table function, and when it is checked they use
            // the SMO variant whatever tf's state.
            tf.IsChecked = true;
        }
        
        /// <summary>
        /// Indexes 0 to 7 run reports 3.1 to 3.8, 8 to 10 run 4.1 to 4.3, and 11 to 14 run tables
        /// 5, 6, 8 and 10. The cases must therefore follow listBox1's item order, and inserting an
        /// item in the middle shifts every later case. With no selection (SelectedIndex is -1) or
        /// an index past 14, no case matches, and Excel is still shown with no new workbook in it.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // A new Excel application is created on every click, so reports from earlier clicks
            // stay in their own instances.
            exapp = new Microsoft.Office.Interop.Excel.Application();
            switch (listBox1.SelectedIndex)
            {
                case 0:
                    CreateReport31();
                    break;
                case 1:
                    CreateReport32();
                    break;
                case 2:
                    CreateReport33();
                    break;
                case 3:
                    CreateReport34();
                    break;
                case 4:
                    CreateReport35();
                    break;
                case 5:
                    CreateReport36();
                    break;
                case 6:
                    CreateReport37();
                    break;
                case 7:
                    CreateReport38();
                    break;
                case 8:
                    CreateReport41();
                    break;
                case 9:
                    CreateReport42();
                    break;
                    case 10:
                    CreateReport43();
                    break;
                    case 11:
                    CreateReport5();
                    break;
                    case 12:
                    CreateReport6();
                    break;
                    case 13:
                    CreateReport8();
                    break;
                    case 14:
                    CreateReport10();
                    break;
            }
            // Made visible only after the report method returns, so the user sees the finished
            // workbook rather than cells being written one by one. If the report method throws,
            // this line is not reached.
            exapp.Visible = true;
        }
        private void SetPeriod()
        {
            repc.Parameters.Clear();
            repc.Parameters.AddWithValue("@date_1", string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate));
            repc.Parameters.AddWithValue("@date_2", string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate));
        }
        /// <summary>
        /// Writes each reader record into the next row of rng, starting at rng's top row, and
        /// spreads the record's fields across that row with a stride chosen from the field count.
        /// Only the record count bounds the loop, not rng's row count, so extra records continue
        /// below the template block. Every field is read with GetInt32. Closing the reader at the
        /// end also closes repc's connection, because every caller opens the reader with
        /// CommandBehavior.CloseConnection, and that lets the next report open the connection
        /// again.
        /// </summary>
        private void FillReport(Excel.Range rng, SqlDataReader rdr)
        {
            int i = 0;
            while (rdr.Read())
            {
                int f = rdr.FieldCount;
                int j = rng.Columns.Count / f + (int)Math.Log(rng.Columns.Count / f);
                // Each value takes one cell, and a fixed number of template columns separates
                // neighbouring values. With 11 fields the stride is 8, so offsets are 1, 9, 17, …,
                // 81; with 9 fields (report 3.8) it is 10, so the last of them also lands at 81.
                // Any other field count gives 13, so 4 fields land at 1, 14, 27 and 40. Check
                // this test if a query gains or loses a column.
                j = f == 11 ? 8 : f == 9 ? 10 : 13;
                // i is incremented before the writes, so the first record lands in row 1 of rng,
                // which is the range's top row. For 3.1's AK6:DM18 that is sheet row 6.
                i++;
                for (int z = 0; z < f; z++)
                {
                    // Range indexing is 1-based and relative to rng's top-left cell. For AK6:DM18
                    // (AK is column 37), record 1, field 10 goes to sheet row 6, column 37 + 9*8 =
                    // 109. These are the same columns 37, 45, …, 117 that CreateReport31 fills by
                    // hand in row 5.
                    rng[i, 1 + z * j].Value2 = rdr.GetInt32(z);
                }
            }
            rdr.Close();
        }
        /// <summary>
        /// Same row-by-row writing as FillReport, but a 13-field record is spread 8 columns apart,
        /// the layout of tables 6 and 8. Any other field count uses a stride of 13.
        /// </summary>
        private void FillReport2(Excel.Range rng, SqlDataReader rdr)
        {
            int i = 0;
            while (rdr.Read())
            {
                int f = rdr.FieldCount;
                int j = rng.Columns.Count / f + (int)Math.Log(rng.Columns.Count / f);
                // With 13 fields the last offset is 1 + 12*8 = 97, the width of AK:EC (columns 37
                // to 133), so the grand-total field lands in column EC.
                j = f == 13 ? 8 : 13;
                i++;
                for (int z = 0; z < f; z++)
                {
                    rng[i, 1 + z * j].Value2 = rdr.GetInt32(z);
                }
            }
            rdr.Close();
        }
        /// <summary>
        /// Variant for decimal results, used by table 10. Each field is read with GetDecimal and
        /// written as a decimal. With table 10's single-column query f is 1, so only offset 1 is
        /// used and each record goes one row further down column AS.
        /// </summary>
        private void FillReport3(Excel.Range rng, SqlDataReader rdr)
        {
            int i = 0;
            while (rdr.Read())
            {
                int f = rdr.FieldCount;
                int j = rng.Columns.Count / f + (int)Math.Log(rng.Columns.Count / f);
                j = f == 13 ? 8 : 13;
                i++;
                for (int z = 0; z < f; z++)
                {
                    decimal a = 0;
                    // For table 10's one-column query, field 0 is also the field being written, so
                    // a NULL value is written as 0 instead of reaching GetDecimal.
                    a = rdr[0] is DBNull ? 0 : rdr.GetDecimal(z);
                    rng[i, 1 + z * j].Value2 = a;
                }
            }
            rdr.Close();
        }
        /// <summary>
        /// Variant for table 5's 15-field records. A stride of 8 places them at offsets 1 to 113,
        /// which in AK:ES are sheet columns 37 to 149, the same columns CreateReport5 fills by hand
        /// in rows 5 and 6.
        /// </summary>
        private void FillReport4(Excel.Range rng, SqlDataReader rdr)
        {
            int i = 0;
            while (rdr.Read())
            {
                int f = rdr.FieldCount;
                int j = rng.Columns.Count / f + (int)Math.Log(rng.Columns.Count / f);
                // 1 + 14*8 = 113 equals the width of AK:ES (columns 37 to 149). Any other field
                // count falls back to a stride of 13.
                j = f == 15 ? 8 : 13;
                i++;
                for (int z = 0; z < f; z++)
                {
                    rng[i, 1 + z * j].Value2 = rdr.GetInt32(z);
                }
            }
            rdr.Close();
        }

        /// <summary>
        /// Builds report 3.1. Row 5 holds header counts in thousands, gathered directly from the
        /// AmbDbEx, StacDb, DispDb and PolDb databases, and rows from row 6 down come from
        /// GetTable31. The four DbWorkers stay open until the using block ends, which is after
        /// FillReport has written the rows.
        /// </summary>
        private void CreateReport31()
        {
            // c is 2 when the configured company value is 45 and 1 otherwise. It is passed as
            // @s_ist to every count procedure below, and it also picks which block of row 5
            // receives the counts.
            int comp = Convert.ToInt32(App.Current.config["company"]);
            int c = 0;
            if (comp == 45) c = 2; else c=1;
            using (var pdb = new DbFramework.DbWorker(PolDb.Current))
            using (var sdb = new DbFramework.DbWorker(StacDb.Current))
            using (var ad = new DbFramework.DbWorker(AmbDbEx.Current))
            using (var dd = new DbFramework.DbWorker(DispDb.Current))
            {
                
                // The AmbDbEx source is reached through SqlClient and the other three through the
                // Firebird client, hence the different casts. Each cast needs the DbWorker to hand
                // back that provider's command type.
                SqlCommand ama = (SqlCommand)ad.CreateCommand();
                
                FbCommand dsp = (FbCommand)dd.CreateCommand();
                FbCommand pol = (FbCommand)pdb.CreateCommand();
                FbCommand stac = (FbCommand)sdb.CreateCommand();
                
                

                ama.CommandText = "get_info_all_schet";
                ama.CommandType = System.Data.CommandType.StoredProcedure;
                ama.Parameters.Add("@date_1", System.Data.SqlDbType.Date).Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                ama.Parameters.Add("@date_2", System.Data.SqlDbType.Date).Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);
                // usl_ok 4 matches case 4 in BirthdayUp, which also goes to the AmbDbEx database.
                ama.Parameters.Add("@usl_ok", System.Data.SqlDbType.Int).Value = 4;
                ama.Parameters.Add("@s_ist", System.Data.SqlDbType.Int).Value = c;
                // Both counts come back as output parameters; only @sl_count is used here, while
                // CreateReport5 also reads @sl_count_onko. This call has no try/catch, so a
                // failure here ends the report before any workbook is created.
                ama.Parameters.Add("@sl_count", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                ama.Parameters.Add("@sl_count_onko", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                ama.ExecuteNonQuery();
                int amb = Convert.ToInt32(ama.Parameters["@sl_count"].Value);
                int pll = 0;
                int stl = 0;
                int d = 0;
                
                // The stac command is set up once and reused for all six calls below; only its
                // parameter values and its Transaction change from call to call.
                stac.CommandText = "get_info_all_schet";
                stac.CommandType = System.Data.CommandType.StoredProcedure;
                stac.Parameters.Add("@date_1",FbDbType.Date);
                stac.Parameters.Add("@date_2", FbDbType.Date);
                
                stac.Parameters.Add("@usl_ok", FbDbType.Integer);
                stac.Parameters.Add("@s_ist", FbDbType.Integer);
                stac.Parameters.Add("@sl_count", FbDbType.Integer);
                // Three inpatient calls, one per code in u, are summed into pll. Each call runs in
                // its own transaction, which is committed only after its reader is read. If a call
                // fails, its transaction is rolled back, its message is shown and its count is
                // simply missing from the total.
                for (int ii = 0; ii <= 2; ii++)
                {
                    // Codes 1, 11 and 12 feed pll here, and the next loop's codes 22, 23 and 24
                    // feed stl. BirthdayUp routes the same six codes to the StacDb database.
                    int[] u = new int[3] { 1, 11, 12 };
                    FbTransaction rr = (FbTransaction)sdb.Connection.BeginTransaction();
                    // The new transaction must be attached to the command before ExecuteReader,
                    // because the previous one has already been committed or rolled back.
                    stac.Transaction = rr;
                    stac.Parameters["@date_1"].Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                    stac.Parameters["@date_2"].Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);

                    stac.Parameters["@usl_ok"].Value = u[ii];
                    stac.Parameters["@s_ist"].Value = c;
                    stac.Parameters["@sl_count"].Direction = System.Data.ParameterDirection.Output;
                    try
                    {
                        FbDataReader dr = stac.ExecuteReader();
                        // The count is read from column 0 of the returned rows, not from
                        // @sl_count's Value. Every row is added in, and a DBNull row adds 0. If a
                        // call fails after some rows were read, those rows stay in the total.
                        while (dr.Read())
                            pll += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                        dr.Close();
                        // Commit comes after dr.Close, so the reader is finished before its
                        // transaction ends.
                        rr.Commit();
                    }
                    catch (Exception ex)
                    {
                        rr.Rollback();
                        MessageBox.Show(ex.Message);
                    }
                }
                // Same steps as the loop above, with codes 22, 23 and 24 summed into stl.
                for (int ii = 0; ii <= 2; ii++)
                {
                    int[] u = new int[3] { 22, 23, 24 };
                    FbTransaction rr = (FbTransaction)sdb.Connection.BeginTransaction();
                    stac.Transaction = rr;
                    stac.Parameters["@date_1"].Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                    stac.Parameters["@date_2"].Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);

                    stac.Parameters["@usl_ok"].Value = u[ii];
                    stac.Parameters["@s_ist"].Value = c;
                    stac.Parameters["@sl_count"].Direction = System.Data.ParameterDirection.Output;
                    try
                    {
                        FbDataReader dr = stac.ExecuteReader();
                        while (dr.Read())
                            stl += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                        dr.Close();
                        rr.Commit();
                    }
                    catch (Exception ex)
                    {
                        rr.Rollback();
                        MessageBox.Show(ex.Message);
                    }
                }
                
                // The DispDb call (usl_ok 30) and the PolDb call (usl_ok 3) both add into d, so d
                // holds their combined count. Neither runs in an explicit transaction. A failure
                // in either shows its message and leaves d with whatever had been added so far.
                dsp.CommandText = "get_info_all_schet";
                dsp.CommandType = System.Data.CommandType.StoredProcedure;
                // These two commands take DateTime values, while the stac and ama calls above take
                // formatted strings.
                dsp.Parameters.Add("@date_1", FbDbType.Date).Value = Convert.ToDateTime(datePicker1.SelectedDate);
                dsp.Parameters.Add("@date_2", FbDbType.Date).Value = Convert.ToDateTime(datePicker2.SelectedDate);

                dsp.Parameters.Add("@usl_ok", FbDbType.Integer).Value = 30;
                dsp.Parameters.Add("@s_ist", FbDbType.Integer).Value = c;
                dsp.Parameters.Add("@sl_count", FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                try
                {
                    FbDataReader dr = dsp.ExecuteReader();
                    while (dr.Read())
                        d += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                    dr.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                pol.CommandText = "get_info_all_schet";
                pol.CommandType = System.Data.CommandType.StoredProcedure;
                pol.Parameters.Add("@date_1", FbDbType.Date).Value = Convert.ToDateTime(datePicker1.SelectedDate);
                pol.Parameters.Add("@date_2", FbDbType.Date).Value = Convert.ToDateTime(datePicker2.SelectedDate);

                pol.Parameters.Add("@usl_ok", FbDbType.Integer).Value = 3;
                pol.Parameters.Add("@s_ist", FbDbType.Integer).Value = c;
                pol.Parameters.Add("@sl_count", FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                try
                {
                    FbDataReader dr = pol.ExecuteReader();
                    while (dr.Read())
                        d += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                    dr.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
               
                // Each count is divided by 1000 as a decimal, so fractions are kept: 2500 becomes
                // 2.5. The mapping is amb1 from d (DispDb plus PolDb), d1 from pll (codes 1, 11,
                // 12), st1 from stl (codes 22, 23, 24) and pl1 from amb (the AmbDbEx procedure).
                decimal amb1 = Convert.ToDecimal(d) / 1000;
                decimal d1 = Convert.ToDecimal(pll) / 1000;
                decimal st1 = Convert.ToDecimal(stl) / 1000;
                decimal pl1 = Convert.ToDecimal(amb) / 1000;

                // Workbooks.Add with a file path creates a new, unsaved workbook based on that
                // file, so the template itself is left unchanged. The path is built from the
                // application's base directory.
                Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\3.1.xls");
                Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
                // When c is 1, the counts fill columns 37 to 69 and zeros go in 77 to 109; when c
                // is 2 the two blocks swap. Column 117 gets the total either way. The columns are
                // 8 apart, FillReport's stride for 11 fields, so row 5 lines up with the rows
                // below. For example, d 2500, pll 1000, stl 500 and amb 0 give 2.5, 1, 0.5, 0 and
                // a total of 4 in columns 37 to 69.
                if (c == 1)
                {
                    sheet.Cells[5, 37] = amb1;
                    sheet.Cells[5, 45] = d1;
                    sheet.Cells[5, 53] = st1;
                    sheet.Cells[5, 61] = pl1;
                    sheet.Cells[5, 69] = d1 + st1 + amb1 + pl1;
                    sheet.Cells[5, 77] = 0;
                    sheet.Cells[5, 85] = 0;
                    sheet.Cells[5, 93] = 0;
                    sheet.Cells[5, 101] = 0;
                    sheet.Cells[5, 109] = 0;
                    sheet.Cells[5, 117] = 0M + d1 + st1 + amb1 + pl1;

                }
                else
                {
                    sheet.Cells[5, 37] = 0;
                    sheet.Cells[5, 45] = 0;
                    sheet.Cells[5, 53] = 0;
                    sheet.Cells[5, 61] = 0;
                    sheet.Cells[5, 69] = 0;
                    sheet.Cells[5, 77] = amb1;
                    sheet.Cells[5, 85] = d1;
                    sheet.Cells[5, 93] = st1;
                    sheet.Cells[5, 101] = pl1;
                    sheet.Cells[5, 109] = d1 + st1 + amb1 + pl1;
                    sheet.Cells[5, 117] = 0M + d1 + st1 + amb1 + pl1;

                }

                // SetPeriod resets repc's parameters for the table query. repc is separate from
                // the four DbWorker connections used above.
                SetPeriod();
                // Eleven columns: c1 to c4 and their sum, c5 to c8 and their sum, then the grand
                // total. order by id fixes which sheet row each record gets.
                repc.CommandText = "select c1,c2,c3,c4,c1+c2+c3+c4,c5,c6,c7,c8,c5+c6+c7+c8,c1+c2+c3+c4+c5+c6+c7+c8 from GetTable31(@date_1,@date_2) order by id";

                // Opened here because the reader below is created with CloseConnection, which
                // FillReport relies on to close the connection again.
                repc.Connection.Open();

                // AK6:DM18 spans columns 37 to 117, 81 columns wide. With FillReport's stride of
                // 8, the 11 fields land in columns 37, 45, …, 117, directly under row 5's header
                // cells.
                FillReport(sheet.get_Range("AK6", "DM18"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
            }
        }

        /// <summary>
        /// Report 3.2 has no header counts. Its four columns (c1, c2, c3 and their sum) are written
        /// with FillReport's stride of 13, starting at sheet row 9.
        /// </summary>
        private void CreateReport32()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\3.2.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            SetPeriod();
            repc.CommandText = "select c1,c2,c3,c1+c2+c3 from GetTable32(@date_1,@date_2) order by id";

            repc.Connection.Open();


            // BB9:CO24 covers columns 54 to 93, so offsets 1, 14, 27 and 40 put the fields in
            // columns BB, BO, CB and CO.
            FillReport(sheet.get_Range("BB9", "CO24"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }
        /// <summary>
        /// Report 3.3 chooses between GetTable33 and GetTable33SMO by appending a suffix to the
        /// function name. Only the two fixed strings "" and "SMO" can be appended, never text the
        /// user typed.
        /// </summary>
        private void CreateReport33()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\3.3.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            string filter = "";
            if (tf.IsChecked == true)
                filter = "";
            // When smo is checked, row 5 gets text labels at columns 37 and 77. Those are the
            // columns where FillReport writes the first field (c1) and the sixth field (c5), at
            // offsets 1 and 41.
            if (smo.IsChecked == true)
            {
                filter = "SMO";
                sheet.Cells[5, 37] = "АСМ";
                sheet.Cells[5, 77] = "РГС";
            }

            SetPeriod();
            // The suffix becomes part of the SQL text, so the SMO variant has to take the same two
            // parameters and return the same eleven integer columns.
            repc.CommandText = "select c1,c2,c3,c4,c1+c2+c3+c4,c5,c6,c7,c8,c5+c6+c7+c8,c1+c2+c3+c4+c5+c6+c7+c8 from GetTable33" + filter + "(@date_1,@date_2) order by id";

            repc.Connection.Open();


            // Rows start at sheet row 9, leaving the rows above for the template's headings and
            // the optional labels.
            FillReport(sheet.get_Range("AK9", "DM27"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }

        /// <summary>
        /// Same steps as report 3.3, using GetTable34 or GetTable34SMO and the 3.4 template.
        /// </summary>
        private void CreateReport34()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\3.4.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            string filter = "";
            if (tf.IsChecked == true)
                filter = "";
            if (smo.IsChecked == true)
            {
                filter = "SMO";
                sheet.Cells[5, 37] = "АСМ";
                sheet.Cells[5, 77] = "РГС";
            }
            SetPeriod();
            repc.CommandText = "select c1,c2,c3,c4,c1+c2+c3+c4,c5,c6,c7,c8,c5+c6+c7+c8,c1+c2+c3+c4+c5+c6+c7+c8 from GetTable34" + filter + "(@date_1,@date_2) order by id";

            repc.Connection.Open();


            // The template block ends at row 29, but FillReport keeps writing for as many records
            // as the function returns.
            FillReport(sheet.get_Range("AK9", "DM29"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }
        /// <summary>
        /// Same layout as report 3.2: four integer columns at BB, BO, CB and CO, here starting at
        /// sheet row 8.
        /// </summary>
        private void CreateReport35()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\3.5.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            SetPeriod();
            repc.CommandText = "select c1,c2,c3,c1+c2+c3 from GetTable35(@date_1,@date_2) order by id";

            repc.Connection.Open();


            FillReport(sheet.get_Range("BB8", "CO29"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }
        
        /// <summary>
        /// Same steps as report 3.3 with GetTable36 or GetTable36SMO; the template block runs from
        /// row 9 to row 33.
        /// </summary>
        private void CreateReport36()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\3.6.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            string filter = "";
            if (tf.IsChecked == true)
                filter = "";
            if (smo.IsChecked == true)
            {
                filter = "SMO";
                sheet.Cells[5, 37] = "АСМ";
                sheet.Cells[5, 77] = "РГС";
            }
            SetPeriod();
            repc.CommandText = "select c1,c2,c3,c4,c1+c2+c3+c4,c5,c6,c7,c8,c5+c6+c7+c8,c1+c2+c3+c4+c5+c6+c7+c8 from GetTable36" + filter + "(@date_1,@date_2) order by id";

            repc.Connection.Open();


            FillReport(sheet.get_Range("AK9", "DM33"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }

        /// <summary>
        /// Same steps as report 3.3 with GetTable37 or GetTable37SMO; the template block runs from
        /// row 9 to row 38.
        /// </summary>
        private void CreateReport37()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\3.7.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            string filter = "";
            if (tf.IsChecked == true)
                filter = "";
            if (smo.IsChecked == true)
            {
                filter = "SMO";
                sheet.Cells[5, 37] = "АСМ";
                sheet.Cells[5, 77] = "РГС";
            }
            SetPeriod();
            repc.CommandText = "select c1,c2,c3,c4,c1+c2+c3+c4,c5,c6,c7,c8,c5+c6+c7+c8,c1+c2+c3+c4+c5+c6+c7+c8 from GetTable37" + filter + "(@date_1,@date_2) order by id";

            repc.Connection.Open();


            FillReport(sheet.get_Range("AK9", "DM38"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }
        
        /// <summary>
        /// Report 3.8 has no c4 or c8 columns. Its nine fields are c1 to c3 and their sum, c5 to c7
        /// and their sum, and the grand total of the six values.
        /// </summary>
        private void CreateReport38()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\3.8.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            SetPeriod();
            // This query returns 9 columns, so FillReport places them 10 columns apart, within
            // the same AK:DM range as the 11-column tables.
            repc.CommandText = "select c1,c2,c3,c1+c2+c3,c5,c6,c7,c5+c6+c7,c1+c2+c3+c5+c6+c7 from GetTable38(@date_1,@date_2) order by id";

            repc.Connection.Open();


            // With a stride of 10 the fields fall in columns 37, 47, …, 117. The first and last
            // columns match the 11-field reports, while the columns in between differ.
            FillReport(sheet.get_Range("AK9", "DM35"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }

        private void CreateReport41()
        {
            using (var pdb = new DbFramework.DbWorker(PolDb.Current))
            using (var sdb = new DbFramework.DbWorker(StacDb.Current))
            using (var ad = new DbFramework.DbWorker(AmbDbEx.Current))
            using (var dd = new DbFramework.DbWorker(DispDb.Current))
            {
                SqlCommand ama = (SqlCommand)ad.CreateCommand();

                FbCommand dsp = (FbCommand)dd.CreateCommand();
                FbCommand pol = (FbCommand)pdb.CreateCommand();
                FbCommand stac = (FbCommand)sdb.CreateCommand();



                ama.CommandText = "get_info_all_schet";
                ama.CommandType = System.Data.CommandType.StoredProcedure;
                ama.Parameters.Add("@date_1", System.Data.SqlDbType.Date).Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                ama.Parameters.Add("@date_2", System.Data.SqlDbType.Date).Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);
                ama.Parameters.Add("@usl_ok", System.Data.SqlDbType.Int).Value = 4;
                ama.Parameters.Add("@s_ist", System.Data.SqlDbType.Int).Value = 2;
                // Only @sl_count is declared as an output here, while CreateReport31 and
                // CreateReport5 also declare @sl_count_onko.
                ama.Parameters.Add("@sl_count", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                ama.ExecuteNonQuery();
                int amb = Convert.ToInt32(ama.Parameters["@sl_count"].Value);
                // lg11 collects codes 1, 11 and 12, lg12 collects codes 22, 23 and 24, and dsp1
                // collects both the DispDb (usl_ok 30) and PolDb (usl_ok 3) counts.
                int lg11 = 0;
                int lg12 = 0;
                int dsp1 = 0;

                stac.CommandText = "get_info_all_schet";
                stac.CommandType = System.Data.CommandType.StoredProcedure;
                stac.Parameters.Add("@date_1", FbDbType.Date);
                stac.Parameters.Add("@date_2", FbDbType.Date);

                stac.Parameters.Add("@usl_ok", FbDbType.Integer);
                stac.Parameters.Add("@s_ist", FbDbType.Integer);
                stac.Parameters.Add("@sl_count", FbDbType.Integer);
                // Each pass opens and ends its own transaction on sdb's connection, as in
                // CreateReport31. A failed pass is rolled back and its codes add nothing further.
                for (int ii = 0; ii <= 2; ii++)
                {
                    int[] u = new int[3] { 1, 11, 12 };
                    FbTransaction rr = (FbTransaction)sdb.Connection.BeginTransaction();
                    stac.Transaction = rr;
                    stac.Parameters["@date_1"].Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                    stac.Parameters["@date_2"].Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);

                    stac.Parameters["@usl_ok"].Value = u[ii];
                    stac.Parameters["@s_ist"].Value = 2;
                    stac.Parameters["@sl_count"].Direction = System.Data.ParameterDirection.Output;
                    try
                    {
                        FbDataReader dr = stac.ExecuteReader();
                        while (dr.Read())
                            lg11 += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                        dr.Close();
                        rr.Commit();
                    }
                    catch (Exception ex)
                    {
                        rr.Rollback();
                        MessageBox.Show(ex.Message);
                    }
                }
                for (int ii = 0; ii <= 2; ii++)
                {
                    int[] u = new int[3] { 22, 23, 24 };
                    FbTransaction rr = (FbTransaction)sdb.Connection.BeginTransaction();
                    stac.Transaction = rr;
                    stac.Parameters["@date_1"].Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                    stac.Parameters["@date_2"].Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);

                    stac.Parameters["@usl_ok"].Value = u[ii];
                    stac.Parameters["@s_ist"].Value = 2;
                    stac.Parameters["@sl_count"].Direction = System.Data.ParameterDirection.Output;
                    try
                    {
                        FbDataReader dr = stac.ExecuteReader();
                        while (dr.Read())
                            lg12 += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                        dr.Close();
                        rr.Commit();
                    }
                    catch (Exception ex)
                    {
                        rr.Rollback();
                        MessageBox.Show(ex.Message);
                    }
                }

                dsp.CommandText = "get_info_all_schet";
                dsp.CommandType = System.Data.CommandType.StoredProcedure;
                dsp.Parameters.Add("@date_1", FbDbType.Date).Value = Convert.ToDateTime(datePicker1.SelectedDate);
                dsp.Parameters.Add("@date_2", FbDbType.Date).Value = Convert.ToDateTime(datePicker2.SelectedDate);

                dsp.Parameters.Add("@usl_ok", FbDbType.Integer).Value = 30;
                dsp.Parameters.Add("@s_ist", FbDbType.Integer).Value = 2;
                dsp.Parameters.Add("@sl_count", FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                try
                {
                    FbDataReader dr = dsp.ExecuteReader();
                    while (dr.Read())
                        dsp1 += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                    dr.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                // This call adds into dsp1 on top of the DispDb result above.
                pol.CommandText = "get_info_all_schet";
                pol.CommandType = System.Data.CommandType.StoredProcedure;
                pol.Parameters.Add("@date_1", FbDbType.Date).Value = Convert.ToDateTime(datePicker1.SelectedDate);
                pol.Parameters.Add("@date_2", FbDbType.Date).Value = Convert.ToDateTime(datePicker2.SelectedDate);

                pol.Parameters.Add("@usl_ok", FbDbType.Integer).Value = 3;
                pol.Parameters.Add("@s_ist", FbDbType.Integer).Value = 2;
                pol.Parameters.Add("@sl_count", FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                try
                {
                    FbDataReader dr = pol.ExecuteReader();
                    while (dr.Read())
                        dsp1 += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                    dr.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\4.1.xls");
                Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
                // All four counts are shown in thousands; for example, a dsp1 of 1234 becomes
                // 1.234.
                decimal lg121 = Convert.ToDecimal(lg12) / 1000;
                decimal lg111 = Convert.ToDecimal(lg11) / 1000;
                decimal dsp11 = Convert.ToDecimal(dsp1) / 1000;
                decimal amb1 = Convert.ToDecimal(amb) / 1000;
                // Columns 54, 67, 80, 93 and 106 are 13 apart. That matches FillReport's stride
                // for the five GetTable41 fields in BB10:DB21 (columns 54 to 106), so row 9 sits
                // directly above the data columns.
                sheet.Cells[9, 54] = dsp11;
                sheet.Cells[9, 67] = lg111;
                sheet.Cells[9, 80] = lg121;
                sheet.Cells[9, 93] = amb1;
                // The total in column 106 lines up with the fifth field, c1+c2+c3+c4, in the rows
                // below.
                sheet.Cells[9, 106] = lg111 + dsp11 + lg121 + amb1;
                SetPeriod();
                repc.CommandText = "select c1,c2,c3,c4,c1+c2+c3+c4 from GetTable41(@date_1,@date_2) order by id";

                repc.Connection.Open();


                FillReport(sheet.get_Range("BB10", "DB21"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
            }
        }

        /// <summary>
        /// Report 4.2 writes only the GetTable42 rows: five fields at a stride of 13 across BB:DB,
        /// starting at sheet row 9.
        /// </summary>
        private void CreateReport42()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\4.2.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            SetPeriod();
            repc.CommandText = "select c1,c2,c3,c4,c1+c2+c3+c4 from GetTable42(@date_1,@date_2) order by id";

            repc.Connection.Open();


            FillReport(sheet.get_Range("BB9", "DB26"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));

        }
        /// <summary>
        /// Same steps as report 4.2 for GetTable43 and the 4.3 template, whose block ends at row
        /// 31.
        /// </summary>
        private void CreateReport43()
        {
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\4.3.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            SetPeriod();
            repc.CommandText = "select c1,c2,c3,c4,c1+c2+c3+c4 from GetTable43(@date_1,@date_2) order by id";

            repc.Connection.Open();


            FillReport(sheet.get_Range("BB9", "DB31"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));

        }

        private void CreateReport5()
        {
            int comp = Convert.ToInt32(App.Current.config["company"]);
            int c = 0;
            if (comp == 45) c = 2; else c = 1;
            using (var pdb = new DbFramework.DbWorker(PolDb.Current))
            using (var sdb = new DbFramework.DbWorker(StacDb.Current))
            using (var ad = new DbFramework.DbWorker(AmbDbEx.Current))
            using (var dd = new DbFramework.DbWorker(DispDb.Current))
            {

                SqlCommand ama = (SqlCommand)ad.CreateCommand();

                FbCommand dsp = (FbCommand)dd.CreateCommand();
                FbCommand pol = (FbCommand)pdb.CreateCommand();
                FbCommand stac = (FbCommand)sdb.CreateCommand();



                ama.CommandText = "get_info_all_schet";
                ama.CommandType = System.Data.CommandType.StoredProcedure;
                ama.Parameters.Add("@date_1", System.Data.SqlDbType.Date).Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                ama.Parameters.Add("@date_2", System.Data.SqlDbType.Date).Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);
                ama.Parameters.Add("@usl_ok", System.Data.SqlDbType.Int).Value = 4;
                ama.Parameters.Add("@s_ist", System.Data.SqlDbType.Int).Value = c;
                ama.Parameters.Add("@sl_count", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                ama.Parameters.Add("@sl_count_onko", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                ama.ExecuteNonQuery();
                int amb = Convert.ToInt32(ama.Parameters["@sl_count"].Value);
                // amb supplies row 5 and amb2 row 6 of the AmbDbEx column.
                int amb2 = Convert.ToInt32(ama.Parameters["@sl_count_onko"].Value);
                int lg1 = 0;
                int lg11 = 0;
                int lg2 = 0;
                int lg12 = 0;
                int dsp1 = 0;
                int dsp2 = 0;
                int onko = 0;
                int onko2 = 0;
                stac.CommandText = "get_info_all_schet";
                stac.CommandType = System.Data.CommandType.StoredProcedure;
                stac.Parameters.Add("@date_1", FbDbType.Date);
                stac.Parameters.Add("@date_2", FbDbType.Date);
                stac.Parameters.Add("@usl_ok", FbDbType.Integer);
                stac.Parameters.Add("@s_ist", FbDbType.Integer);
                stac.Parameters.Add("@sl_count", FbDbType.Integer);
                // The stac procedure gets a second output parameter here, and every Firebird
                // reader below is read at both column 0 and column 1. A result with only one
                // column makes dr[1] throw, and the catch turns that into a rollback and a
                // message.
                stac.Parameters.Add("@sl_count_onko", FbDbType.Integer);
                // A separate pass for code 11 alone fills onko and onko2. Code 11 is also in the
                // next loop, so the same rows are counted both there, in lg1 and lg2, and here.
                int[] zz = new int[] { 11 };
                for (int ii = 0; ii <= zz.Length - 1; ii++)
                {
                    FbTransaction rr = (FbTransaction)sdb.Connection.BeginTransaction();
                    stac.Transaction = rr;
                    stac.Parameters["@date_1"].Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                    stac.Parameters["@date_2"].Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);

                    stac.Parameters["@usl_ok"].Value = zz[ii];
                    stac.Parameters["@s_ist"].Value = c;
                    stac.Parameters["@sl_count"].Direction = System.Data.ParameterDirection.Output;
                    stac.Parameters["@sl_count_onko"].Direction = System.Data.ParameterDirection.Output;
                    try
                    {
                        FbDataReader dr = stac.ExecuteReader();
                        while (dr.Read())
                        {
                            onko += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                            onko2 += dr[1] is DBNull ? 0 : Convert.ToInt32(dr[1]);
                        }
                        dr.Close();
                        rr.Commit();
                    }
                    catch (Exception ex)
                    {
                        rr.Rollback();
                        MessageBox.Show(ex.Message);
                    }
                }
                // Codes 1, 11 and 12 fill lg1 and lg2, and the following loop's codes 22, 23 and
                // 24 fill lg11 and lg12. Column 0 goes to the first counter of each pair and
                // column 1 to the second.
                for (int ii = 0; ii <= 2; ii++)
                {
                    int[] u = new int[3] { 1, 11, 12 };
                    FbTransaction rr = (FbTransaction)sdb.Connection.BeginTransaction();
                    stac.Transaction = rr;
                    stac.Parameters["@date_1"].Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                    stac.Parameters["@date_2"].Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);

                    stac.Parameters["@usl_ok"].Value = u[ii];
                    stac.Parameters["@s_ist"].Value = c;
                    stac.Parameters["@sl_count"].Direction = System.Data.ParameterDirection.Output;
                    stac.Parameters["@sl_count_onko"].Direction = System.Data.ParameterDirection.Output;
                    try
                    {
                        FbDataReader dr = stac.ExecuteReader();
                        while (dr.Read())
                        {
                            lg1 += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                            lg2 += dr[1] is DBNull ? 0 : Convert.ToInt32(dr[1]);
                        }
                        dr.Close();
                        rr.Commit();
                    }
                    catch (Exception ex)
                    {
                        rr.Rollback();
                        MessageBox.Show(ex.Message);
                    }
                }
                for (int ii = 0; ii <= 2; ii++)
                {
                    int[] u = new int[3] { 22, 23, 24 };
                    FbTransaction rr = (FbTransaction)sdb.Connection.BeginTransaction();
                    stac.Transaction = rr;
                    stac.Parameters["@date_1"].Value = string.Format("{0:dd-MM-yyyy}", datePicker1.SelectedDate);
                    stac.Parameters["@date_2"].Value = string.Format("{0:dd-MM-yyyy}", datePicker2.SelectedDate);

                    stac.Parameters["@usl_ok"].Value = u[ii];
                    stac.Parameters["@s_ist"].Value = c;
                    stac.Parameters["@sl_count"].Direction = System.Data.ParameterDirection.Output;
                    stac.Parameters["@sl_count_onko"].Direction = System.Data.ParameterDirection.Output;
                    try
                    {
                        FbDataReader dr = stac.ExecuteReader();
                        while (dr.Read())
                        {
                            lg11 += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                            lg12 += dr[1] is DBNull ? 0 : Convert.ToInt32(dr[1]);
                        }
                        dr.Close();
                        rr.Commit();
                    }
                    catch (Exception ex)
                    {
                        rr.Rollback();
                        MessageBox.Show(ex.Message);
                    }
                }

                // As in CreateReport31, the DispDb and PolDb results are added together, here into
                // dsp1 for column 0 and dsp2 for column 1.
                dsp.CommandText = "get_info_all_schet";
                dsp.CommandType = System.Data.CommandType.StoredProcedure;
                dsp.Parameters.Add("@date_1", FbDbType.Date).Value = Convert.ToDateTime(datePicker1.SelectedDate);
                dsp.Parameters.Add("@date_2", FbDbType.Date).Value = Convert.ToDateTime(datePicker2.SelectedDate);

                dsp.Parameters.Add("@usl_ok", FbDbType.Integer).Value = 30;
                dsp.Parameters.Add("@s_ist", FbDbType.Integer).Value = c;
                dsp.Parameters.Add("@sl_count", FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                dsp.Parameters.Add("@sl_count_onko", FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                try
                {
                    FbDataReader dr = dsp.ExecuteReader();
                    while (dr.Read())
                    {
                        dsp1 += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                        dsp2 += dr[1] is DBNull ? 0 : Convert.ToInt32(dr[1]);
                    }
                    dr.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                pol.CommandText = "get_info_all_schet";
                pol.CommandType = System.Data.CommandType.StoredProcedure;
                pol.Parameters.Add("@date_1", FbDbType.Date).Value = Convert.ToDateTime(datePicker1.SelectedDate);
                pol.Parameters.Add("@date_2", FbDbType.Date).Value = Convert.ToDateTime(datePicker2.SelectedDate);
                pol.Parameters.Add("@usl_ok", FbDbType.Integer).Value = 3;
                pol.Parameters.Add("@s_ist", FbDbType.Integer).Value = c;
                pol.Parameters.Add("@sl_count", FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                pol.Parameters.Add("@sl_count_onko", FbDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                try
                {
                    FbDataReader dr = pol.ExecuteReader();
                    while (dr.Read())
                    {
                        dsp1 += dr[0] is DBNull ? 0 : Convert.ToInt32(dr[0]);
                        dsp2 += dr[1] is DBNull ? 0 : Convert.ToInt32(dr[1]);
                    }
                    dr.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                // These are plain conversions with no division by 1000, unlike reports 3.1 and
                // 4.1, so the sheet shows whole counts.
                decimal dsp11 = Convert.ToDecimal(dsp1);
                decimal dsp21 = Convert.ToDecimal(dsp2);
                decimal lg111 = Convert.ToDecimal(lg1);
                decimal lg21 = Convert.ToDecimal(lg2);
                decimal lg122 = Convert.ToDecimal(lg11);
                decimal lg22 = Convert.ToDecimal(lg12);
                decimal onko1 = Convert.ToDecimal(onko);
                decimal onko21 = Convert.ToDecimal(onko2);
                decimal amb1 = Convert.ToDecimal(amb);
                decimal amb21 = Convert.ToDecimal(amb2);
                Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\table5.xls");
                Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
                // When c is 1, the block at columns 37 to 85 is filled. When c is 2, row 5 of that
                // block is zeroed and columns 93 to 141 are filled instead. Column 149 gets the
                // overall total either way, and the onko values are not part of any total. For
                // example, lg1 10, lg11 5, dsp1 3 and amb 2 give 20 in column 37 (or 93) and in
                // column 149.
                if (c == 1)
                {
                    sheet.Cells[5, 37] = 0M + lg111 + lg122 + dsp11 + amb1;
                    sheet.Cells[6, 37] = 0M + lg21 + lg22 + dsp21 + amb21;
                    sheet.Cells[5, 45] = amb1;
                    sheet.Cells[6, 45] = amb21;
                    sheet.Cells[5, 53] = dsp11;
                    sheet.Cells[6, 53] = dsp21;
                    sheet.Cells[5, 61] = lg122;
                    sheet.Cells[6, 61] = lg22;
                    sheet.Cells[5, 69] = 0;
                    sheet.Cells[6, 69] = 0;
                    sheet.Cells[5, 77] = lg111;
                    sheet.Cells[6, 77] = lg21;
                    sheet.Cells[5, 85] = onko1;
                    sheet.Cells[6, 85] = onko21;
                    sheet.Cells[5, 149] = 0M + lg111 + lg122 + dsp11 + amb1;
                    sheet.Cells[6, 149] = 0M + (lg21 + lg22 + dsp21 + amb21);

                }
                else
                {
                    sheet.Cells[5, 37] = 0;
                    sheet.Cells[5, 45] = 0;
                    sheet.Cells[5, 53] = 0;
                    sheet.Cells[5, 61] = 0;
                    sheet.Cells[5, 69] = 0;
                    sheet.Cells[5, 77] = 0;
                    sheet.Cells[5, 85] = 0;
                    sheet.Cells[6, 85] = 0;
                    sheet.Cells[5, 93] = 0M + lg111 + lg122 + dsp11 + amb1;
                    sheet.Cells[6, 93] = 0M + lg21 + lg22 + dsp21 + amb21;
                    sheet.Cells[5, 101] = amb1;
                    sheet.Cells[6, 101] = amb21;
                    sheet.Cells[5, 109] = dsp11;
                    sheet.Cells[6, 109] = dsp21;
                    sheet.Cells[5, 117] = lg122;
                    sheet.Cells[6, 117] = lg22;
                    sheet.Cells[5, 125] = 0;
                    sheet.Cells[6, 125] = 0;
                    sheet.Cells[5, 133] = lg111;
                    sheet.Cells[6, 133] = lg21;
                    sheet.Cells[5, 141] = onko;
                    sheet.Cells[6, 141] = onko2;
                    sheet.Cells[5, 149] = 0M + lg111 + lg122 + dsp11 + amb1;
                    sheet.Cells[6, 149] = 0M + lg21 + lg22 + dsp21 + amb21;

                }
                SetPeriod();
                // Fifteen columns in the same order as the header cells. The first group is a
                // total, then c5, c1, c3, a literal 0, c2 and c4. The second group follows the
                // same pattern with c10, c6, c8, 0, c7 and c9, and the grand total comes last. The
                // two 0 columns fall at offsets 33 and 89, which are columns 69 and 125, where the
                // header rows also hold zeros.
                repc.CommandText = "select c1+c2+c3+c5, c5,c1,c3,0,c2,c4,  c6+c7+c8+c10, c10,c6,c8,0,c7,c9,c1+c2+c3+c5+c6+c7+c8+c10 from GetTable5(@date_1,@date_2) order by id";

                repc.Connection.Open();


                // AK7:ES22 starts just under the two header rows. With 15 fields, FillReport4 uses
                // a stride of 8 and reaches column 149 (ES).
                FillReport4(sheet.get_Range("AK7", "ES22"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
            }
        }

        private void CreateReport6()
        {
            // BirthdayUp replaces repc's CommandText and opens and closes repc's connection
            // itself, so it has to finish before SetPeriod and the table query are set up.
            BirthdayUp();
            
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\table6.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            // filter is never changed here, so the query always names GetTable6.
            string filter = "";

            SetPeriod();
            // Thirteen columns: c1 to c5, then the sum of c1, c2, c3 and c5 (c4 is not included),
            // then c6 to c10, then the sum of c6, c7, c8 and c10 (c9 is not included), and finally
            // the total of those eight.
            repc.CommandText = "select c1,c2,c3,c4,c5,c1+c2+c3+c5,c6,c7,c8,c9,c10,c6+c7+c8+c10,c1+c2+c3+c5+c6+c7+c8+c10 from GetTable6" + filter + "(@date_1,@date_2) order by id";

            repc.Connection.Open();


            // AK9:EC51 is 97 columns wide, which matches FillReport2's stride of 8 for 13 fields.
            FillReport2(sheet.get_Range("AK9", "EC51"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }
        /// <summary>
        /// Same steps as table 6, using the table8 template and GetTable8; the template block runs
        /// to row 74.
        /// </summary>
        private void CreateReport8()
        {
            BirthdayUp();
            
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\table8.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            string filter = "";

            SetPeriod();
            repc.CommandText = "select c1,c2,c3,c4,c5,c1+c2+c3+c5,c6,c7,c8,c9,c10,c6+c7+c8+c10,c1+c2+c3+c5+c6+c7+c8+c10 from GetTable8" + filter + "(@date_1,@date_2) order by id";

            repc.Connection.Open();


            FillReport2(sheet.get_Range("AK9", "EC74"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }
        /// <summary>
        /// Table 10 runs BirthdayUp, then writes GetTable10's single column down column AS from row
        /// 5, as decimals, through FillReport3.
        /// </summary>
        private void CreateReport10()
        {
            BirthdayUp();
            
            Excel.Workbook wb = exapp.Workbooks.Add(AppDomain.CurrentDomain.BaseDirectory + @"Templates\table10.xls");
            Excel.Worksheet sheet = (Excel.Worksheet)wb.Worksheets.get__Default(1);
            string filter = "";
            SetPeriod();
            // Unlike the other queries there is no order by, so rows are written in the order the
            // function returns them.
            repc.CommandText = "select c1 from GetTable10" + filter + "(@date_1,@date_2) ";

            repc.Connection.Open();


            FillReport3(sheet.get_Range("AS5", "AS47"), repc.ExecuteReader(System.Data.CommandBehavior.CloseConnection));
        }

        /// <summary>
        /// Fills the dr column of Expertises rows that still have no value, for sank records
        /// reported in the previous or the current calendar year. For each such row it asks the
        /// source database chosen by MTypeId for the case and writes back the date found there.
        /// Afterwards PolDb.Current and StacDb.Current keep the current year's connection strings,
        /// and later reports in the same session use them.
        /// </summary>
        private void BirthdayUp()
        {
            int comp = Convert.ToInt32(App.Current.config["company"]);
            
            // Two passes, first the previous year and then the current one. Each pass uses its own
            // connection strings and its own year filter on sank.
            for (int rr = DateTime.Now.Year - 1; rr <= DateTime.Now.Year; rr++)
            {
                // config.xml is reopened on each pass. The keys read are polconstr and stacconstr
                // with the four-digit year appended.
                ConfigFile configfile = new ConfigFile();
                configfile.Open("config.xml");
                // Only PolDb and StacDb are switched per year; AmbDbEx, DispDb and ActsDb are not
                // changed here. The DbWorkers below are created after the switch, so they connect
                // to that pass's databases.
                PolDb.Current.ConnectionString = configfile["polconstr"+rr.ToString()];
                StacDb.Current.ConnectionString = configfile["stacconstr" + rr.ToString()];
                // All five workers live for one pass and are disposed before the next pass changes
                // the connection strings.
                using (var pdb = new DbFramework.DbWorker(PolDb.Current))
                using (var sdb = new DbFramework.DbWorker(StacDb.Current))
                using (var ad = new DbFramework.DbWorker(AmbDbEx.Current))
                using (var dd = new DbFramework.DbWorker(DispDb.Current))
                using (var ck = new DbFramework.DbWorker(ActsDb.Current))
                {
                    // Selects expertises with no dr yet whose sank record, matched on case id and
                    // act id, has a DATE_REPORT in year rr. rr is an int, so the concatenation
                    // only ever adds digits. Of the six columns, the loop reads only 0
                    // (ForeignId), 1 (the Expertises id) and 3 (MTypeId).
                    repc.CommandText = @"select ForeignId,e.id,Code,MTypeId,ReasonId,ActId
                                      from Acts a
                                      join Expertises e ON a.Id = e.ActId
                                      join sank sa on sa.IDCASE = e.ForeignId and sa.ID_AKT = e.ActId
                                      join Sanctions s on s.Id = e.SanctionId
                                      where dr is null and year(sa.DATE_REPORT) ="+rr.ToString();
                    // Opened without CloseConnection and closed explicitly at the end of the pass.
                    // The updates run on ck's separate connection, because a SqlConnection
                    // normally allows only one open reader at a time and rdr is open for the whole
                    // loop.
                    repc.Connection.Open();
                    SqlDataReader rdr = repc.ExecuteReader();
                    while (rdr.Read())
                    {
                        // MTypeId picks the source database. StacDb gets codes 1, 11, 12, 22, 23
                        // and 24, DispDb gets 30 and 300 to 307 except 305 and 306, PolDb gets 3
                        // and AmbDbEx gets 4. These are the same codes the report methods pass as
                        // usl_ok, plus the 300 range for DispDb. Any other code is skipped, so its
                        // dr stays null and the row is selected again on the next run.
                        switch (rdr.GetInt32(3))
                        {
                            case 1:
                            case 11:
                            case 12:
                            case 22:
                            case 23:
                            case 24:
                                // A new command is built for each expertise. Its @dr output is
                                // declared, but the date is read from column 7 of the returned
                                // rows.
                                FbCommand stac = (FbCommand)sdb.CreateCommand();

                                stac.CommandText = "get_info_sluch";
                                stac.CommandType = System.Data.CommandType.StoredProcedure;
                                // ForeignId is read as Int32 and sent as a BigInt parameter.
                                stac.Parameters.Add("@idcase", FbDbType.BigInt).Value = rdr.GetInt32(0);
                                stac.Parameters.Add("@dr", FbDbType.Date).Direction = System.Data.ParameterDirection.Output;
                                try
                                {
                                    FbDataReader dr = stac.ExecuteReader();
                                    while (dr.Read())
                                    {
                                        // Only a non-null date updates Expertises. If the
                                        // procedure returns several dated rows, each one runs the
                                        // update and the last date is the one that stays.
                                        if (!(dr[7] is DBNull))
                                        {
                                            // The update runs on ck's ActsDb connection with no
                                            // transaction, so each update takes effect as soon as
                                            // it executes.
                                            SqlCommand upd = (SqlCommand)ck.CreateCommand();
                                            upd.CommandText = "Update Expertises set dr=@dr  where id=@id";
                                            upd.Parameters.AddWithValue("@dr", Convert.ToDateTime(dr[7]));
                                            upd.Parameters.AddWithValue("@id", rdr.GetInt32(1));
                                            upd.ExecuteNonQuery();
                                        }
                                    }
                                    dr.Close();
                                }
                                catch (Exception e)
                                {
                                    // The failure is shown to the user, with the pass's year, and
                                    // the loop moves on to the next expertise; this row's dr stays
                                    // null.
                                    MessageBox.Show("База стационара " + Convert.ToString(rr) + " не обновлена , невозможно получить данные");
                                    MessageBox.Show(e.Message);
                                }

                                break;
                            case 30:
                            case 300:
                            case 301:
                            case 302:
                            case 303:
                            case 304:
                            case 307:
                                // Same lookup against the DispDb database. This database is not
                                // switched per year, so both passes query the same one.
                                FbCommand dsp = (FbCommand)dd.CreateCommand();
                                dsp.CommandText = "get_info_sluch";
                                dsp.CommandType = System.Data.CommandType.StoredProcedure;
                                dsp.Parameters.Add("@idcase", FbDbType.BigInt).Value = rdr.GetInt32(0);
                                dsp.Parameters.Add("@dr", FbDbType.Date).Direction = System.Data.ParameterDirection.Output;
                                try
                                {
                                    FbDataReader dr = dsp.ExecuteReader();
                                    while (dr.Read())
                                    {
                                        if (!(dr[7] is DBNull))
                                        {
                                            SqlCommand upd = (SqlCommand)ck.CreateCommand();
                                            upd.CommandText = "Update Expertises set dr=@dr  where id=@id";
                                            upd.Parameters.AddWithValue("@dr", Convert.ToDateTime(dr[7]));
                                            upd.Parameters.AddWithValue("@id", rdr.GetInt32(1));
                                            upd.ExecuteNonQuery();
                                        }
                                    }
                                    dr.Close();
                                }
                                catch (Exception e)
                                {
                                    // This message carries no year, because the DispDb source is
                                    // the same in both passes.
                                    MessageBox.Show("База ДД не обновлена , невозможно получить данные");
                                    MessageBox.Show(e.Message);
                                }

                                break;
                            case 3:
                                // Same lookup against the PolDb database for the current pass's
                                // year.
                                FbCommand pol = (FbCommand)pdb.CreateCommand();
                                pol.CommandText = "get_info_sluch";
                                pol.CommandType = System.Data.CommandType.StoredProcedure;
                                pol.Parameters.Add("@idcase", FbDbType.BigInt).Value = rdr.GetInt32(0);
                                pol.Parameters.Add("@dr", FbDbType.Date).Direction = System.Data.ParameterDirection.Output;
                                try
                                {
                                    FbDataReader dr = pol.ExecuteReader();
                                    while (dr.Read())
                                    {
                                        if (!(dr[7] is DBNull))
                                        {
                                            SqlCommand upd = (SqlCommand)ck.CreateCommand();
                                            upd.CommandText = "Update Expertises set dr=@dr  where id=@id";
                                            upd.Parameters.AddWithValue("@dr", Convert.ToDateTime(dr[7]));
                                            upd.Parameters.AddWithValue("@id", rdr.GetInt32(1));
                                            upd.ExecuteNonQuery();
                                        }
                                    }
                                    dr.Close();
                                }
                                catch (Exception e)
                                {
                                    // Shows the pass's year and continues with the next expertise.
                                    MessageBox.Show("База поликлинники " + Convert.ToString(rr) + " не обновлена , невозможно получить данные");
                                    MessageBox.Show(e.Message);
                                }
                                break;
                            case 4:
                                // The AmbDbEx procedure returns the case through output parameters
                                // rather than rows, and only @dr is used here.
                                SqlCommand cmd = (SqlCommand)ad.CreateCommand();
                                cmd.CommandText = "get_info_sluch";
                                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                                cmd.Parameters.Add("@idcase", System.Data.SqlDbType.Int).Value = rdr.GetInt32(0);
                                cmd.Parameters.Add("@sumv", System.Data.SqlDbType.Money).Direction = System.Data.ParameterDirection.Output;
                                cmd.Parameters.Add("@polis", System.Data.SqlDbType.VarChar).Direction = System.Data.ParameterDirection.Output;
                                // VarChar output parameters need a Size or SqlClient refuses to
                                // run the command. The sizes 30, 30 and 50 cap the length of the
                                // strings returned.
                                cmd.Parameters["@polis"].Size = 30;
                                cmd.Parameters.Add("@nHistory", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.Output;
                                cmd.Parameters.Add("@date_1", System.Data.SqlDbType.DateTime).Direction = System.Data.ParameterDirection.Output;
                                cmd.Parameters.Add("@date_2", System.Data.SqlDbType.DateTime).Direction = System.Data.ParameterDirection.Output;
                                cmd.Parameters.Add("@ds", System.Data.SqlDbType.VarChar).Direction = System.Data.ParameterDirection.Output;
                                cmd.Parameters["@ds"].Size = 30;
                                cmd.Parameters.Add("@usl_ok", System.Data.SqlDbType.VarChar).Direction = System.Data.ParameterDirection.Output;
                                cmd.Parameters["@usl_ok"].Size = 50;
                                cmd.Parameters.Add("@dr", System.Data.SqlDbType.DateTime).Direction = System.Data.ParameterDirection.Output;
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                    // A missing date comes back as DBNull and leaves the expertise
                                    // untouched.
                                    if (!(cmd.Parameters["@dr"].Value is DBNull))
                                    {
                                        SqlCommand upd = (SqlCommand)ck.CreateCommand();
                                        upd.CommandText = "Update Expertises set dr=@dr  where id=@id";
                                        upd.Parameters.AddWithValue("@dr", Convert.ToDateTime(cmd.Parameters["@dr"].Value));
                                        upd.Parameters.AddWithValue("@id", rdr.GetInt32(1));
                                        upd.ExecuteNonQuery();
                                    }
                                }
                                catch (Exception e)
                                {
                                    MessageBox.Show("База скорой не обновлена , невозможно получить данные");
                                    MessageBox.Show(e.Message);
                                }

                                break;
                        }
                    }
                    // Closing the connection also ends rdr. It has to happen before the next pass
                    // opens the connection again and before a report's Open reuses repc.
                    repc.Connection.Close();
                }
            }   
        }
    }
}
