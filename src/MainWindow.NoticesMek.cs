/*
 * Builds one Excel notification workbook per medical organisation that has type-1 sanctions
 * reported in the month and year chosen in the window. Uved_Bradaza first reads the distinct MCOD
 * and ShortName pairs, then for each code fills a copy of a template with the organisation's name,
 * its glvrach value and the text of comboBox3. It then fills one sheet row per act, chosen by the
 * act's MTypeId, with the act number, start date and the sum of the largest sanction per case. Two
 * act types also call a Firebird stored procedure for extra sums. Each workbook is saved under a
 * year and month folder before Excel is closed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.Common;
using System.Data.Sql;
using DbFramework;
using System.IO;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Security.Policy;
using System.Windows.Media.TextFormatting;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Office.Interop.Excel;
using ExcelApp = Microsoft.Office.Interop.Excel;

namespace ActsExpertise
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Runs synchronously on the calling thread and opens one Excel instance per organisation
        /// code in turn, so it blocks until every workbook is saved. The DataContext must be a
        /// DateView, or the casts below throw InvalidCastException before any query runs.
        /// </summary>
        private void Uved_Bradaza()
        {
            int month = ((DateView)DataContext).Month;
            int year = ((DateView)DataContext).Year;
            // getLastDayOfMonth gives the number of the last day, so for month 4 lastday is "30"
            // and DateEnd falls on the thirtieth of that month.
            string lastday = Convert.ToString(Utils.getLastDayOfMonth(year, month));
            // The dates are built from unpadded numbers such as "year-4-1" and parsed with the
            // current culture. DateStart and DateEnd are used only as the sanction validity window
            // in the act queries and as the report date passed to the stored procedure.
            DateTime DateStart = Convert.ToDateTime(year + "-" + month + "-" + "1");
            DateTime DateEnd = Convert.ToDateTime(year + "-" + month + "-" + lastday);


            int count = 0;
            // Every query in the loop, including the per-act lookups, shares this one command and
            // connection. Each reader is closed before the next ExecuteReader, because a second
            // open reader on the same command is not allowed.
            using (DbWorker wrk = new DbWorker(sank.Current))
            {
                DbCommand cmd = wrk.CreateCommand();
                // Counts the distinct MCOD and ShortName pairs so the arrays below can be sized. This query and
                // the next must use the same filter, or the reader loop can run past the arrays.
                cmd.CommandText = string.Format(@"select count(*)
                                                    from(select MCOD,ShortName
                                                    from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK join MO m on m.Code=a.MedOrgCode
                                                    where MONTH(DATE_REPORT)={0} and YEAR(DATE_REPORT)={1} and S_TIP=1
                                                    group by MCOD,ShortName)as qqq", month, year);
                // The scalar is the row count of the grouped subquery. A value of 0 skips straight
                // to the "no acts" message, and no Excel instance is started.
                count = Convert.ToInt32(cmd.ExecuteScalar());

                if (count > 0)
                {
                    int[] mcod = new int[count];
                    string[] short_mo = new string[count];
                    // Joins MO to get ShortName. The count above uses the same join and grouping,
                    // so the rows read match count.
                    cmd.CommandText = string.Format(@"select MCOD,ShortName
                                                        from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK join MO m on m.Code=a.MedOrgCode
                                                        where MONTH(DATE_REPORT)={0} and YEAR(DATE_REPORT)={1} and S_TIP=1
                                                        group by MCOD,ShortName
                                                        order by MCOD", month, year);
                    // The rows come back ordered by MCOD, so the workbooks are produced in
                    // ascending code order. mcod[t] and short_mo[t] stay paired by the shared
                    // index.
                    DbDataReader reader = cmd.ExecuteReader();
                    int i = 0;
                    while (reader.Read())
                    {
                        mcod[i] = Convert.ToInt32(reader[0]);
                        short_mo[i] = Convert.ToString(reader[1]);
                        i++;
                    }
                    reader.Close();

                    // Each pass produces one workbook for mcod[t]. A failure inside the try block
                    // still closes Excel, but the exception leaves this loop, so later codes get
                    // no file.
                    for (int t = 0; t < count; t++)
                    {
                        string nameMed = "";
                        string glvrach = "";
                        // If MO has no row for the code, nameMed and glvrach stay empty strings
                        // and the header cells are written blank. If there are several rows, the
                        // last one read wins.
                        cmd.CommandText = string.Format(@"select name,glvrach
                                                            from MO
                                                            where Code={0}", mcod[t]);
                        reader = cmd.ExecuteReader();
                        i = 0;
                        while (reader.Read())
                        {
                            nameMed = Convert.ToString(reader[0]);
                            glvrach = Convert.ToString(reader[1]);
                            i++;
                        }
                        reader.Close();

                        // A fresh Excel process is started for each organisation and quit in the
                        // finally block. It is never reused across passes.
                        Microsoft.Office.Interop.Excel.Application excelapp = new Microsoft.Office.Interop.Excel.Application();
                        Microsoft.Office.Interop.Excel.Workbook mybooks = null;
                        try
                        {
                        // The template path is relative to the process's current directory, not to
                        // the executable's folder. Changing the working directory changes which
                        // template is opened.
                        mybooks = excelapp.Workbooks.Open(Environment.CurrentDirectory + "\\Templates\\Уведомление(Астра-мед).xls");
                        Microsoft.Office.Interop.Excel.Worksheet sheet = (Microsoft.Office.Interop.Excel.Worksheet)mybooks.Worksheets[1];
                        // Header cells are set by row and column: row 6 col 2 gets the
                        // organisation name, row 7 col 4 gets glvrach, and row 11 col 2 gets
                        // whatever comboBox3 currently shows.
                        sheet.Cells[6, 2] = nameMed;
                        sheet.Cells[7, 4] = glvrach;
                        sheet.Cells[11, 2] = comboBox3.Text;


                        // Only the act count (column 0) is used, to size the arrays. The inner
                        // subquery groups by IDCASE,usl_ok as in the detail query, so the two row
                        // counts match.
                        cmd.CommandText = string.Format(@"select COUNT(*),sum(sum_act)
								from(
								select ActNumber,DateStarts,sum(ms)as sum_act,MCOD,MTypeId
                                                            from Acts a join
										(SELECT qqq.IDCASE,Sanctions.Code,Sanctions.Id,ID_AKT,DATE_REPORT,MCOD,ms
											from(
                                                                        SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
																					FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                                                                    where MONTH(DATE_REPORT)={0} and YEAR(DATE_REPORT)={1} and MCOD={2} and type=1 and ('{3}'>=DSsank and ('{4}'<=DEsank or DEsank is null)) and S_IST=1 and S_TIP=1
	                                                                                  group by IDCASE,usl_ok) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                                                                                  where S_SUM=ms and type=1 and ('{3}'>=DSsank and ('{4}'<=DEsank or DEsank is null)) and S_TIP=1  and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms and s2.S_TIP=1)
											group by qqq.IDCASE,Sanctions.Code,Sanctions.Id,ID_AKT,DATE_REPORT,MCOD,ms)as s on a.Id=s.ID_AKT
								where MONTH(DATE_REPORT)={0} and YEAR(DATE_REPORT)={1} and MCOD={2} 
                                group by ActNumber,ReportNumber,DateStarts,MCOD,MTypeId) eee", month, year, mcod[t], DateStart, DateEnd);
                        // The aggregate query always returns exactly one row, so count_act ends as
                        // the number of act groups. When there are none it is 0, the arrays are
                        // empty, and the saved file holds only the header cells.
                        reader = cmd.ExecuteReader();
                        i = 0;
                        int count_act = 0;
                        while (reader.Read())
                        {
                            count_act = Convert.ToInt32(reader[0]);
                            i++;
                        }
                        reader.Close();

                        int[] mcod_names = new int[count_act];
                        string[] anumber_names = new string[count_act];
                        string[] dstarts_names = new string[count_act];
                        decimal[] sum_act_name = new decimal[count_act];
                        int[] mtypeid_name = new int[count_act];

                        // The innermost query takes, per IDCASE and usl_ok, the largest s_sum
                        // among sanctions whose rule is valid for the whole month (DSsank on or
                        // before DateStart, DEsank on or after DateEnd or open). The rows are then
                        // matched back to sank on that sum, with ties broken by the smallest
                        // S_CODE. The outer query sums those maxima per act. For example, a case
                        // with sanctions of 500 and 300 adds 500, so two cases of 500 and 200 give
                        // sum_act 700. There is no ORDER BY, so row order is whatever the server
                        // returns.
                        cmd.CommandText = string.Format(@"								
                                select ActNumber,DateStarts,sum(ms)as sum_act,MCOD,MTypeId
                                                            from Acts a join
										(SELECT qqq.IDCASE,Sanctions.Code,Sanctions.Id,ID_AKT,DATE_REPORT,MCOD,ms
											from(
                                                                        SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
																					FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                                                                    where MONTH(DATE_REPORT)={0} and YEAR(DATE_REPORT)={1} and MCOD={2} and type=1 and ('{3}'>=DSsank and ('{4}'<=DEsank or DEsank is null)) and S_IST=1 and S_TIP=1
	                                                                                  group by IDCASE,usl_ok) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                                                                                  where S_SUM=ms and type=1 and ('{3}'>=DSsank and ('{4}'<=DEsank or DEsank is null)) and S_TIP=1  and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms and s2.S_TIP=1)
											group by qqq.IDCASE,Sanctions.Code,Sanctions.Id,ID_AKT,DATE_REPORT,MCOD,ms)as s on a.Id=s.ID_AKT
								where MONTH(DATE_REPORT)={0} and YEAR(DATE_REPORT)={1} and MCOD={2} 
                                group by ActNumber,ReportNumber,DateStarts,MCOD,MTypeId", month, year, mcod[t], DateStart, DateEnd);
                        reader = cmd.ExecuteReader();
                        i = 0;
                        while (reader.Read())
                        {
                            anumber_names[i] = Convert.ToString(reader[0]);
                            // The start date is kept as dd.MM.yyyy text. That same string is both
                            // written to the sheet and matched against DateStarts in the types 300
                            // and 304 lookups, so the lookup depends on the server accepting this
                            // format.
                            dstarts_names[i] = Convert.ToDateTime(reader[1]).ToString("dd.MM.yyyy");
                            sum_act_name[i] = Convert.ToDecimal(reader[2]);
                            mcod_names[i] = Convert.ToInt32(reader[3]);
                            mtypeid_name[i] = Convert.ToInt32(reader[4]);
                            i++;
                        }
                        reader.Close();

                        // it and iit count the acts of type 3 and type 4 seen so far. The first
                        // act of each type fills its first row, and every later one writes the
                        // second row, so only the last of them stays there.
                        int it = 0;
                        int iit = 0;

                        #region Записи уведомления

                        // Each act writes act number, start date and sum into columns 2, 3 and 4
                        // of the row fixed for its MTypeId. Two acts of the same type, other than
                        // 3 and 4, land on the same row, and the later one overwrites the earlier.
                        for (int tt = 0; tt < count_act; tt++)
                        {
                            int mtypeid = mtypeid_name[tt];
                            // Any MTypeId not listed here falls through the switch and writes
                            // nothing to the sheet.
                            switch (mtypeid)
                            {
                                // Acts of type 30 are counted in count_act but skipped here on
                                // purpose, leaving their rows untouched.
                                case 30:
                                    break;
                                case 1:
                                    sheet.Cells[16, 2] = anumber_names[tt];
                                    sheet.Cells[16, 3] = dstarts_names[tt];
                                    sheet.Cells[16, 4] = sum_act_name[tt];
                                    break;
                                case 11:
                                    sheet.Cells[23, 2] = anumber_names[tt];
                                    sheet.Cells[23, 3] = dstarts_names[tt];
                                    sheet.Cells[23, 4] = sum_act_name[tt];
                                    break;
                                case 12:
                                    sheet.Cells[22, 2] = anumber_names[tt];
                                    sheet.Cells[22, 3] = dstarts_names[tt];
                                    sheet.Cells[22, 4] = sum_act_name[tt];
                                    break;
                                case 3:
                                    // With it at 0 the act goes to row 14. With it at 1 or more it
                                    // goes to row 15.
                                    if (it == 0)
                                    {
                                        sheet.Cells[14, 2] = anumber_names[tt];
                                        sheet.Cells[14, 3] = dstarts_names[tt];
                                        sheet.Cells[14, 4] = sum_act_name[tt];
                                    }
                                    else
                                    {
                                        sheet.Cells[15, 2] = anumber_names[tt];
                                        sheet.Cells[15, 3] = dstarts_names[tt];
                                        sheet.Cells[15, 4] = sum_act_name[tt];

                                    }
                                    it++;
                                    break;
                                case 4:
                                    // Same two-row scheme as type 3, using iit with rows 20 and
                                    // 21.
                                    if (iit == 0)
                                    {
                                        sheet.Cells[20, 2] = anumber_names[tt];
                                        sheet.Cells[20, 3] = dstarts_names[tt];
                                        sheet.Cells[20, 4] = sum_act_name[tt];
                                    }
                                    else
                                    {
                                        sheet.Cells[21, 2] = anumber_names[tt];
                                        sheet.Cells[21, 3] = dstarts_names[tt];
                                        sheet.Cells[21, 4] = sum_act_name[tt];
                                    }
                                    iit++;
                                    break;
                                case 22:
                                    sheet.Cells[18, 2] = anumber_names[tt];
                                    sheet.Cells[18, 3] = dstarts_names[tt];
                                    sheet.Cells[18, 4] = sum_act_name[tt];
                                    break;
                                case 23:
                                    sheet.Cells[19, 2] = anumber_names[tt];
                                    sheet.Cells[19, 3] = dstarts_names[tt];
                                    sheet.Cells[19, 4] = sum_act_name[tt];
                                    break;
                                case 24:
                                    sheet.Cells[17, 2] = anumber_names[tt];
                                    sheet.Cells[17, 3] = dstarts_names[tt];
                                    sheet.Cells[17, 4] = sum_act_name[tt];
                                    break;
                                case 300:
                                    sheet.Cells[24, 2] = anumber_names[tt];
                                    sheet.Cells[24, 3] = dstarts_names[tt];
                                    sheet.Cells[24, 4] = sum_act_name[tt];
                                    // Looks up the USL_OK and S_TIP of this act's sanctions by act
                                    // number and start date. Apostrophes in the act number are
                                    // doubled so the quoted literal stays intact. If several
                                    // groups match, the values from the last row read are the ones
                                    // passed to the procedure.
                                    cmd.CommandText = string.Format(@"select ID_REPORT,USL_OK,S_TIP
                                                        from Acts a join sank s on a.Id=s.ID_AKT
                                                        where MONTH(DATE_REPORT)={0} and YEAR(DATE_REPORT)={1} and MCOD={2} and S_TIP=1
                                                        and ActNumber='{3}' and DateStarts='{4}'
                                                        group by ID_REPORT,USL_OK,S_TIP", month, year, mcod[t], (anumber_names[tt] ?? "").Replace("'", "''"), dstarts_names[tt]);
                                    reader = cmd.ExecuteReader();
                                    i = 0;
                                    int usl_ok = 0;
                                    int id_tip = 0;
                                    while (reader.Read())
                                    {
                                        Convert.ToInt32(reader[0]);
                                        usl_ok = Convert.ToInt32(reader[1]);
                                        id_tip = Convert.ToInt32(reader[2]);
                                        i++;
                                    }
                                    reader.Close();
                                    // Two slots hold up to two result rows from
                                    // get_info_notification. A slot that gets no row stays 0, and
                                    // that 0 is still written to the sheet.
                                    string[] s_n_3006 = new string[2];
                                    decimal[] s_sum_3006 = new decimal[2];
                                    // This second DbWorker connects to the DispDb database, not
                                    // the sank one, and is disposed when the block ends. The cast
                                    // to FbCommand requires that connection to be a Firebird one.
                                    using (DbWorker wrk_ = new DbWorker(DispDb.Current))
                                    {
                                        FbCommand cmd3006 = (FbCommand)wrk_.CreateCommand();
                                        cmd3006.CommandText = "get_info_notification";
                                        cmd3006.CommandType = System.Data.CommandType.StoredProcedure;
                                        cmd3006.Parameters.Add("@mcod", FbDbType.Integer).Value = mcod[t];
                                        cmd3006.Parameters.Add("@date_report", FbDbType.Date).Value = DateEnd;
                                        cmd3006.Parameters.Add("@usl_ok", FbDbType.Integer).Value = usl_ok;
                                        cmd3006.Parameters.Add("@s_tip", FbDbType.Integer).Value = id_tip;
                                        // Output parameters are declared, with a size of 250 for
                                        // the text output. The values used, however, come from
                                        // result set columns 0 (name) and 1 (sum). Only the sums
                                        // reach the sheet.
                                        cmd3006.Parameters.Add("@name_usl_ok", FbDbType.VarChar).Direction = System.Data.ParameterDirection.Output;
                                        cmd3006.Parameters["@name_usl_ok"].Size = 250;
                                        cmd3006.Parameters.Add("@s_sum", FbDbType.Decimal).Direction = System.Data.ParameterDirection.Output;
                                        FbDataReader reader3006 = cmd3006.ExecuteReader();
                                        i = 0;
                                        while (reader3006.Read())
                                        {
                                            s_n_3006[i] = Convert.ToString(reader3006[0]);
                                            s_sum_3006[i] = Convert.ToDecimal(reader3006[1]);
                                            i++;
                                        }
                                        // The two sums go to column 4 of rows 25 and 26, below the
                                        // type-300 act row written above.
                                        sheet.Cells[25, 4] = s_sum_3006[0];
                                        sheet.Cells[26, 4] = s_sum_3006[1];
                                    }
                                    break;
                                case 301:
                                    sheet.Cells[33, 2] = anumber_names[tt];
                                    sheet.Cells[33, 3] = dstarts_names[tt];
                                    sheet.Cells[33, 4] = sum_act_name[tt];
                                    break;
                                case 302:
                                    sheet.Cells[32, 2] = anumber_names[tt];
                                    sheet.Cells[32, 3] = dstarts_names[tt];
                                    sheet.Cells[32, 4] = sum_act_name[tt];
                                    break;
                                case 303:
                                    sheet.Cells[27, 2] = anumber_names[tt];
                                    sheet.Cells[27, 3] = dstarts_names[tt];
                                    sheet.Cells[27, 4] = sum_act_name[tt];
                                    break;
                                case 304:
                                    sheet.Cells[28, 2] = anumber_names[tt];
                                    sheet.Cells[28, 3] = dstarts_names[tt];
                                    sheet.Cells[28, 4] = sum_act_name[tt];
                                    // Same act lookup as for type 300, reusing the usl_ok and
                                    // id_tip variables declared there, which are reset to 0 first.
                                    cmd.CommandText = string.Format(@"select ID_REPORT,USL_OK,S_TIP
                                                        from Acts a join sank s on a.Id=s.ID_AKT
                                                        where MONTH(DATE_REPORT)={0} and YEAR(DATE_REPORT)={1} and MCOD={2} and S_TIP=1
                                                        and ActNumber='{3}' and DateStarts='{4}'
                                                        group by ID_REPORT,USL_OK,S_TIP", month, year, mcod[t], (anumber_names[tt] ?? "").Replace("'", "''"), dstarts_names[tt]);
                                    reader = cmd.ExecuteReader();
                                    i = 0;
                                    usl_ok = 0;
                                    id_tip = 0;
                                    while (reader.Read())
                                    {
                                        Convert.ToInt32(reader[0]);
                                        usl_ok = Convert.ToInt32(reader[1]);
                                        id_tip = Convert.ToInt32(reader[2]);
                                        i++;
                                    }
                                    reader.Close();
                                    // Three slots here, filled in result order and written to rows
                                    // 29, 30 and 31 of column 4. Missing rows leave 0 in their
                                    // cells.
                                    string[] s_n_3004 = new string[3];
                                    decimal[] s_sum_3004 = new decimal[3];
                                    using (DbWorker wrk_ = new DbWorker(DispDb.Current))
                                    {
                                        FbCommand cmd3008 = (FbCommand)wrk_.CreateCommand();
                                        cmd3008.CommandText = "get_info_notification";
                                        cmd3008.CommandType = System.Data.CommandType.StoredProcedure;
                                        cmd3008.Parameters.Add("@mcod", FbDbType.Integer).Value = mcod[t];
                                        cmd3008.Parameters.Add("@date_report", FbDbType.Date).Value = DateEnd;
                                        cmd3008.Parameters.Add("@usl_ok", FbDbType.Integer).Value = usl_ok;
                                        cmd3008.Parameters.Add("@s_tip", FbDbType.Integer).Value = id_tip;
                                        cmd3008.Parameters.Add("@name_usl_ok", FbDbType.VarChar).Direction = System.Data.ParameterDirection.Output;
                                        cmd3008.Parameters["@name_usl_ok"].Size = 250;
                                        cmd3008.Parameters.Add("@s_sum", FbDbType.Decimal).Direction = System.Data.ParameterDirection.Output;
                                        FbDataReader reader3008 = cmd3008.ExecuteReader();
                                        i = 0;
                                        while (reader3008.Read())
                                        {
                                            s_n_3004[i] = Convert.ToString(reader3008[0]);
                                            s_sum_3004[i] = Convert.ToDecimal(reader3008[1]);
                                            i++;
                                        }
                                        sheet.Cells[29, 4] = s_sum_3004[0];
                                        sheet.Cells[30, 4] = s_sum_3004[1];
                                        sheet.Cells[31, 4] = s_sum_3004[2];
                                    }
                                    break;
                                case 307:
                                    sheet.Cells[34, 2] = anumber_names[tt];
                                    sheet.Cells[34, 3] = dstarts_names[tt];
                                    sheet.Cells[34, 4] = sum_act_name[tt];
                                    break;
                            }
                        }
                        #endregion
                        #region Сохранение файлов
                        // The folder is relative to the current directory and uses unpadded
                        // numbers, so month 3 gives "...\\year\\3". CreateDirectory also creates
                        // any missing parent folders.
                        string path = "Уведомления\\" + year + "\\" + month;
                        if (!(Directory.Exists(path)))
                        {
                            Directory.CreateDirectory(path);
                        }
                        // Double quotes are stripped from the short name because they are not
                        // allowed in Windows file names. Two codes with the same ShortName write
                        // to the same file, and the later one replaces the earlier.
                        string way = Environment.CurrentDirectory + "\\" + path + "\\" + "Уведомление по МЭК(" + short_mo[t].Replace("\"", "") + ").xls";
                        // xlWorkbookNormal matches the .xls extension. With alerts off, a file with
                        // the same name is overwritten without a prompt.
                        excelapp.DisplayAlerts = false;
                        mybooks.SaveAs(way, XlFileFormat.xlWorkbookNormal);
                        #endregion
                        }
                        finally
                        {
                            // The workbook is closed and Excel quit whether or not the pass succeeded.
                            if (mybooks != null)
                                mybooks.Close(false);
                            // Quit runs after Close, so the Excel process is told to exit even
                            // when opening the template or saving failed.
                            excelapp.Quit();
                        }
                    }
                    // Shown once after every organisation has been processed, and only if no pass
                    // threw an exception.
                    MessageBox.Show("Выгрузка завершена");
                }
                else
                {
                    // Reached only when the count query found no MCOD and ShortName pairs for the
                    // month.
                    MessageBox.Show("За данный период нет актов МЭК");
                }
            }
        }
    }
}
