/*
 * Shows a list of acts for a month range in a grid, lets the user pick one row as the dialog's
 * result, and can export the grid to a new Excel workbook. The constructor fills the grid through
 * the nested row type's GetItems query, filtered by an act-type group and a date window. A
 * double-click copies the picked row's period and ShortName into the public fields and closes the
 * dialog with a true result, so the caller reads m1, y1, m2, y2 and mo afterwards. A right-click
 * builds a string matrix of headers plus rows and writes it to Excel in one assignment.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Excel = Microsoft.Office.Interop.Excel;

namespace ActsExpertise
{
    public partial class ExpList : Window
    {
        /// <summary>
        /// The caller reads these fields as the dialog's result. The constructor seeds them with
        /// the requested range and an empty mo, and a double-click replaces them with the chosen
        /// row's values.
        /// </summary>
        public int m1;
        public int m2;
        public int y1;
        public int y2;
        public string mo;

        /// <summary>
        /// The grid is filled here, inside the constructor, so any query or date-parsing exception
        /// from GetItems propagates out of the new ExpList call.
        /// </summary>
        public ExpList(int Month, int Year, int MonthEnd, int YearEnd, int s_tip)
        {
            InitializeComponent();
            dataGrid1.ItemsSource = ListExp.GetItems(Month, Year, MonthEnd, YearEnd, s_tip);
            m1 = Month;
            y1 = Year;
            m2 = MonthEnd;
            y2 = YearEnd;
            mo = "";
        }

        /// <summary>
        /// Converts a 1-based column number to Excel letters in bijective base 26. For 14: modulo
        /// 13 gives 'N' and the dividend becomes 0, so the result is "N". For 28: modulo 1 gives
        /// 'B', the dividend becomes 1, then modulo 0 gives 'A', so the result is "AB".
        /// </summary>
        private static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = string.Empty;
            while (dividend > 0)
            {
                // Subtracting 1 first is needed because this numbering has no zero digit: 26 must
                // map to 'Z', not carry into a second letter.
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }

        /// <summary>
        /// If no row is selected, the fields keep their current values, yet the dialog still closes
        /// with a true result.
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            object selected = dataGrid1.SelectedItem;
            if (selected != null)
            {
                ListExp item = (ListExp)selected;
                m1 = item.Month;
                y1 = item.Year;
                m2 = item.MonthEnd;
                y2 = item.YearEnd;
                mo = item.ShortName;
            }
            // Setting DialogResult on a window opened with ShowDialog ends the modal loop and
            // returns true to the caller; Close follows.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Opens a visible Excel instance with a fresh workbook and fills its first sheet with the
        /// grid header row and one row per item. The workbook is left open for the user and is not
        /// saved here.
        /// </summary>
        private void dataGrid1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Excel.Application excel = new Excel.Application();
            Excel.Workbook workbook = excel.Workbooks.Add(Type.Missing);
            Excel.Worksheet sheet = (Excel.Worksheet)workbook.Worksheets[1];
            excel.Visible = true;

            int rowCount = dataGrid1.Items.Count;
            int columnCount = dataGrid1.Columns.Count;
            // The target block starts at A1 and spans one header row plus the data rows; with 14
            // columns and 3 items it is "A1":"N4", matching the 4×14 cells array.
            Excel.Range range = sheet.Range["A1", GetExcelColumnName(columnCount) + (rowCount + 1)];
            string[,] cells = new string[rowCount + 1, columnCount];

            for (int column = 0; column < columnCount; column++)
            {
                // Row 0 of the matrix holds the column headers in grid order.
                cells[0, column] = dataGrid1.Columns[column].Header.ToString();
            }

            int row = 1;
            // Rows are taken from ItemsSource, not from the grid's displayed items, so the order
            // and row set are those of the collection.
            foreach (object source in dataGrid1.ItemsSource)
            {
                ListExp item = (ListExp)source;
                for (int column = 0; column < columnCount; column++)
                {
                    // The property-to-cell mapping uses fixed indices 0–13. The array is only
                    // columnCount wide, so the grid needs at least fourteen columns, and its
                    // header order must match this order for headers and values to line up.
                    cells[row, 0] = item.Num_Act.ToString();
                    cells[row, 1] = item.Date_Act.ToShortDateString();
                    cells[row, 2] = item.Month.ToString();
                    cells[row, 3] = item.Year.ToString();
                    cells[row, 4] = item.MonthEnd.ToString();
                    cells[row, 5] = item.YearEnd.ToString();
                    cells[row, 6] = item.ShortName.ToString();
                    cells[row, 7] = item.expT.ToString();
                    cells[row, 8] = item.mT.ToString();
                    cells[row, 9] = item.reason.ToString();
                    cells[row, 10] = item.ExpFullName.ToString();
                    cells[row, 11] = item.ExpSpecName.ToString();
                    cells[row, 12] = item.SUMV.ToString();
                    cells[row, 13] = item.S_SUM.ToString();
                }
                row++;
            }
            // Assigning the whole 2D array to Value2 writes every cell in a single interop call
            // instead of one call per cell.
            range.Value2 = cells;
        }

        /// <summary>
        /// One row of the act list, bound to the grid and read back by the double-click and export
        /// handlers.
        /// </summary>
        private class ListExp
        {
            public string Num_Act { get; set; }
            public DateTime Date_Act { get; set; }
            public int Month { get; set; }
            public int Year { get; set; }
            public int MonthEnd { get; set; }
            public int YearEnd { get; set; }
            public string ShortName { get; set; }
            public string expT { get; set; }
            public string mT { get; set; }
            public string reason { get; set; }
            public string ExpFullName { get; set; }
            public string ExpSpecName { get; set; }
            public decimal SUMV { get; set; }
            public decimal S_SUM { get; set; }

            /// <summary>
            /// Runs one grouped query over acts joined with their lookup tables and sank rows. Each
            /// group yields one item whose S_SUM and SUMV are sums over its sank rows.
            /// </summary>
            public static ObservableCollection<ListExp> GetItems(int Month, int Year, int MonthEnd, int YearEnd, int s_tip)
            {
                ObservableCollection<ListExp> items = new ObservableCollection<ListExp>();
                string filter = "";
                // s_tip 1, 2 and 3 each restrict the acts to a pair of ExpTypeId values. Any other
                // value leaves the filter empty.
                switch (s_tip)
                {
                    case 1:
                        filter = "(ExpTypeId=6 or ExpTypeId=7)";
                        break;
                    case 2:
                        filter = "(ExpTypeId=0 or ExpTypeId=1)";
                        break;
                    case 3:
                        filter = "(ExpTypeId=3 or ExpTypeId=4)";
                        break;
                }

                // The start date is built day-first, parsed with the current culture, and
                // formatted as yyyyMMdd. For Month 3 and Year 2024, this gives "20240301".
                string dateStart = Convert.ToDateTime("01-" + Month + "-" + Year).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                string lastDay = Convert.ToString(Utils.getLastDayOfMonth(YearEnd, MonthEnd));
                // The end date uses the value from Utils.getLastDayOfMonth as its day part for
                // MonthEnd and YearEnd, and is formatted the same way. The two yyyyMMdd strings
                // bound DateStarts inclusively through BETWEEN.
                string dateEnd = Convert.ToDateTime(lastDay + "-" + MonthEnd + "-" + YearEnd).ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                using (DbFramework.DbWorker worker = new DbFramework.DbWorker(ActsDb.Current))
                {
                    DbCommand command = worker.CreateCommand();
                    // When the configured company is 45, acts are ordered numerically after
                    // removing '/' from ActNumber, so "10" sorts after "9". Otherwise ActNumber
                    // sorts as text, placing "10" before "9". The queries are otherwise identical.
                    if (Convert.ToInt32(App.Current.config["company"]) == 45)
                    {
                        command.CommandText = string.Format("select ActNumber Num_Act,isnull(ReportNumber,'')RepNum,DateStarts Date_Act,Month,Year,MonthEnd,YearEnd,ShortName,expT.Text expT,mT.Text mT,r.Text reason,evr.FullName,evr.Speciality,sum(S_SUM)s_sum,sum(isnull(SUMV,0))sumV\r\n                                                      from Acts a \r\n                                                      join MedOrgs m on m.Code=a.MedOrgCode\r\n                                                      join Experts eVr on evr.ExpertId=a.ExpertId\r\n                                                      join ExpTypes expT on expT.Id=a.ExpTypeId \r\n                                                      join MTypes mT on mT.Id=a.MTypeId \r\n                                                      join Reasons r on r.Id=a.ReasonId\r\n                                                      join sank s on s.ID_AKT=a.Id\r\n                                                    where " + filter + " and DateStarts between '{0}' and '{1}' \r\n                                                    group by ActNumber,ReportNumber,DateStarts,ShortName,expT.Text,mT.Text,r.Text,Month,Year,MonthEnd,YearEnd,evr.FullName,evr.Speciality\r\n                                                    order by cast(replace(ActNumber,'/','') as int),DateStarts", dateStart, dateEnd);
                    }
                    else
                    {
                        command.CommandText = string.Format("select ActNumber Num_Act,isnull(ReportNumber,'')RepNum,DateStarts Date_Act,Month,Year,MonthEnd,YearEnd,ShortName,expT.Text expT,mT.Text mT,r.Text reason,evr.FullName,evr.Speciality,sum(S_SUM)s_sum,sum(isnull(SUMV,0))sumV\r\n                                                      from Acts a \r\n                                                      join MedOrgs m on m.Code=a.MedOrgCode\r\n                                                      join Experts eVr on evr.ExpertId=a.ExpertId\r\n                                                      join ExpTypes expT on expT.Id=a.ExpTypeId \r\n                                                      join MTypes mT on mT.Id=a.MTypeId \r\n                                                      join Reasons r on r.Id=a.ReasonId\r\n                                                      join sank s on s.ID_AKT=a.Id\r\n                                                    where " + filter + " and DateStarts between '{0}' and '{1}' \r\n                                                    group by ActNumber,ReportNumber,DateStarts,ShortName,expT.Text,mT.Text,r.Text,Month,Year,MonthEnd,YearEnd,evr.FullName,evr.Speciality\r\n                                                    order by ActNumber,DateStarts", dateStart, dateEnd);
                    }

                    DbDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        string actNumber = Convert.ToString(reader["Num_Act"]);
                        // Result aliases map to properties here. DateStarts becomes Date_Act,
                        // FullName and Speciality fill the expert fields, and the summed s_sum and
                        // sumV columns become the two decimals.
                        items.Add(new ListExp
                        {
                            Num_Act = actNumber,
                            Date_Act = Convert.ToDateTime(reader["Date_Act"]),
                            S_SUM = Convert.ToDecimal(reader["S_SUM"]),
                            Month = Convert.ToInt32(reader["Month"]),
                            Year = Convert.ToInt32(reader["Year"]),
                            MonthEnd = Convert.ToInt32(reader["MonthEnd"]),
                            YearEnd = Convert.ToInt32(reader["YearEnd"]),
                            ShortName = reader["ShortName"].ToString(),
                            expT = reader["expT"].ToString(),
                            mT = reader["mT"].ToString(),
                            reason = reader["reason"].ToString(),
                            ExpFullName = reader["FullName"].ToString(),
                            ExpSpecName = reader["Speciality"].ToString(),
                            SUMV = Convert.ToDecimal(reader["sumV"])
                        });
                    }
                    return items;
                }
            }
        }
    }
}
