/*
 * Produces, for each medical organisation, an Excel notice of positive-sum sanctions of one type
 * and source in the month and year chosen in the window, and saves it as an .xls file.
 * Uved_Bradaza counts and lists the organisations, then for each one reads header data, opens a
 * new Excel instance on the template and fills one row per act, inserting copies of the template
 * row as it goes. For act type codes 300 and 304 it also calls a Firebird stored procedure through
 * a second DbWorker to get sums for the sub-lines under the act row. All queries on the main
 * database share one DbCommand, so each reader is closed before the next query runs.
 * AddTextParameter supplies the two text parameters the sub-queries use.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Data.SqlClient;
using DbFramework;
using System.Security.Cryptography;
using System.Windows.Interop;
using FirebirdSql.Data.FirebirdClient;
using System.Net.Mail;
using System.Net.Mime;
using System.Reflection;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        
    
        
       
        /// <summary>
        /// Builds and saves one notice per organisation for sanction type s_tip and source s_ist,
        /// then shows a single message. s_tip also picks the header labels, the total caption and
        /// the file name. The period comes from the window's DataContext, so it must hold a
        /// DateView with Month and Year set. With no matching organisations no Excel work is done
        /// and only a message is shown.
        /// </summary>
        void Uved_Bradaza(int s_tip,int s_ist)
        {
            // The casts throw InvalidCastException if DataContext is not a DateView.
            int month = ((DateView)this.DataContext).Month;
            int year = ((DateView)this.DataContext).Year;
            // The last day of the month becomes the day part of date_e, which is later sent to the
            // stored procedure as @date_report.
            string lastDay = Convert.ToString(Utils.getLastDayOfMonth(year, month));

            // The strings are built as year-month-day without zero padding, for example 2023-4-1
            // and 2023-4-30, and parsed by Convert.ToDateTime.
            DateTime date_s = Convert.ToDateTime(year + "-" + month + "-" + 1);
            DateTime date_e = Convert.ToDateTime(year + "-" + month + "-" + lastDay);
            int col = 0;

            using (var worker = new DbWorker(sank.Current))
            {
                DbCommand comm = worker.CreateCommand();
                // The derived table groups by MCOD, so the outer count(*) is the number of
                // distinct organisations. Only sanctions whose USL_OK has a matching MTypes row
                // are counted.
                comm.CommandText = String.Format(@"select count(*)
                                                    from(select MCOD
                                                    from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK
                                                    where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and S_TIP={2} and S_IST={3} and S_SUM>0
                                                    group by MCOD)as qqq", month, year, s_tip, s_ist);
                // The number of distinct organisations sizes id_MO and name_MO. The list query
                // below also joins MO, so an organisation code missing from MO gives fewer rows
                // than col, and col is then cut to the rows read.
                col = System.Convert.ToInt32(comm.ExecuteScalar());
                if (col > 0)
                {
                    int[] id_MO = new int[col];
                    string[] name_MO = new string[col];
                    // Rows are ordered by MCOD, so files are produced in organisation code order.
                    // Grouping on ShortName as well gives one row per code and name pair.
                    comm.CommandText = String.Format(@"select MCOD,ShortName
                                                        from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK join MO m on m.Code=a.MedOrgCode
                                                        where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and S_TIP={2} and S_IST={3} and S_SUM>0
                                                        group by MCOD,ShortName
                                                        order by MCOD", month, year, s_tip, s_ist);
                    // i counts the rows actually read and becomes the loop bound for the
                    // organisations.
                    DbDataReader rd = comm.ExecuteReader();
                    int i = 0;
                    while (rd.Read())
                    {
                        id_MO[i] = Convert.ToInt32(rd[0]);
                        name_MO[i] = Convert.ToString(rd[1]);
                        i++;
                    }
                    rd.Close();
                    col = i;
                    for (int y = 0; y < col; y++)
                    {
                        string glv = "";
                        string vrach = "";
                        // Reads the header fields for one organisation. If no MO row matches, glv
                        // and vrach stay empty and the header cells are left blank. If several
                        // rows match, the last one read is kept.
                        comm.CommandText = String.Format(@"select name,glvrach
                                                            from MO
                                                            where Code={0}", id_MO[y]);
                        rd = comm.ExecuteReader();
                        i = 0;
                        while (rd.Read())
                        {
                            glv = rd[0].ToString();
                            vrach = rd[1].ToString();
                            i++;
                        }
                        rd.Close();
                        // Each organisation gets its own Excel instance, which is closed by Quit
                        // after the file is saved.
                        Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
                        // The template is found relative to the process's current directory, not
                        // the executable's folder.
                        Microsoft.Office.Interop.Excel.Workbook wb = excelApp.Workbooks.Open(System.Environment.CurrentDirectory + @"\Templates\УведомлениеМЭЭ_ЭКМП(Evtatia).xls");
                        excelApp.Visible = false;
                        Microsoft.Office.Interop.Excel.Worksheet ws = (Microsoft.Office.Interop.Excel.Worksheet)wb.Worksheets[1];
                        // The cell positions match the fixed template layout. Row 14 holds the
                        // column captions, and act rows start at row 15.
                        ws.Cells[6, 2] = glv;
                        ws.Cells[7, 4] = vrach;
                        // Row 12 takes the text shown in comboBox3 and the year.
                        ws.Cells[12, 2] = comboBox3.Text;
                        ws.Cells[12, 3] = year + " года.";
                        // Any s_tip other than 2 gets the ЭКМП captions here.
                        ws.Cells[14, 2] = "№ акта " + (s_tip == 2 ? "МЭЭ" : "ЭКМП");
                        ws.Cells[14, 3] = "Дата акта " + (s_tip == 2 ? "МЭЭ" : "ЭКМП");
                        ws.Cells[14, 4] = "Сумма по акту, руб";
                        // Counts the acts of this organisation, meaning groups of ActNumber,
                        // DateStarts, MCOD and MTypeId, so the arrays below can be sized. The
                        // inner query sums per case, using nfptp unless it is -1, in which case
                        // S_SUM is used. For example, a case with nfptp -1 and S_SUM 500 adds 500,
                        // and one with nfptp 120 adds 120. The query ends in a single aggregate
                        // row, and only its count column is read.
                        comm.CommandText = String.Format(@"select COUNT(*)c,sum(sum_act)s
													    from(
													    select ActNumber,DateStarts,sum(ss)as sum_act,MCOD,MTypeId
													    from (
													    select sum(cast((case when e.nfptp=-1 then s.S_SUM else e.nfptp end ) as decimal(15,2)))as ss,
														IDCASE,DateStarts,MCOD,ID_AKT,ActNumber,MTypeId
													    from sank s 
													    join Expertises e on s.ID_AKT=e.ActId and s.IDCASE=e.ForeignId
													    join Acts a on a.Id=s.ID_AKT                                                            
													    where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and MCOD={2} and S_IST={3} and S_TIP={4} and S_SUM>0
													    group by IDCASE,DateStarts,MCOD,ID_AKT,ActNumber,MTypeId)as s
													    group by ActNumber,DateStarts,MCOD,MTypeId)eee", month, year, id_MO[y], s_ist, s_tip);
                        rd = comm.ExecuteReader();
                        i = 0;
                        int count = 0;
                        while (rd.Read())
                        {
                            count = Convert.ToInt32(rd[0]);
                            i++;
                        }
                        rd.Close();
                        // These arrays are sized from the count query. The list query below uses
                        // the same inner text, so it returns exactly count rows. Any change to one
                        // query has to be made in the other, or the indexes below will go out of
                        // range.
                        int[] id_act = new int[count];
                        string[] number = new string[count];
                        string[] date = new string[count];
                        decimal[] sum_ = new decimal[count];
                        int[] usl_ok = new int[count];
                        comm.CommandText = String.Format(@"select ActNumber,DateStarts,sum(ss)as sum_act,MCOD,MTypeId
													    from (
													    select sum(cast((case when e.nfptp=-1 then s.S_SUM else e.nfptp end ) as decimal(15,2)))as ss,
														IDCASE,DateStarts,MCOD,ID_AKT,ActNumber,MTypeId
													    from sank s 
													    join Expertises e on s.ID_AKT=e.ActId and s.IDCASE=e.ForeignId
													    join Acts a on a.Id=s.ID_AKT                                                            
													    where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and MCOD={2} and S_IST={3} and S_TIP={4} and S_SUM>0
													    group by IDCASE,DateStarts,MCOD,ID_AKT,ActNumber,MTypeId)as s
													    group by ActNumber,DateStarts,MCOD,MTypeId",month,year,id_MO[y],s_ist,s_tip);
                        rd = comm.ExecuteReader();
                        i = 0;
                        while (rd.Read())
                        {
                            number[i] = Convert.ToString(rd[0]);
                            // The date is stored as dd.MM.yyyy text. It is used both for the sheet
                            // cell and as the @date_starts parameter in the sub-queries.
                            date[i] = Convert.ToDateTime(rd[1]).ToString("dd.MM.yyyy");
                            sum_[i] = Convert.ToDecimal(rd[2]);
                            // Column 3 is MCOD, and column 4 (MTypeId) selects the label and
                            // layout for the act.
                            id_act[i] = Convert.ToInt32(rd[3]);
                            usl_ok[i] = Convert.ToInt32(rd[4]);
                            i++;
                        }
                        rd.Close();
                        // count_1 is the running number of sub-line rows added so far. summa is
                        // the running total of act sums for the total row.
                        int count_1 = 0;
                        decimal summa = 0;
                        for (int j=0;j<count;j++)
                        {
                            // The buffers are created fresh for every act, so sub-line labels and
                            // sums from one act never carry over to the next. The two-slot and
                            // three-slot sizes match the two sub-lines for code 300 and the three
                            // for code 304.
                            string[] summa_d = new string[2];
                            decimal[] sum_d = new decimal[2];
                            string[] summa_c = new string[3];
                            decimal[] sum_c = new decimal[3];
                            string USL_OK = "";
                            string USL_OK_ = "";
                            string USL_OK__ = "";
                            string USL_OK___ = "";
                            int id_u_o = usl_ok[j];
                            // A code not listed here leaves USL_OK empty. Its act row still gets
                            // number, date and sum, but column 1 stays blank.
                            switch (id_u_o)
                            {
                                case 3:
                                    USL_OK = "Амбулаторная помощь";
                                    break;
                                case 1:
                                    USL_OK = "Стационарная медицинская помощь";
                                    break;
                                case 24:
                                    USL_OK = "Стационарозамещающая медицинская помощь, оказанная в условиях дневного стационара при стационаре";
                                    break;
                                case 22:
                                    USL_OK = "Стационарозамещающая медицинская помощь, оказанная в условиях дневного стационара при поликлинике";
                                    break;
                                case 23:
                                    USL_OK = "Стационарозамещающая медицинская помощь, оказанная в условиях дневного стационара на дому";
                                    break;
                                case 4:
                                    USL_OK = "Скорая медицинская помощь";
                                    break;
                                case 12:
                                    USL_OK = "Медицинская помощь в центре медицинской реабилитации";
                                    break;
                                case 11:
                                    USL_OK = "Высокотехнологичная медицинская помощь";
                                    break;
                                case 300:
                                    USL_OK = "Диспансеризация определенных групп взрослого населения, в том числе: ";
                                    USL_OK_ = "* 1 этап";
                                    USL_OK__ = "* 2 этап";
                                    // Finds the sank USL_OK value for this act. Act number and
                                    // date go in as parameters, while the other filters are
                                    // formatted into the text.
                                    comm.CommandText = String.Format(@"select ID_REPORT,USL_OK,S_TIP
                                                        from Acts a join sank s on a.Id=s.ID_AKT
                                                        where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and MCOD={2} and S_TIP={3} and S_IST={4} and S_SUM>0
                                                        and ActNumber=@act_number and DateStarts=@date_starts
                                                        group by ID_REPORT,USL_OK,S_TIP",month,year,id_MO[y],s_tip,s_ist);
                                    // The command is shared. Clearing before and after keeps these
                                    // parameters away from the parameterless queries that reuse
                                    // comm.
                                    comm.Parameters.Clear();
                                    AddTextParameter(comm, "@act_number", number[j]);
                                    AddTextParameter(comm, "@date_starts", date[j]);
                                    rd = comm.ExecuteReader();
                                    i = 0;
                                    // ty keeps the USL_OK from the last row read. If there are no
                                    // rows it stays 0, and 0 is passed to the procedure.
                                    int ty = 0;
                                    while (rd.Read())
                                    {
                                        int id_re = Convert.ToInt32(rd[0]);
                                        ty = Convert.ToInt32(rd[1]);
                                        i++;
                                    }
                                    rd.Close();
                                    comm.Parameters.Clear();
                                    // The procedure runs on a separate database. The cast needs
                                    // DispDb.Current to give a Firebird command, or it throws
                                    // InvalidCastException.
                                    using (var worker_u = new DbWorker(DispDb.Current))
                                    {
                                        var comm_u = (FbCommand)worker_u.CreateCommand();
                                        comm_u.CommandText = "get_info_notification";
                                        comm_u.CommandType = CommandType.StoredProcedure;
                                        comm_u.Parameters.Add("@mcod", FbDbType.Integer).Value = id_MO[y];
                                        comm_u.Parameters.Add("@date_report", FbDbType.Date).Value = date_e;
                                        comm_u.Parameters.Add("@usl_ok", FbDbType.Integer).Value = ty;
                                        comm_u.Parameters.Add("@s_tip", FbDbType.Integer).Value = s_tip;
                                        // The output parameters are declared for the procedure
                                        // signature. The VarChar output needs a size, and 250 is
                                        // used here. The values written to the sheet come from the
                                        // result rows, not from these parameters.
                                        comm_u.Parameters.Add("@name_usl_ok", FbDbType.VarChar).Direction = ParameterDirection.Output;
                                        comm_u.Parameters["@name_usl_ok"].Size = 250;
                                        comm_u.Parameters.Add("@s_sum", FbDbType.Decimal).Direction = ParameterDirection.Output;
                                        FbDataReader rr_u = comm_u.ExecuteReader();
                                        i = 0;
                                        // Rows fill the two-slot arrays in read order, so the
                                        // procedure must return at most two rows for this call, or
                                        // an IndexOutOfRangeException is thrown. Only the second
                                        // column, the sums in sum_d, reaches the sheet.
                                        while (rr_u.Read())
                                        {
                                            summa_d[i] = Convert.ToString(rr_u[0]);
                                            sum_d[i] = Convert.ToDecimal(rr_u[1]);
                                            i++;
                                        }
                                    }
                                    break;
                                case 303:
                                    USL_OK = "Профилактические медицинские осмотры взрослого населения";
                                    break;
                                case 304:
                                    USL_OK = "Медицинские осмотры несовершеннолетних, в том числе:";
                                    USL_OK_ = "* по профилактическим медицинским осмотрам несовершеннолетних";
                                    USL_OK__ = "* по предварительным медицинским осмотрам несовершеннолетних";
                                    USL_OK___ = "* по периодическим медицинским осмотрам несовершеннолетних";
                                    // This branch matches the code 300 branch, except that the
                                    // value goes into oo and results fill the three-slot buffers.
                                    comm.CommandText = String.Format(@"select ID_REPORT,USL_OK,S_TIP
                                                        from Acts a join sank s on a.Id=s.ID_AKT
                                                        where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and MCOD={2} and S_TIP={3} and S_IST={4} and S_SUM>0
                                                        and ActNumber=@act_number and DateStarts=@date_starts
                                                        group by ID_REPORT,USL_OK,S_TIP",month,year,id_MO[y],s_tip,s_ist);
                                    comm.Parameters.Clear();
                                    AddTextParameter(comm, "@act_number", number[j]);
                                    AddTextParameter(comm, "@date_starts", date[j]);
                                    rd = comm.ExecuteReader();
                                    i = 0;
                                    int oo = 0;
                                    while (rd.Read())
                                    {
                                        int id_re = Convert.ToInt32(rd[0]);
                                        oo = Convert.ToInt32(rd[1]);
                                        i++;
                                    }
                                    rd.Close();
                                    comm.Parameters.Clear();
                                    using (var worker_u = new DbWorker(DispDb.Current))
                                    {
                                        var comm_u = (FbCommand)worker_u.CreateCommand();
                                        comm_u.CommandText = "get_info_notification";
                                        comm_u.CommandType = CommandType.StoredProcedure;
                                        comm_u.Parameters.Add("@mcod", FbDbType.Integer).Value = id_MO[y];
                                        comm_u.Parameters.Add("@date_report", FbDbType.Date).Value = date_e;
                                        comm_u.Parameters.Add("@usl_ok", FbDbType.Integer).Value = oo;
                                        comm_u.Parameters.Add("@s_tip", FbDbType.Integer).Value = s_tip;
                                        comm_u.Parameters.Add("@name_usl_ok", FbDbType.VarChar).Direction = ParameterDirection.Output;
                                        comm_u.Parameters["@name_usl_ok"].Size = 250;
                                        comm_u.Parameters.Add("@s_sum", FbDbType.Decimal).Direction = ParameterDirection.Output;
                                        FbDataReader rr_u = comm_u.ExecuteReader();
                                        i = 0;
                                        // Up to three rows fit here. The first, second and third
                                        // sums go to the three sub-lines under the act row.
                                        while (rr_u.Read())
                                        {
                                            summa_c[i] = Convert.ToString(rr_u[0]);
                                            sum_c[i] = Convert.ToDecimal(rr_u[1]);
                                            i++;
                                        }
                                    }

                                    break;
                                case 302:
                                    USL_OK = "Диспансеризация детей-сирот и детей, оставшихся без попечения родителей, в том числе усыновленных (удочеренных), принятых под опеку (попечительство), в приемную или патронатную семью ";
                                    break;
                                case 301:
                                    USL_OK = "Диспансеризация пребывающих в стационарных учреждениях детей-сирот и детей, находящихся в трудной жизненной ситуации";
                                    break;
                                case 307:
                                    USL_OK = "Профилактическая медицинская помощь (посещения центров здоровья) ";
                                    break;
                            }
                            // Copy followed by Insert on the same row puts a copy of template row
                            // 15 above it, so the formatting is kept and everything below moves
                            // down one row. An act that is not last reserves rows for its own
                            // sub-lines plus one row for the next act: 3 for code 300, 4 for code
                            // 304, 1 otherwise. The last act reserves only its sub-lines, because
                            // the template already has the total row below. For example, with two
                            // plain acts, act 0 inserts one row and act 1 inserts none.
                            if (j != count - 1)
                            {
                                if (usl_ok[j] == 300)
                                {
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                }
                                else if (usl_ok[j] == 304)
                                {
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                }
                                else
                                {
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                }
                            }
                            else
                            {
                                // The codes cannot be equal at once, so two separate ifs act like
                                // an if-else here.
                                if (usl_ok[j] == 300)
                                {
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                }
                                if (usl_ok[j] == 304)
                                {
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                    ws.Rows[15 + j + count_1, Type.Missing].Copy();
                                    ws.Rows[15 + j + count_1, Type.Missing].Insert();
                                }
                            }  
                            // count_1 adds up the extra sub-line rows written so far, so
                            // acts that come later are shifted down by that many rows. For
                            // example, if act 0 is code 300, count_1 becomes 2 and plain act 1
                            // lands on row 15 + 1 + 2 = 18. Rows for codes 300 and 304 use the
                            // same offset.
                            if (usl_ok[j] == 300)
                            {
                                ws.Cells[15 + j + count_1, 1] = USL_OK;
                                ws.Cells[15 + j + count_1, 2] = number[j];
                                ws.Cells[15 + j + count_1, 3] = date[j];
                                ws.Cells[15 + j + count_1, 4] = sum_[j];
                                ws.Cells[(15 + j + count_1) + 1, 1] = USL_OK_;
                                ws.Cells[(15 + j + count_1) + 2, 1] = USL_OK__;
                                // The sub-line sums go in column 4 beside their labels. Column 2
                                // and column 3 stay empty on those rows.
                                ws.Cells[(15 + j + count_1) + 1, 4] = sum_d[0];
                                ws.Cells[(15 + j + count_1) + 2, 4] = sum_d[1];
                                count_1++;
                                count_1++;
                            }
                            else if (usl_ok[j] == 304)
                            {
                                ws.Cells[15 + j + count_1, 1] = USL_OK;
                                ws.Cells[15 + j + count_1, 2] = number[j];
                                ws.Cells[15 + j + count_1, 3] = date[j];
                                ws.Cells[15 + j + count_1, 4] = sum_[j];
                                ws.Cells[(15 + j + count_1) + 1, 1] = USL_OK_;
                                ws.Cells[(15 + j + count_1) + 2, 1] = USL_OK__;
                                ws.Cells[(15 + j + count_1) + 3, 1] = USL_OK___;
                                ws.Cells[(15 + j + count_1) + 1, 4] = sum_c[0];
                                ws.Cells[(15 + j + count_1) + 2, 4] = sum_c[1];
                                ws.Cells[(15 + j + count_1) + 3, 4] = sum_c[2];
                                count_1++;
                                count_1++;
                                count_1++;
                            }
                            else
                            {
                                ws.Cells[15 + j + count_1, 1] = USL_OK;
                                ws.Cells[15 + j + count_1, 2] = number[j];
                                ws.Cells[15 + j + count_1, 3] = date[j];
                                ws.Cells[15 + j + count_1, 4] = sum_[j];
                            }
                            // Only the act total is added. Sub-line sums are a breakdown of it, so
                            // adding them would count them twice.
                            summa += sum_[j];
                        }
                        // The total row is 15 + count + count_1, the row just after the last act
                        // and its sub-lines. For example, with count 2 and one code 300 act,
                        // count_1 is 2 and the total goes to row 19. If an organisation has no
                        // acts after the Expertises join, count is 0 and the total lands on row 15
                        // with a sum of 0.
                        ws.Cells[(16 + (count - 1) + count_1), 1] = (s_tip == 2 ? "Итого к удержанию по результатам медико-экономической экспертизы:" : "Итого к удержанию по результатам экспертизы качества медицинской помощи:");
                        ws.Cells[(16 + (count - 1) + count_1), 4] = summa;
                        // The relative folder path resolves against the current directory, which
                        // is the same base used to build path below.
                        String dir = "Уведомления\\" + year + "\\" + month;
                        if (!System.IO.Directory.Exists(dir))
                        {
                            System.IO.Directory.CreateDirectory(dir);
                        }
                        String NameTpod = "";
                        // An s_tip outside 1 to 3 leaves NameTpod empty, so the file name has
                        // nothing between "по " and the bracket.
                        switch (s_tip)
                        {
                            case 1:
                                NameTpod = "МЭК";
                                break;
                            case 2:
                                NameTpod = "МЭЭ";
                                break;
                            case 3:
                                NameTpod = "ЭКМП";
                                break;
                        }
                        // Double quotes are removed from the short name because Windows does not
                        // allow them in file names. Other characters are kept as they are.
                        string path = System.Environment.CurrentDirectory + @"\" + dir + @"\Уведомление по " + NameTpod + "(" + name_MO[y].Replace("\"", "") + ").xls";
                        // xlWorkbookNormal keeps the legacy .xls format that matches the
                        // extension. With alerts off, an earlier file is overwritten without a
                        // prompt.
                        excelApp.DisplayAlerts = false;
                        wb.SaveAs(path, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, AccessMode: Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange);
                        // Quit closes this organisation's Excel instance before the next
                        // organisation opens a new one.
                        excelApp.Quit();
                    }

                    // The message appears once, after every organisation's file has been saved.
                    MessageBox.Show("Выгрузка завершена");
                }
                else
                {
                    // The message names the sanction type for s_tip 1 to 3. Any other value shows
                    // only the base text.
                    String mes = "За данный период нет актов ";
                    switch (s_tip)
                    {
                        case 1:
                            mes += "МЭК";
                            break;
                        case 2:
                            mes += "МЭЭ";
                            break;
                        case 3:
                            mes += "ЭКМП";
                            break;
                    }
                    MessageBox.Show(mes);
                }
                

            }
        }

        /// <summary>
        /// Adds a provider-specific parameter through comm.CreateParameter. A null value is sent as
        /// an empty string, so the parameter always has a value and the query compares against
        /// text, not NULL.
        /// </summary>
        static void AddTextParameter(DbCommand comm, string name, string value)
        {
            DbParameter par = comm.CreateParameter();
            par.ParameterName = name;
            par.Value = value ?? "";
            comm.Parameters.Add(par);
        }
    }
}
