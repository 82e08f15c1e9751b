/*
 * Builds a summary report in Excel for one act from the мэк.xls template and leaves the workbook
 * open for the user. It first writes the header fields and one table row per expertise. It then
 * queries the sanctions database for amounts grouped by sanction code. Next it calls a Firebird
 * stored procedure for the service name, count and sum of each case and merges the results by
 * name. Each table grows by copying and inserting its template row, so every later block shifts
 * down by the rows inserted above it; i, j and l carry those counts forward, which is why the
 * steps must run in this order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FirebirdSql.Data.FirebirdClient;
using System.Windows.Markup;
using Microsoft.Office.Interop.Excel;
using System.Data;
using System.ComponentModel;



namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : System.Windows.Window, IComponentConnector, IStyleConnector
    {
        public void мэк_сводныйEx230(Act act)
        {
            var excel = new Microsoft.Office.Interop.Excel.Application();
            // Workbooks.Add with a file path creates a new workbook based on that file, so the
            // template itself is not changed. The path is resolved against the process's current
            // directory.
            var wb = excel.Workbooks.Add(Environment.CurrentDirectory + @"\Templates\" + "мэк.xls");
            Worksheet ws = (Worksheet)wb.Worksheets[1];

            ws.Cells[10, 1] = "№ " + act.ActNumber;
            // Writes the two-digit day in guillemets, then the full month name in the current
            // culture, then the four-digit year followed by the literal letter.
            ws.Cells[10, 3] = act.DateStarts.ToString("«dd» MMMM yyyyг");
            ws.Cells[11, 6] = act.OwnerName;

            ws.Cells[12, 6] = act.MedOrg.Name;

            ws.Cells[14, 6] = act.Period;
            ws.Cells[15, 6] = act.MTypeString;
            ws.Cells[16, 6] = act.FullCountReport;



            // After their loops, i, j and l hold the row counts of the case, sanction and service
            // tables, and later row numbers are computed from them.
            int i = 0, j = 0, l = 0, sankCount = 0;
            decimal k;
            string[] Sanctions = new string[act.Expertises.Count];
            int[] SanctionsId = new int[act.Expertises.Count];
            k = 0;
            for (i = 0; i < act.Expertises.Count; i++)
            {
                Expertise exp = act.Expertises.ElementAt(i);
                k += exp.Event.fp_tp;
                // Every case except the last copies its row and inserts the copy above it, so the
                // template row moves down and stays free for the next case. With 3 cases, rows 32
                // to 34 are filled and everything below shifts down by 2.
                if (i != act.Expertises.Count - 1)
                {
                    ws.Rows[32 + i].Copy();
                    ws.Rows[32 + i].Insert();

                }
                ws.Cells[32 + i, 1] = (i+1)+".";
                ws.Cells[32 + i, 2] = exp.Event.PolicyNumber;
                ws.Cells[32 + i, 3] = exp.Event.Diag;
                ws.Cells[32 + i, 4] = exp.Event.datestart;
                ws.Cells[32 + i, 5] = exp.Event.dateend;
                // Only a SanctionId of 2 or more shows the sanction code and description; any
                // other value writes "-".
                ws.Cells[32 + i, 6] = exp.SanctionId >= 2 ? exp.Sanction.Code : "-";
                ws.Cells[32 + i, 8] = exp.SanctionId >= 2 ? exp.Sanction.Description : "-";
                
                ws.Cells[32 + i, 10] = exp.Event.fp_tp;
                ws.Cells[32 + i, 12] = exp.Event.DocNumber;
                ws.Cells[32 + i, 13] = exp.Event.fp_tp;
                Sanctions[i] = exp.Sanction.Description;
                SanctionsId[i] = exp.Sanction.Id;
            }
            ws.Cells[17, 8] = act.FullSumReport;
            // Replaces the text in rows 19 to 21 whenever any case has sanction id 55, 69 or 70;
            // otherwise the template text stays. Repeated ids simply write the same text again.
            for (i = 0; i < act.Expertises.Count; i++)
            {
                if (SanctionsId[i] == 55)
                {
                    ws.Cells[19, 1] = "Несоответствие данных счета-фактуры реестру оказанной медицинской помощи обнаружено";
                }
                if (SanctionsId[i] == 69)
                {
                    ws.Cells[20, 1] = "Включение в реестр счетов случаев оказания медицинской помощи по тарифам на оплату медицинской помощи, не соответствующим утвержденным в тарифном соглашении обнаружено";
                }
                if (SanctionsId[i] == 70)
                {
                    ws.Cells[21, 1] = "Включение в реестр счетов случаев оказания медицинской помощи по видам медицинской деятельности, отсутствующим в действующей лицензии медицинской организации не обнаружено";
                }

            }
            // After either loop, i equals the number of expertises, so this cell receives the case
            // count.
            ws.Cells[24, 5] = i;

            ws.Cells[25, 5] = act.FullSumReport - act.fsum - act.nfpsum;
            // Row 32 + i is the row just below the last case row.
            ws.Cells[32 + i, 10] = act.nfpsum;
            using (var adb = new DbFramework.DbWorker(sank.Current))
            {
                // SType is 2 when MTypeId is 4 and 1 otherwise; both queries bind it to @type.
                int SType = 1;
                if (act.MTypeId == 4)
                {
                    SType = 2;
                }
                var dbComm = adb.CreateCommand();
                // Counts the sanction codes that the next query groups by. Both queries use the
                // same filter and parameters, so kol gives the array size for the rows read below.
                // The inner select finds, per case, the largest sum; the outer one keeps the row
                // with it, ties going to the lowest code.
                dbComm.CommandText = @"select count(*)
                                                from
                                                (SELECT count(*)c
                                                from(
                                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                                FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                                where YEAR(DATE_REPORT)=@year and MONTH(DATE_REPORT)=@month and MCOD=@mcod and USL_OK=@uslOk and type=@type and (@dateStartExp>=DSsank and (@dateStartExp<=DEsank or DEsank is null)) and (ID_AKT>0 or ID_AKT is null)
                                                group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                                                where S_SUM=ms and type=@type and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms)
                                                group by Sanctions.Code)qwq
                                                ";
                // Null values are sent as DBNull.Value. The parameters stay on dbComm, so the
                // second query reuses them without adding them again.
                Action<string, object> addParameter = (name, value) =>
                {
                    var parameter = dbComm.CreateParameter();
                    parameter.ParameterName = name;
                    parameter.Value = value ?? DBNull.Value;
                    dbComm.Parameters.Add(parameter);
                };
                addParameter("@month", act.Month);
                addParameter("@year", act.Year);
                addParameter("@mcod", act.MedOrgCode);
                addParameter("@uslOk", act.MTypeId);
                addParameter("@type", SType);
                addParameter("@dateStartExp", act.DateStartExp);

                int kol = Convert.ToInt32(dbComm.ExecuteScalar());
                sankCount = kol;

                dbComm.CommandText = @"SELECT Sanctions.Code,sum(ms)
                                                from(
                                                SELECT IDCASE,max(s_sum)ms,min(S_CODE)mincode
                                                FROM sank join Sanctions on sank.S_OSN=Sanctions.Kod
                                                where YEAR(DATE_REPORT)=@year and MONTH(DATE_REPORT)=@month and MCOD=@mcod and USL_OK=@uslOk and type=@type and (@dateStartExp>=DSsank and (@dateStartExp<=DEsank or DEsank is null)) and (ID_AKT>0 or ID_AKT is null)
                                                group by IDCASE) as qqq join sank on sank.IDCASE=qqq.IDCASE join Sanctions on sank.S_OSN=Sanctions.Kod
                                                where S_SUM=ms and type=@type and S_CODE=(select min(S_CODE) from sank s2 where s2.IDCASE=qqq.IDCASE and s2.S_SUM=ms)
                                                group by Sanctions.Code";
                var dr = dbComm.ExecuteReader();
                decimal[] sum = new decimal[kol];
                string[] Code = new string[kol];
                int ll = 0;
                // Each row fills the next slot of Code and sum, in the order the reader returns
                // them.
                while (dr.Read())
                {
                    Code[ll] = Convert.ToString(dr[0]);
                    sum[ll] = Convert.ToDecimal(dr[1]);
                    ll++;
                }
                // Same copy and insert pattern as the case rows. The block starts at template row
                // 34, shifted down by the i - 1 rows inserted above. With 3 cases it starts at row
                // 36. After the loop, j equals kol. When kol is 0, no row is written and j is set
                // to 1, as the template row stays in place.
                for (j = 0; j < kol; j++)
                {
                    if (j != kol - 1)
                    {
                        ws.Rows[34 + (i - 1)].Copy();
                        ws.Rows[34 + (i - 1)].Insert();
                    }
                    ws.Cells[34 + (i - 1) + j, 8] = Code[j];
                    ws.Cells[34 + (i - 1) + j, 10] = sum[j];
                }
                if (j == 0)
                {
                    j = 1;
                }
            }


            // These arrays use the same indexes as Expertises. A case for which the procedure
            // returns no row keeps a null name, a count of 0 and a sum of 0.
            decimal[] sumv = new decimal[act.Expertises.Count];
            string[] nameusl = new string[act.Expertises.Count];
            int[] kolusl = new int[act.Expertises.Count];
            using (new DbFramework.DbWorker(StacDb.Current))
            {
                using (var conn = new DbFramework.DbWorker(AmbDbEx.Current))
                {
                    using (var DispCon = new DbFramework.DbWorker(DispDb.Current))
                    {
                        FirebirdSql.Data.FirebirdClient.FbCommand DbComm = (FbCommand)DispCon.CreateCommand(); 
                        DbComm.CommandText = "get_info_usl";
                        DbComm.CommandType = System.Data.CommandType.StoredProcedure;
                        // The command is built once and run once per case, with only @id_report
                        // and @idcase changing. The values are read from reader columns 0 to 2,
                        // not from the output parameters; if several rows come back, the last one
                        // wins.
                        DbComm.Parameters.Add("@id_report", FbDbType.Integer);
                        DbComm.Parameters.Add("@idcase", FbDbType.Integer);
                        DbComm.Parameters.Add("@name_usl", FbDbType.VarChar);
                        DbComm.Parameters.Add("@usl_count", FbDbType.Integer);
                        DbComm.Parameters.Add("@sumv", FbDbType.Decimal);
                        for (int ii = 0; ii < act.Expertises.Count; ii++)
                        {
                            DbComm.Parameters["@id_report"].Value = act.IdReport;
                            DbComm.Parameters["@idcase"].Value = act.Expertises.ElementAt(ii).Event.Id;
                            DbComm.Parameters["@name_usl"].Direction = ParameterDirection.Output;
                            DbComm.Parameters["@name_usl"].Size = 250;
                            DbComm.Parameters["@usl_count"].Direction = ParameterDirection.Output;
                            DbComm.Parameters["@sumv"].Direction = ParameterDirection.Output;
                            var adr = DbComm.ExecuteReader();
                            while (adr.Read())
                            {
                                nameusl[ii] = Convert.ToString(adr[0]);
                                kolusl[ii] = Convert.ToInt32(adr[1]);
                                sumv[ii] = Convert.ToDecimal(adr[2]);
                            }
                            adr.Close();
                        }
                    }
                }
            }
            var nameuslres = new string[act.Expertises.Count];
            var kolusl1 = new int[act.Expertises.Count];
            var sum1 = new decimal[act.Expertises.Count];
            nameuslres[0] = nameusl[0];
            int uslCount = 0;
            // Distinct keeps the order of first occurrence, and a null name counts as one entry.
            // For names A, B, A this gives nameuslres A, B and a uslCount of 2.
            foreach (var nu in nameusl.Distinct())
            {
                nameuslres[uslCount] = nu;
                uslCount++;
            }
            // Adds each case's count and sum to the entry with the same name. For counts 1, 2, 3
            // and sums 10, 20, 30 on names A, B, A, entry A gets 4 and 40, and entry B gets 2 and
            // 20.
            for (int ii = 0; ii < act.Expertises.Count; ii++)
            {
                for (int kk = 0; kk < uslCount; kk++)
                {
                    if (nameuslres[kk] == nameusl[ii])
                    {
                        kolusl1[kk] = kolusl1[kk] + kolusl[ii];
                        sum1[kk] = sum1[kk] + sumv[ii];
                    }
                }
            }
            int flag1 = 0;
            // When no sanction rows were found and the first case has sanction id 1, this clears
            // that case's diagnosis cell and sets j to 1. flag1 then lowers every service count
            // written below by one, while the sums stay unchanged.
            if ((sankCount == 0) && (act.Expertises.ElementAt(0).SanctionId == 1))
            {
                ws.Cells[32, 3] = "";
                j = 1;
                flag1 = 1;
            }
            // Uses the same copy and insert pattern, starting at template row 38 shifted by the
            // case and sanction rows inserted earlier. With i = 3 and j = 2, the block starts at
            // row 41.
            for (l = 0; l < uslCount; l++)
            {
                if (l != uslCount - 1)
                {
                    ws.Rows[38 + (i - 1) + (j - 1) + l].Copy();
                    ws.Rows[38 + (i - 1) + (j - 1) + l].Insert();
                }
                ws.Cells[38 + (i - 1) + (j - 1) + l, 1] = nameuslres[l];
                ws.Cells[38 + (i - 1) + (j - 1) + l, 3] = kolusl1[l] - flag1;
                ws.Cells[38 + (i - 1) + (j - 1) + l, 4] = sum1[l];
                ws.Cells[38 + (i - 1) + (j - 1) + l, 5] = kolusl1[l] - flag1;
                ws.Cells[38 + (i - 1) + (j - 1) + l, 6] = sum1[l];
            }

            // After the loop l equals uslCount, so l - 1 is the number of rows inserted in the
            // service block. With i = 3, j = 2 and l = 2, fsum goes to row 48, nfpsum to row 45,
            // the remainder to row 50 and the expert name to row 52.
            ws.Cells[44 + (i - 1) + (j - 1) + (l - 1), 9] = act.fsum;
            ws.Cells[41 + (i - 1) + (j - 1) + (l - 1), 9] = act.nfpsum;
            // Computes the same remainder as cell 25,5: FullSumReport minus fsum minus nfpsum.
            ws.Cells[46 + (i - 1) + (j - 1) + (l - 1), 5] = act.FullSumReport - act.fsum - act.nfpsum;
            ws.Cells[48 + (i - 1) + (j - 1) + (l - 1), 6] = act.Expert.FullName;
            // Shows the Excel window to the user; nothing here saves or closes the workbook.
            excel.Visible = true;
        }

    }
}
