/*
 * Handles the act-editing window's events. A right-click on the expertise grid exports the act
 * through ActToWord. The button saves the act, imports an expert's conclusion from an Excel sheet
 * into the bound Act and the selected Expertise, then saves again. The checkbox moves the act's
 * report date to the first day of the month after DateStarts. SanctionsUpdate shows the act's
 * sanctions and builds a date-filtered query over the cached sanctions.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
        /// <summary>
        /// Any right-button press on the grid starts the Word export, whichever row is under the
        /// pointer.
        /// </summary>
        private void dataGrid1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ActToWord();
        }
        
        private void dse_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// The query picks sanctions whose period contains DateStartExp. An end date equal to
        /// 01.01.0001, the default DateTime, counts as open-ended.
        /// </summary>
        public void SanctionsUpdate(Act act)
        {
            MessageBox.Show(act.Sanctions.ToString());
           var sanctionUser = from s in ActsDb.Current.Sanctions.Values
                               where (act.DateStartExp >= s.DSsank &&
                                     act.DateStartExp <= s.DEsank)
                                     || (act.DateStartExp >= s.DSsank && s.DEsank == Convert.ToDateTime("01.01.0001"))
                               select s;
        }
        /// <summary>
        /// The first Save runs before the import. An exception from LoadEKMP returns early, so the
        /// second Save is skipped and the window stays open. If the user cancels the file dialog,
        /// no exception is thrown, so both saves run and the window can close.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Act a = this.grid1.DataContext as Act;
            // With no current row, the handler falls back to the first item. An empty grid makes
            // Items[0] throw.
            Expertise exp = this.dataGrid1.CurrentItem == null ? (Expertise)this.dataGrid1.Items[0] : (Expertise)this.dataGrid1.CurrentItem;
            int i = 1;
            Save(i,a.ParamGroup);
            try
            {
                LoadEKMP(a,exp);
            }
            catch
            {
                return;
            }
            int i1 = 1;
            Save(i1,a.ParamGroup);
            if (!saveFailed)
            {
                this.DialogResult = true;
            }
        }
        /// <summary>
        /// Builds parameters through IDbCommand, so the same helper works with whatever command the
        /// DbWorker connection creates.
        /// </summary>
        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            IDbDataParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }
        public void LoadEKMP(Act act, Expertise exp)
        {
            //выбор файла, путь
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "{XLS Files (*.xls)|*.xls";
            Nullable<bool> result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true continues. Cancel or close
            // leaves the method without changes.
            if (result == true)
            {
                //загрузка заключения эксперта из файла ЭКМП
                Excel.Application xlsApp = new Excel.Application();
                try
                {
                    // Only the first worksheet is read. Sheets is 1-based in the Excel object
                    // model.
                    Excel.Workbook tb = xlsApp.Workbooks.Open(dlg.FileName, 0, false, 5, "", "", false, Excel.XlPlatform.xlWindows, "", true, false, 0, true, false, false);
                    Excel.Worksheet list = (Excel.Worksheet)tb.Sheets[1];
                    using (var wrk = new DbFramework.DbWorker(sank.Current))
                    {
                        var cmd = wrk.CreateCommand();
                        Excel.Range nAct = list.get_Range("C3", "C3");
                        Excel.Range StartDate = list.get_Range("C4", "C4");
                        Excel.Range ee = list.get_Range("C5", "C5");
                        Excel.Range Address = list.get_Range("C6", "C6");
                        Excel.Range PAddress = list.get_Range("C7", "C7");
                        Excel.Range Captain = list.get_Range("C8", "C8");
                        Excel.Range ImoNumber = list.get_Range("C9", "C9");
                        Excel.Range yNumber = list.get_Range("C10", "C10");
                        Excel.Range Pay = list.get_Range("C11", "C11");
                        Excel.Range WeightPb = list.get_Range("C12", "C12");
                        Excel.Range Owner = list.get_Range("C13", "C13");
                        Excel.Range BrNumber = list.get_Range("C14", "C14");
                        Excel.Range Customer = list.get_Range("C15", "C15");
                        Excel.Range Flag = list.get_Range("C16", "C16");
                        Excel.Range ExpInfo = list.get_Range("C17", "C17");
                        Excel.Range OsnDiag = list.get_Range("C18", "C18");
                        Excel.Range DopDiag = list.get_Range("C19", "C19");
                        Excel.Range Conclusion = list.get_Range("C20", "C20");
                        Excel.Range Rec = list.get_Range("C21", "C21");
                        int i22 = 0;
                        // Both bounds get the same day, so the query matches sanctions whose
                        // period includes DateStartExp. A null DEsank counts as still in force.
                        AddParameter(cmd, "@dateStart", act.DateStartExp);
                        AddParameter(cmd, "@dateEnd", act.DateStartExp);
                        // C21 holds the sanction code, and an empty cell falls back to code 0. A
                        // non-numeric code makes ToInt32 throw, which lands in the catch below.
                        if ((bool)(!(Rec.Text == "")))
                        {
                            AddParameter(cmd, "@kod", System.Convert.ToInt32(Rec.Text));
                            cmd.CommandText = string.Format(@"select *
                            from Sanctions
                            where Kod=@kod and DSsank<=@dateStart and (DEsank>=@dateEnd or DEsank is null)");
                            // ExecuteScalar returns the first column of the first matching row.
                            // With no match it returns null, and Convert.ToInt32 turns that into
                            // 0, so SanctionId becomes 0.
                            i22 = System.Convert.ToInt32(cmd.ExecuteScalar());
                        }
                        else
                        {
                            cmd.CommandText = string.Format(@"select *
                            from Sanctions
                            where Kod=0 and DSsank<=@dateStart and (DEsank>=@dateEnd or DEsank is null)");
                            i22 = System.Convert.ToInt32(cmd.ExecuteScalar());
                        }
                        // Fields are filled by cell position: C3 is the act number, C4 the start
                        // date, C13 DopDoc, C19 the act conclusion, C20 the recommendation, C17
                        // the main diagnosis and C18 the additional diagnosis.
                        // A non-date cell throws here and jumps to the catch before any field
                        // is changed.
                        DateTime dateStarts = System.Convert.ToDateTime(StartDate.Text);
                        act.ActNumber = System.Convert.ToString(nAct.Text);
                        act.DateStarts = dateStarts;
                        act.DopDoc = System.Convert.ToString(Owner.Text);
                        act.Conclusion = System.Convert.ToString(DopDiag.Text);
                        act.Recommendation = System.Convert.ToString(Conclusion.Text);
                        exp.OsnDiag = System.Convert.ToString(ExpInfo.Text);
                        exp.DopDiag = System.Convert.ToString(OsnDiag.Text);
                        exp.SanctionId = i22;

                        // Excel is shut down on the success path too. Otherwise the hidden Excel
                        // process would remain after the import.
                        xlsApp.Quit();
                        MessageBox.Show("Загрузка завершена");
                    }
                }
                catch
                {
                    // Any failure closes Excel, shows a message and passes the error to the
                    // caller, which then neither saves nor closes the window.
                    xlsApp.Quit();
                    MessageBox.Show("Загрузка прервана");
                    // The rethrow keeps the original exception, and Button_Click relies on it to
                    // skip the second save.
                    throw;
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Act a = this.grid1.DataContext as Act;
            if (cb.IsChecked == true)
            {
                // The date is built as a "year-month-01" string. December of year Y gives 1
                // January of Y+1, and March gives 1 April. Unchecking sets ActReportsDate back to
                // DateStarts itself.
                a.ActReportsDate =a.DateStarts.Month==12?Convert.ToDateTime((a.DateStarts.Year + 1)+"-01-01"):Convert.ToDateTime(a.DateStarts.Year + "-" + (a.DateStarts.Month + 1) + "-01");
            }
            else a.ActReportsDate = a.DateStarts;
        }
    }
}
