/*
 * Fills a penalty-order Excel template for one act and one expertise: it computes the fine, writes
 * the organisation, act and fine cells, looks up contract details in the database, and then shows
 * Excel to the user. The fine is the calculator's penalty times the expertise percentage, and it
 * is written in figures and, for cell 34, also in words with kopecks. The contract query is
 * bounded by the act's start and end months.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq.Expressions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using DbFramework;

namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for ActEditing.xaml
    /// </summary>
    public partial class ActEditing : System.Windows.Window
    {
        public void предписание2020(Act act, Expertise exp)
        {
            // The period runs from the first day of the act's start month to the day that
            // Utils.getLastDayOfMonth returns for the end month. The date strings are parsed with
            // the current culture.
            DateTime mo_date1 = Convert.ToDateTime("01-" + act.Month + "-"+ act.Year);
            string lastDay = Convert.ToString(Utils.getLastDayOfMonth(act.YearEnd, act.MonthEnd));
            DateTime mo_date2 = Convert.ToDateTime(lastDay + "-" + act.MonthEnd + "-" + act.YearEnd);
            string excel_template_path = "ПредписаниеМЭЭ_ЭКМП(РГС).xls";
            //СОЗДАНИЕ И ОТКРЫТИЕ ПРИЛОЖЕНИЯ EXCEL
            Microsoft.Office.Interop.Excel.Application ExcelApp = new Microsoft.Office.Interop.Excel.Application();
            // The template is opened from a Templates folder under the current working directory.
            // Type.Missing fills every optional argument of Open.
            Microsoft.Office.Interop.Excel.Workbook objBook = ExcelApp.Workbooks.Open(Environment.CurrentDirectory + "\\Templates\\"
                + excel_template_path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            Worksheet objSheet = (Worksheet)objBook.Worksheets[1];
            // The command and the data reader below both come from this DbWorker. They must be
            // used before the using block disposes it.
            using (DbWorker dby = new DbWorker(sank.Current))
            {
                DbCommand cmd = dby.CreateCommand();
                //Выставленные санкции------------------------------------
                double fine2020;
                IPenaltyCalculator penaltyCalculator = PenaltyCalculator.GetPenaltyCalculator(act.Year, act.Month);
                // The percentage is applied, the result is formatted to two decimals and parsed
                // back. For example, a penalty of 1000 with fine 15 gives 150.00.
                fine2020 = Convert.ToDouble((penaltyCalculator.CalculatePenalty(act) * exp.fine/100).ToString("00.00"));
                string sumowBuk = "";
                int kop;
                // Convert.ToInt32 rounds to the nearest integer, so the fractional part can come
                // out negative. For 12.75 it rounds to 13, giving -25, so kop becomes 75. For
                // 12.25 it gives 25 directly.
                if (Convert.ToInt32((fine2020 - Convert.ToDouble(Convert.ToInt32(fine2020))) * 100) < 0)
                {
                    kop = 100 + Convert.ToInt32((fine2020 - Convert.ToDouble(Convert.ToInt32(fine2020))) * 100);
                }
                else
                {
                    kop = Convert.ToInt32((fine2020 - Convert.ToDouble(Convert.ToInt32(fine2020))) * 100);
                }
                
                objSheet.Cells[18, 5] = act.MedOrg.Name;
                objSheet.Cells[20, 5] = act.MedOrg.GlVrach;
                string r = ""; 
                string s = ""; 

                objSheet.Cells[30, 1] = act.ActNumber;
                objSheet.Cells[30, 2] = exp.Sanction.Code;
                // The same amount is recomputed here and written to two more cells and into the
                // text of cell 34.
                objSheet.Cells[30, 3] = (penaltyCalculator.CalculatePenalty(act) * exp.fine/100).ToString("00.00");
                objSheet.Cells[30, 4] = 1;
                objSheet.Cells[30, 5] = (penaltyCalculator.CalculatePenalty(act) * exp.fine / 100).ToString("00.00");

                objSheet.Cells[32, 5] = (penaltyCalculator.CalculatePenalty(act) * exp.fine/100).ToString("00.00");

                // The ruble part uses a cast, which truncates. For 12.75 this gives 12 руб. 75
                // коп., which pairs correctly with kop.
                sumowBuk = RusNumber.Str((int)fine2020) + "руб.  " + kop + " коп.";

                //Реквизиты договора------
                cmd.CommandText = "select Number,Date from ContractsNumber where MOCode=@moCode and DateS<=@dateS and DateE>=@dateE";
                // Each call adds one named parameter to the shared command.
                Action<string, object> addParam = (name, value) =>
                {
                    DbParameter param = cmd.CreateParameter();
                    param.ParameterName = name;
                    param.Value = value;
                    cmd.Parameters.Add(param);
                };
                addParam("@moCode", act.MedOrgCode);
                addParam("@dateS", mo_date1);
                addParam("@dateE", mo_date2);
                DbDataReader r1 = cmd.ExecuteReader();
                // If several contracts match, the last row read wins. If none match, r and s stay
                // empty in the cell 26 text.
                while (r1.Read())
                {
                    r = r1[0] == DBNull.Value ? "" : r1[0].ToString();
                    s = r1[1] == DBNull.Value ? ""
                        : System.Convert.ToDateTime(r1[1]).ToString("dd.MM.yyyy");
                }
                objSheet.Cells[26, 1] = "В соответствии с частью 1 статьи 41 Федерального закона от 29.11.2010 №326-ФЗ «Об обязательном медицинском страховании в Российской Федерации», договором " + r + " от " + s + "г. на оказание и оплату медицинской помощи по ОМС по результатам "+act.Expert.FullName+" составлен акт: " 
                    + act.ActNumber + ". По актам установлены следующие нарушения в соответствии с перечнем оснований для отказа в оплате медицинской помощи (уменьшения оплаты медицинской помощи), предусматривающие оплату медицинской организацией штрафных санкций:";
                r1.Close();

                objSheet.Cells[34, 1] = "Медицинская организация  обязана в  течение не более 30 (календарных) дней со дня получения настоящего предписания уплатить штраф в размере "
                    + (penaltyCalculator.CalculatePenalty(act) * exp.fine/100).ToString("00.00") + " руб. (" + sumowBuk +").путем перечисления  на текущий счет страховой медицинской организации: "; 
            }
            // Excel is made visible with the filled workbook open for the user.
            ExcelApp.Visible = true;
        }
    }
} 
