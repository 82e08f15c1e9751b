/*
 * Builds a per-organization count report in Excel for a chosen month range. A single menu handler
 * opens a workbook from a template and reads the service types from MTypes. It reads from a SQL
 * Server database the organizations active over the whole period. For each organization and each
 * type it calls a stored procedure named get_info_schet on a database chosen by the type id. The
 * returned counts are summed into running totals, written to one sheet row per organization and
 * reset before the next organization; at the end the user either saves the file to a per-year
 * folder or is handed the open Excel window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DbFramework;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Data.SqlClient;
using Excel=Microsoft.Office.Interop.Excel;
using System.Reflection;
using FirebirdSql.Data.FirebirdClient;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs the whole report synchronously, so every query, Excel write and message box happens
        /// on the calling thread before it returns. The template must exist under the current
        /// directory, and the year combo boxes must hold integer text, or Convert.ToInt32 throws
        /// before any database work starts.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Excel.Application app = new Excel.Application();
            // Workbooks.Add with a file path creates a new workbook based on the template, so the
            // template file itself is not written to; the Excel instance stays invisible until one
            // of the final branches shows it.
            Excel.Workbook workBook = app.Workbooks.Add(Environment.CurrentDirectory + "\\Templates\\факт.xls");
            Excel.Worksheet workSheet = (Excel.Worksheet)workBook.Worksheets[1];

            // count2 to count5 are per-organization totals that the inner loop accumulates and
            // that are written and zeroed after each organization; count1 is used as the number of
            // service types.
            int count1 = 0, count2 = 0, count3 = 0, count4 = 0,count5=0;
            
                    // Month numbers come from the combo indices, so item 0 is month 1; an
                    // unselected combo gives month 0, which makes the date conversion below fail.
                    int month1 = comboBox3.SelectedIndex+1;
                    int month2 = MonthEnd.SelectedIndex+1;
                    int year1 = Convert.ToInt32(cmbYear.Text);
                    int year2 = Convert.ToInt32(cmbYearEnd.Text);
                    // The period runs from the first day of the start month to the last day of the
                    // end month, so March 2020 to May 2020 gives dt1 = 1 March 2020 and dt2 = 31
                    // May 2020. Both dates are built as day-month-year text and parsed with the
                    // current culture.
                    DateTime dt1 = Convert.ToDateTime("01" + "-" + month1 + "-" + year1);
                    string lastday = Convert.ToString(Utils.getLastDayOfMonth(year2, month2));
                    DateTime dt2 = Convert.ToDateTime(lastday + '-' + month2 + '-' + year2);

                    using (DbWorker dbWorker = new DbWorker(sank.Current))
                    {
                        DbCommand cmd = dbWorker.CreateCommand();

                        // Only type rows with Id below 300 take part; the same filter is used by
                        // the count and by the select, so the array size matches the rows read.
                        string cb_mek = "where Id<300";

                        cmd.CommandText = string.Format("select count(*) from MTypes {0}", cb_mek);
                        count1 = Convert.ToInt32(cmd.ExecuteScalar());
                        int[] id = new int[count1];
                        int[] uslok = new int[count1];
                        int[] podr = new int[count1];
                        int k = 0; int kstac = 0;
                        cmd.CommandText = string.Format("select * from MTypes {0}", cb_mek);

                        DbDataReader rd;
                        rd = cmd.ExecuteReader();
                        int c = 0;
                        while (rd.Read())
                        {
                            // Only the first column of each MTypes row, the type id, is kept; its
                            // value later selects the database, the call style and which total a
                            // result goes into.
                            id[c] = Convert.ToInt32(rd[0]);
                            c++;
                        }
                        rd.Close();

                        
                        {
                            // Organizations come from a separate SQL Server database whose
                            // connection string is read from the finmonconstr configuration entry.
                            using (SqlConnection sqlConnection = new SqlConnection(App.Current.config["finmonconstr"]))
                            {
                                sqlConnection.Open();
                                SqlCommand sqlCommand = new SqlCommand("", sqlConnection);
                                sqlCommand.Parameters.AddWithValue("@dt1", dt1);
                                sqlCommand.Parameters.AddWithValue("@dt2", dt2);
                                // An organization counts only if it was active for the entire
                                // period: it started on or before dt1 and is either still open or
                                // ended on or after dt2. The list query below uses the same filter
                                // so both agree.
                                sqlCommand.CommandText = @"select COUNT(*)c  from MO  where DateStart<=@dt1 and  (DateEnd is null or DateEnd>=@dt2)";
                                int countMo = Convert.ToInt32(sqlCommand.ExecuteScalar());
                                int[] mo = new int[countMo];
                                string[] mo_name = new string[countMo];
                                // Codes below 100 are shifted into the 450000 range, so code 7
                                // becomes 450007 while 450123 stays as is; this mapped code is
                                // what the procedure receives as @mcod. Ordering by pos2 fixes the
                                // order of the sheet rows.
                                sqlCommand.CommandText = @"select case when Code<100 then cast(code+450000 as int) else code end as code ,Name
                                                  from MO  
                                                  where DateStart<=@dt1 and  (DateEnd is null or DateEnd>=@dt2)
                                                  order by pos2";
         
                                rd = sqlCommand.ExecuteReader();
                                c = 0;
                                while (rd.Read())
                                {
                                    mo[c] = Convert.ToInt32(rd[0]);
                                    mo_name[c] = Convert.ToString(rd[1]);
                                    c++;
                                }
                                rd.Close();
                                // The organization connection is closed once the arrays are
                                // filled; the loops below use only the arrays and the DbWorker
                                // connections.
                                sqlConnection.Close();
               // The outer loop runs over organizations and the inner loop over service types;
               // each organization ends up on its own sheet row.
               for (int ii = 0; ii < countMo; ii++)
               {
                           for (int i = 0; i < count1; i++)
                           {
                               // Four workers are opened for every organization and type pair and
                               // disposed when that pair is done, so the number of connections
                               // opened grows with organizations times types.
                               using (DbWorker dbWorker1 = new DbWorker(PolDb.Current))
                               {
                                   using (DbWorker dbWorckerSt = new DbWorker(StacDb.Current))
                                   {
                                       using (DbWorker dbWorkerEx = new DbWorker(AmbDbEx.Current))
                                       {
                                           using (DbWorker dbWorkerDisp = new DbWorker(DispDb.Current))
                                           {


                                               // These casts fix the provider of each worker:
                                               // AmbDbEx must yield SQL Server commands and DispDb,
                                               // PolDb and StacDb Firebird commands, or an
                                               // InvalidCastException is thrown.
                                               SqlCommand cmd1 = (SqlCommand)dbWorkerEx.CreateCommand();
                                               SqlCommand cmd2 = (SqlCommand)dbWorkerEx.CreateCommand();
                                               FbCommand cmd1stac = (FbCommand)dbWorkerDisp.CreateCommand();
                                               FbCommand cmd2stac = (FbCommand)dbWorkerDisp.CreateCommand();
                                               // The type id picks the source database: 4 goes to
                                               // AmbDbEx through SQL Server, 3 goes to PolDb, and
                                               // 30 or any id from 300 to 309 (integer division by
                                               // 10 gives 30) goes to DispDb. Every other id goes
                                               // to StacDb.
                                               if (id[i] == 4)
                                               {
                                                   cmd1 = (SqlCommand)dbWorkerEx.CreateCommand();
                                               }
                                               else if (id[i] == 3)
                                               {
                                                   cmd1stac = (FbCommand)dbWorker1.CreateCommand();
                                                   cmd2stac = (FbCommand)dbWorker1.CreateCommand();
                                               }
                                               else if (id[i] == 30 || id[i] / 10 == 30)
                                               {
                                                   cmd1stac = (FbCommand)dbWorkerDisp.CreateCommand();
                                                   cmd2stac = (FbCommand)dbWorkerDisp.CreateCommand();
                                               }
                                               else
                                               {
                                                   cmd1stac = (FbCommand)dbWorckerSt.CreateCommand();
                                                   cmd2stac = (FbCommand)dbWorckerSt.CreateCommand();
                                               }
                                               FbTransaction transaction1;
                                               if (id[i] == 4)
                                               {

                                                   // For type 4 the procedure runs on SQL Server with
                                                   // the mapped organization code, the period, the type
                                                   // and the fixed flags @is_mek = 1 and @is_pd = 0.
                                                   // @smo gets kstac, which stays 0. Only the @sl_count
                                                   // output feeds the report.
                                                   cmd1.CommandText = "get_info_schet";
                                                   cmd1.CommandType = CommandType.StoredProcedure;
                                                   cmd1.Parameters.Add("@mcod", SqlDbType.Int).Value = mo[ii];
                                                   cmd1.Parameters.Add("@date_1", SqlDbType.Date).Value = dt1;
                                                   cmd1.Parameters.Add("@date_2", SqlDbType.Date).Value = dt2;
                                                   cmd1.Parameters.Add("@usl_ok", SqlDbType.Int).Value = id[i];
                                                   cmd1.Parameters.Add("@smo", SqlDbType.Int).Value = kstac;
                                                   cmd1.Parameters.Add("@is_mek", SqlDbType.Int).Value = 1;
                                                   cmd1.Parameters.Add("@is_pd", SqlDbType.Int).Value = 0;
                                                   cmd1.Parameters.Add("@summav", SqlDbType.Money).Direction = ParameterDirection.Output;
                                                   cmd1.Parameters.Add("@sl_count", SqlDbType.Int).Direction = ParameterDirection.Output;
                                                   cmd1.ExecuteNonQuery();

                                                   // A DBNull count is skipped; any other value is
                                                   // added to count5, which fills column 8.
                                                   if (!(cmd1.Parameters["@sl_count"].Value is DBNull))
                                                   {
                                                       count5 += Convert.ToInt32(cmd1.Parameters["@sl_count"].Value);
                                                       k ++;
                                                   }
                                               }
                                               else
                                               {
                                                   // A transaction is first started and committed on
                                                   // the StacDb connection. transaction1 and
                                                   // Connection1 are then reassigned to the connection
                                                   // that matches the type id, using the same id rules
                                                   // as above.
                                                   transaction1 = (FbTransaction)dbWorckerSt.Connection.BeginTransaction();
                                                   transaction1.Commit();
                                                   FbConnection Connection1 = (FbConnection)dbWorckerSt.Connection;
                                                   if (id[i] == 3)
                                                   {
                                                       transaction1 = (FbTransaction)dbWorker1.Connection.BeginTransaction();
                                                       Connection1 = (FbConnection)dbWorker1.Connection;
                                                   }
                                                   else if (id[i] == 30 || id[i] / 10 == 30)
                                                   {
                                                       transaction1 = (FbTransaction)dbWorkerDisp.Connection.BeginTransaction();
                                                       Connection1 = (FbConnection)dbWorkerDisp.Connection;
                                                   }
                                                   else
                                                   {
                                                       transaction1 = (FbTransaction)dbWorckerSt.Connection.BeginTransaction();
                                                       Connection1 = (FbConnection)dbWorckerSt.Connection;
                                                   }

                                                   // The Firebird call is built as a new command on the
                                                   // chosen connection inside its transaction. It takes
                                                   // the same inputs as the SQL Server call plus an
                                                   // @ed_col output, and its results are read as rows
                                                   // rather than from output parameters.
                                                   cmd1stac = new FbCommand("get_info_schet", Connection1, transaction1);
                                                   cmd1stac.CommandType = CommandType.StoredProcedure;
                                                   cmd1stac.Parameters.Add("@mcod", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = mo[ii];
                                                   cmd1stac.Parameters.Add("@date_1", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dt1;
                                                   cmd1stac.Parameters.Add("@date_2", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dt2;
                                                   cmd1stac.Parameters.Add("@usl_ok", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = id[i];
                                                   cmd1stac.Parameters.Add("@smo", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = kstac;
                                                   cmd1stac.Parameters.Add("@is_mek", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = 1;
                                                   cmd1stac.Parameters.Add("@is_pd", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Value = 0;
                                                   cmd1stac.Parameters.Add("@summav", FirebirdSql.Data.FirebirdClient.FbDbType.Decimal).Direction = ParameterDirection.Output; ;
                                                   cmd1stac.Parameters.Add("@sl_count", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Direction = ParameterDirection.Output;
                                                   cmd1stac.Parameters.Add("@ed_col", FirebirdSql.Data.FirebirdClient.FbDbType.Integer).Direction = ParameterDirection.Output;
                                                   // If the procedure throws, the message is shown and
                                                   // the loop moves on to the next type, so this
                                                   // organization's totals lack that type's rows and
                                                   // the transaction is not committed.
                                                   try
                                                   {
                                                       rd = cmd1stac.ExecuteReader();

                                                       while (rd.Read())
                                                       {
                                                           // The third column of each returned row is the
                                                           // count; null and non-positive values are skipped.
                                                           if ((rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2])) > 0)
                                                           {
                                                                // Types are grouped into totals: 3 and 30 go to
                                                                // count2 (column 5), 1, 11 and 12 to count3 (column
                                                                // 6), and 22, 23 and 24 to count4 (column 7). Any
                                                                // other id, including 300 to 309 routed to DispDb,
                                                                // adds nothing.
                                                                switch (id[i])
                                                                {
                                                                    case 1: { count3 += rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2]); break; }
                                                                    case 3: { count2 += rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2]); break; }
                                                                    case 11: { count3 += rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2]); break; }
                                                                    case 12: { count3 += rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2]); break; }
                                                                    case 22: { count4 += rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2]); break; }
                                                                    case 23: { count4 += rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2]); break; }
                                                                    case 24: { count4 += rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2]); break; }
                                                                    case 30: { count2 += rd[2] == DBNull.Value ? 0 : Convert.ToInt32(rd[2]); break; }
                                                                }
                                                           }
                                                       }
                                                       rd.Close();
                                                       transaction1.Commit();
                                                   }
                                                   catch (Exception ex) { MessageBox.Show(ex.Message); }
                                               }

                                           }
                                       }
                                   }
                               }
                           }
            

                            // Row 4 + ii holds organization ii, so the first organization lands on
                            // row 4. Columns 1 and 4 get the mapped code and the name, and columns
                            // 5 to 8 get the totals.
                            workSheet.Cells[4 + ii, 1] = mo[ii];
                            workSheet.Cells[4 + ii, 4] = mo_name[ii];
                            workSheet.Cells[4+ii, 5] = count2;
                            workSheet.Cells[4 + ii, 6] = count3;
                            workSheet.Cells[4 + ii, 7] = count4;
                            workSheet.Cells[4 + ii, 8] = count5;
           

                    // Totals are zeroed after writing so that each row counts only its own
                    // organization.
                    count2 = 0;
                    count3 = 0;
                    count4 = 0;
                    count5 = 0;



                            // The title cell uses only the year of the start date and is rewritten
                            // with the same text on every organization pass.
                            workSheet.Cells[1, 1] = "Факт " + dt1.Year + " г. (с учетом МЭК)";
               }
                            }
                        }
                    }

                    // Yes saves the workbook and closes Excel; No leaves the workbook open and
                    // unsaved for the user.
                    if (MessageBox.Show("Хотите сохранить в папку? (если нет программа просто откроет файл)", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes) //расчет закончен, сохроняем покрасивее
                    {
                        // Output goes to a per-year folder under a fixed path, which is created on
                        // first use.
                        string path = @"D:\всякое\fm\" + dt1.Year;
                        if (!System.IO.Directory.Exists(path))
                            System.IO.Directory.CreateDirectory(path);
                        string n = "";
                        // The file name pads the month to two digits and appends the year, so
                        // March 2020 gives факт032020.xls; only the start month and year are used.
                        n = path + "\\факт" + (dt1.Month.ToString().Length == 1 ? "0" + dt1.Month : dt1.Month.ToString()) + dt1.Year + ".xls";

                        app.Visible = true;

                        // xlWorkbookNormal writes the legacy .xls format that matches the
                        // extension. Quit follows at once, so the window made visible just before
                        // closes after saving.
                        workBook.SaveAs(n, Excel.XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        app.Quit();
                    }
                    else
                    {
                        // UserControl hands the Excel instance to the user so it stays open after
                        // this handler returns.
                        app.Visible = true;
                        app.UserControl = true;
                    }
                    // This closing message appears on both branches once all work is done.
                    MessageBox.Show("ВСЁ!!!");
        }
    }
}
