/*
 * Imports an experts list from the first sheet of a chosen .xls workbook into the Experts table.
 * Excel is driven through Interop, one database command is reused for every row, and each row's
 * speciality name is looked up in SpecVr by its code. Experts not yet stored with FromTFOMS=0 are
 * inserted. For the others, only EndDate is updated. Any exception quits Excel and shows an
 * interruption message.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ActsExpertise
{
    public partial class MainWindow : Window
    {
        private void DownloadSprExperts(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "{XLS Files (*.xls)|*.xls";
            if (ofd.ShowDialog() == true)
            {


                Excel.Application ObjExcel = new Excel.Application();
                Excel.Workbook ObjWorkBook = ObjExcel.Workbooks.Open(ofd.FileName, 0, false, 5, "", "", false, Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "", true, false, 0, true, false, false);
                Excel.Worksheet ObjWorkSheet;
                // Sheets is 1-based in Interop, so this is the first worksheet.
                ObjWorkSheet = (Excel.Worksheet)ObjWorkBook.Sheets[1];
                try
                {
                using (DbFramework.DbWorker worker = new DbFramework.DbWorker(sank.Current))
                {
                    
                    var worker2 = worker.CreateCommand();
                    // Data rows start at row 4; 4000 caps the scan when column 3 never goes blank.
                    int start = 4, end = 4000;

                    string STR = "";
                    // Setting end to i also ends the loop, so end becomes the first blank row in
                    // column 3. Example: rows 4–9 filled and row 10 empty gives end = 10, and rows
                    // 4–9 are imported.
                    for (int i = start; i <= end; i++)
                    {
                        if (Convert.ToString((ObjWorkSheet.Cells[i, 3]).Text) == "")
                            end = i;
                    }
                        if (STR == "")
                        {
                            for (int i = start; i < end; i++)
                            {
                                // Joins columns 3–5 with spaces and collapses runs of whitespace,
                                // so an empty middle column leaves no double space.
                                var name = System.Text.RegularExpressions.Regex.Replace(Convert.ToString(ObjWorkSheet.Cells[i, 3].Text) + " " + Convert.ToString(ObjWorkSheet.Cells[i, 4].Text) + " " + Convert.ToString(ObjWorkSheet.Cells[i, 5].Text), @"\s+", " ");
                                name = name.Trim();
                                int id = Convert.ToInt32(Convert.ToString(ObjWorkSheet.Cells[i, 2].Text));
                                DateTime edate = Convert.ToDateTime(Convert.ToString(ObjWorkSheet.Cells[i, 18].Text));
                                DateTime ed = Convert.ToDateTime(Convert.ToString(ObjWorkSheet.Cells[i, 12].Text));
                                int specCode = Convert.ToInt32(Convert.ToString(ObjWorkSheet.Cells[i, 11].Text));
                                string spec = "";
                                // With no matching SpecVr row spec stays empty; with several, the
                                // last one read wins.
                                worker2.CommandText = string.Format("select name from SpecVr where code=" + specCode);
                                // The reader must be closed before the same command runs again.
                                var r = worker2.ExecuteReader();
                                while (r.Read())
                                    spec = r[0].ToString();
                                r.Close();

                                // Counts only records with FromTFOMS=0, matching the flag written
                                // on insert.
                                worker2.CommandText = string.Format("select count(*) from Experts where FromTFOMS=0 and ExpertId=" + id);
                                if (Convert.ToInt32(worker2.ExecuteScalar()) == 0)
                                {
                                    worker2.CommandText = "INSERT INTO Experts (ExpertId,FullName,Speciality,EditingDate,FromTFOMS,EndDate)VALUES (" + id + ",@name,@spec,@edate,0,@ed)";
                                    AddParameter(worker2, "@edate", edate.Date);
                                    AddParameter(worker2, "@ed", ed.Date);
                                    AddParameter(worker2, "@name", name);
                                    AddParameter(worker2, "@spec", spec);
                                    worker2.ExecuteNonQuery();
                                    // Clearing parameters keeps the next row's insert from meeting
                                    // parameter names that are already set.
                                    worker2.Parameters.Clear();
                                }
                                else
                                {
                                    // The update filters on ExpertId alone, so it changes every
                                    // Experts row with that id.
                                    worker2.CommandText = string.Format("UPDATE Experts SET EndDate='" + ed + "' where ExpertId=" + id);
                                    worker2.ExecuteNonQuery();
                                }
                            }
                        // Excel is quit only after all rows are processed; the catch block covers
                        // the failure path.
                        ObjExcel.Quit();
                        System.Windows.MessageBox.Show("Загрузка завершена");
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Необходимо внести экспертов в справочник: " + STR);
                    }
                }
                }
                catch
                {
                    ObjExcel.Quit();
                    System.Windows.MessageBox.Show("Загрузка прервана");
                }
            }


        }

        /// <summary>
        /// Creates the parameter through the command itself, so it is the provider's own parameter
        /// type.
        /// </summary>
        private static void AddParameter(DbCommand command, string parameterName, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
