/*
 * Builds a summary Excel report for an act's expertises from a workbook template. It fills the
 * header, then looks up a care-conditions value for each expertise's event by calling the stored
 * procedure get_info_sluch. That call goes to SQL Server for type 4 and to a Firebird database
 * picked by MTypeId for every other type. It then writes one table row per expertise, with the
 * sanction total for that case read from the sank database. Finally it fills the sanction text
 * lines and the footer totals, and leaves the workbook open in a visible Excel window.
 */
using System;
using System.Linq;
using System.Windows;
using DbFramework;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Dynamic;
using System.Web;
using FirebirdSql.Data.FirebirdClient;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using System.Data.Common;

namespace ActsExpertise
{
    public partial class ActEditing
    {
        /// <summary>
        /// Works in three phases. First the header is filled, then all database lookups fill uslok
        /// while the four DbWorker scopes are open, and only after those scopes close are the table
        /// rows written. The uslok entry for expertise i feeds row 37 + i, so the lookup loop and
        /// the row loop must walk Expertises in the same order.
        /// </summary>
        public void мэк_сводныйEx(Act act)
        {
            // The template path is built from Environment.CurrentDirectory, so the report only
            // opens if the process runs with the Templates folder under its working directory.
            Excel._Application exapp = new Excel.Application();
            Excel._Workbook wb = exapp.Workbooks.Add(Environment.CurrentDirectory + "\\Templates\\мэк123ав.xls");
            Excel._Worksheet ws = (Excel._Worksheet)wb.Worksheets[1];
            //заполнение шапки акта
            ws.Cells[10, 1] = "№ " + act.ActNumber;
            // The day is wrapped in guillemets and the month name comes from the current culture.
            // For example, the 5th of a month gives «05», then the month name, the year and the
            // suffix г.
            ws.Cells[10, 3] = act.DateStarts.ToString("«dd» MMMM yyyyг");
            ws.Cells[11, 6] = act.OwnerName;
            ws.Cells[12, 6] = act.MedOrg.Name;
            ws.Cells[13, 6] = act.ReportNumber;
            ws.Cells[14, 6] = act.Period;
            ws.Cells[15, 6] = act.MTypeString;
            ws.Cells[16, 6] = act.FullCountReport;
            int i = 0;
            decimal tp = 0;
            // These arrays run parallel to Expertises, so index k always refers to the k-th
            // expertise as returned by ElementAt.
            string[] sankname = new string[act.Expertises.Count];
            int[] sankid = new int[act.Expertises.Count];
            decimal[] evsum = new decimal[act.Expertises.Count];
            string[] uslok = new string[act.Expertises.Count];
            int[] slcount = new int[act.Expertises.Count];

            // All four workers stay open until the lookup phase ends and are disposed before any
            // row is written. Only one of them answers get_info_sluch for a given act type.
            using (var pdb = new DbWorker(PolDb.Current))
            {
                using (var sdb = new DbWorker(StacDb.Current))
                {
                    using (var add = new DbWorker(AmbDbEx.Current))
                    {
                        using (var ead = new DbWorker(DispDb.Current))
                        {
                            SqlCommand cmd = (SqlCommand)add.CreateCommand();
                            SqlCommand cmdemp = (SqlCommand)add.CreateCommand();
                            FbCommand cmdp = (FbCommand)ead.CreateCommand();
                            FbCommand cmdpe = (FbCommand)ead.CreateCommand();

                            if (act.MTypeId == 4)
                            {
                                cmd = (SqlCommand)add.CreateCommand();
                            }
                            else
                            {
                                // The Firebird source is chosen by the same three-way rule
                                // wherever it appears. Type 3 goes to PolDb; type 30, or any type
                                // whose integer tenth is 30, goes to DispDb; every other type goes
                                // to StacDb. For example, 305 / 10 = 30, so type 305 uses DispDb.
                                if (act.MTypeId == 3)
                                {
                                    cmdp = (FbCommand)pdb.CreateCommand();
                                    cmdpe = (FbCommand)pdb.CreateCommand();
                                }
                                else if (act.MTypeId == 30 || (act.MTypeId / 10) == 30)
                                {
                                    cmdp = (FbCommand)ead.CreateCommand();
                                    cmdpe = (FbCommand)ead.CreateCommand();
                                }
                                else
                                {
                                    cmdp = (FbCommand)sdb.CreateCommand();
                                    cmdpe = (FbCommand)sdb.CreateCommand();
                                }
                            }

                            // Type 4 acts are looked up on SQL Server through AmbDbEx, with output
                            // parameters rather than a result set.
                            if (act.MTypeId == 4)
                            {

                                cmd.CommandText = "get_info_sluch";
                                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                                cmd.Parameters.Add("@idcase", SqlDbType.Int);
                                cmd.Parameters.Add("@sumv", SqlDbType.Money);
                                cmd.Parameters.Add("@polis", SqlDbType.VarChar);
                                cmd.Parameters.Add("@nHistory", SqlDbType.Int);
                                cmd.Parameters.Add("@date_1", SqlDbType.DateTime);
                                cmd.Parameters.Add("@date_2", SqlDbType.DateTime);
                                cmd.Parameters.Add("@ds", SqlDbType.VarChar);
                                cmd.Parameters.Add("@usl_ok", SqlDbType.VarChar);
                                cmd.Parameters.Add("@dr", SqlDbType.DateTime);

                                // Output directions and sizes are reapplied on every pass, but
                                // only @idcase changes between calls. The VarChar outputs need a
                                // Size, or they cannot carry their values back.
                                for (int ejindex = 0; ejindex < act.Expertises.Count; ejindex++)
                                {
                                    cmd.Parameters["@idcase"].Value = act.Expertises.ElementAt(ejindex).Event.Id;
                                    cmd.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                    cmd.Parameters["@polis"].Direction = ParameterDirection.Output;
                                    cmd.Parameters["@polis"].Size = 30;
                                    cmd.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                    cmd.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                    cmd.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                    cmd.Parameters["@ds"].Direction = ParameterDirection.Output;
                                    cmd.Parameters["@ds"].Size = 30;
                                    cmd.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                    cmd.Parameters["@usl_ok"].Size = 50;
                                    cmd.Parameters["@dr"].Direction = ParameterDirection.Output;
                                    cmd.ExecuteNonQuery();

                                    // Only @usl_ok is kept; the other outputs are filled by the
                                    // procedure but never read here.
                                    uslok[ejindex] = Convert.ToString(cmd.Parameters["@usl_ok"].Value);
                                }
                            }
                            else
                            {
                                // A transaction is started and committed on StacDb before the real
                                // connection is chosen. The transaction variable and connection
                                // are then reassigned by the same MTypeId rule used above.
                                FbTransaction cptran = (FbTransaction)sdb.Connection.BeginTransaction();
                                cptran.Commit();
                                FbConnection con = (FbConnection)sdb.Connection;
                                if (act.MTypeId == 3)
                                {
                                    cptran = (FbTransaction)pdb.Connection.BeginTransaction();
                                    con = (FbConnection)pdb.Connection;
                                }
                                else if (act.MTypeId == 30 || (act.MTypeId / 10) == 30)
                                {
                                    cptran = (FbTransaction)ead.Connection.BeginTransaction();
                                    con = (FbConnection)ead.Connection;
                                }
                                else
                                {
                                    cptran = (FbTransaction)sdb.Connection.BeginTransaction();
                                    con = (FbConnection)sdb.Connection;
                                }
                                // The command is rebuilt here, bound to the chosen connection and
                                // transaction, so the FbCommand objects created earlier are not
                                // used for the call.
                                cmdp = new FbCommand("get_info_sluch", con, cptran);
                                cmdp.CommandType = System.Data.CommandType.StoredProcedure;
                                cmdp.Parameters.Add("@idcase", FbDbType.Integer);
                                cmdp.Parameters.Add("@sumv", FbDbType.Decimal);
                                cmdp.Parameters.Add("@polis", FbDbType.VarChar);
                                cmdp.Parameters.Add("@nHistory", FbDbType.VarChar);
                                cmdp.Parameters.Add("@date_1", FbDbType.Date);
                                cmdp.Parameters.Add("@date_2", FbDbType.Date);
                                cmdp.Parameters.Add("@ds", FbDbType.VarChar);
                                cmdp.Parameters.Add("@usl_ok", FbDbType.VarChar);
                                cmdp.Parameters.Add("@dr", FbDbType.Date);
                                // This commits the setup transaction. Each expertise below runs in
                                // a transaction of its own, which is committed after its rows are
                                // read.
                                cptran.Commit();
                                for (int ejindex = 0; ejindex < act.Expertises.Count; ejindex++)
                                {
                                    // The StacDb begin and commit, and the choice of connection,
                                    // repeat on every pass. Only the transaction assigned to
                                    // cmdp.Transaction is used for the call.
                                    cptran = (FbTransaction)sdb.Connection.BeginTransaction();
                                    cptran.Commit();
                                    con = (FbConnection)sdb.Connection;
                                    if (act.MTypeId == 3)
                                    {
                                        cptran = (FbTransaction)pdb.Connection.BeginTransaction();
                                        con = (FbConnection)pdb.Connection;
                                    }
                                    else if (act.MTypeId == 30 || (act.MTypeId / 10) == 30)
                                    {
                                        cptran = (FbTransaction)ead.Connection.BeginTransaction();
                                        con = (FbConnection)ead.Connection;
                                    }
                                    else
                                    {
                                        cptran = (FbTransaction)sdb.Connection.BeginTransaction();
                                        con = (FbConnection)sdb.Connection;
                                    }
                                    // The command must be attached to this pass's new transaction
                                    // before it runs, since the previous one has already been
                                    // committed.
                                    cmdp.Transaction = cptran;
                                    cmdp.Parameters["@idcase"].Value = act.Expertises.ElementAt(ejindex).Event.Id;
                                    cmdp.Parameters["@sumv"].Direction = ParameterDirection.Output;
                                    cmdp.Parameters["@polis"].Direction = ParameterDirection.Output;
                                    cmdp.Parameters["@polis"].Size = 30;
                                    cmdp.Parameters["@nHistory"].Direction = ParameterDirection.Output;
                                    cmdp.Parameters["@nHistory"].Size = 50;
                                    cmdp.Parameters["@date_1"].Direction = ParameterDirection.Output;
                                    cmdp.Parameters["@date_2"].Direction = ParameterDirection.Output;
                                    cmdp.Parameters["@dr"].Direction = ParameterDirection.Output;
                                    cmdp.Parameters["@ds"].Direction = ParameterDirection.Output;
                                    cmdp.Parameters["@ds"].Size = 30;
                                    cmdp.Parameters["@usl_ok"].Direction = ParameterDirection.Output;
                                    cmdp.Parameters["@usl_ok"].Size = 50;
                                    // A failed lookup shows its message and the loop moves on, so
                                    // that expertise's uslok entry stays null and its row gets no
                                    // care-conditions text.
                                    try
                                    {
                                        FbDataReader tmpreader = cmdp.ExecuteReader();
                                        while (tmpreader.Read())
                                        {
                                            // Column ordinal 6 of the result is taken. If the
                                            // procedure returns several rows, the last one wins;
                                            // if it returns none, the entry stays null.
                                            uslok[ejindex] = Convert.ToString(tmpreader[6]);
                                        }
                                        tmpreader.Close();
                                        cmdp.Transaction.Commit();
                                    }
                                    catch (Exception ex) { MessageBox.Show(ex.Message); }
                                }
                            }
                        }
                    }
                }
            }
            // The row loop also sums fp_tp into tp. When it finishes, i equals Expertises.Count,
            // and the footer offsets below depend on that value.
            for (i = 0; i < act.Expertises.Count; i++)
            {
                Expertise ejtmp = act.Expertises.ElementAt(i);
                tp = tp + ejtmp.Event.fp_tp;
                // Every row except the last copies the current template row and inserts the copy
                // above it. This pushes the original template row down one line for the next
                // expertise to fill. With three expertises, rows 37, 38 and 39 are filled and two
                // rows are inserted.
                if (i != act.Expertises.Count - 1)
                {
                    ((Excel.Range)ws.Rows[37 + i]).Copy();
                    ((Excel.Range)ws.Rows[37 + i]).Insert();
                }
                ws.Cells[37 + i, 1] = (i + 1).ToString() + ".";
                ws.Cells[37 + i, 2] = uslok[i];
                ws.Cells[37 + i, 4] = ejtmp.Event.PolicyNumber;
                ws.Cells[37 + i, 6] = ejtmp.Event.DocNumber;
                ws.Cells[37 + i, 7] = ejtmp.Event.datestart;
                ws.Cells[37 + i, 8] = ejtmp.Event.dateend;
                // A new sank connection is opened for each expertise. It totals S_SUM for that act
                // and case, with coalesce turning "no rows" into 0.
                using (var sankadd = new DbWorker(sank.Current))
                {
                    var sankcmd = sankadd.CreateCommand();
                    sankcmd.CommandText = @"select coalesce(sum(S_SUM),0)  from sank 
                                                    where id_akt=@id_akt and idcase=@idcase";
                    var paramakt = sankcmd.CreateParameter();
                    paramakt.ParameterName = "@id_akt";
                    paramakt.Value = act.Expertises.ElementAt(i).ActId;
                    sankcmd.Parameters.Add(paramakt);
                    var paramcase = sankcmd.CreateParameter();
                    paramcase.ParameterName = "@idcase";
                    paramcase.Value = act.Expertises.ElementAt(i).ForeignId;
                    sankcmd.Parameters.Add(paramcase);
                    // The decimal total is converted to int before the comparison, so a total that
                    // rounds to zero counts as no sanction. For example, 0.4 becomes 0, so column
                    // 9 gets 0 instead of fp_tp.
                    if (Convert.ToInt32(sankcmd.ExecuteScalar()) > 0)
                    {
                        ws.Cells[37 + i, 9] = ejtmp.Event.fp_tp;
                    }
                    else ws.Cells[37 + i, 9] = 0;
                }
                // Sanction ids below 2 show a dash instead of a code.
                ws.Cells[37 + i, 10] = ejtmp.SanctionId >= 2 ? ejtmp.Sanction.Code : "-";
                sankname[i] = ejtmp.Sanction.Description;
                sankid[i] = ejtmp.Sanction.Id;
            }
            // The total sanction sum goes into the header area after the rows are in place, in a
            // row above the table, so the inserted rows do not shift it.
            ws.Cells[17, 6] = act.FullSumSank;
            // Each of these sanction ids switches on one fixed sentence in rows 19–27. Several
            // expertises with the same id write the same text to the same cell, and ids not listed
            // here add nothing.
            for (int ind = 0; ind < act.Expertises.Count; ind++)
            {
                if (sankid[ind] == 54)
                    ws.Cells[19, 1] = "Ошибок и/или недостоверной информации в реквизитах счета обнаружено.";
                if (sankid[ind] == 55)
                    ws.Cells[20, 1] = "Несоответствие суммы счета итоговой сумме, предоставленной медицинской помощи по реестру счетов обнаружено.";
                if (sankid[ind] == 56)
                    ws.Cells[21, 1] = "Наличие  незаполненных полей реестра счетов, обязательных к заполнению обнаружено.";
                if (sankid[ind] == 57)
                    ws.Cells[22, 1] = "Некорректное заполнение полей реестра счетов обнаружено.";
                if (sankid[ind] == 58)
                    ws.Cells[23, 1] = "Некорректный расчет сумм по позициям реестра счетов обнаружен.";
                if (sankid[ind] == 68)
                    ws.Cells[24, 1] = "Включение в реестр счетов случаев оказания медицинской помощи по тарифам на оплату медицинской помощи, отсутствующим в тарифном соглашении обнаружено.";
                if (sankid[ind] == 69)
                    ws.Cells[25, 1] = "Включение в реестр счетов случаев оказания медицинской помощи по тарифам на оплату медицинской помощи, не соответствующим утвержденным в тарифном соглашении обнаружено.";
                if (sankid[ind] == 70)
                    ws.Cells[26, 1] = "Включение в реестр счетов случаев оказания медицинской помощи по видам медицинской деятельности, отсутствующим в действующей лицензии медицинской организации обнаружено.";
                if (sankid[ind] == 71)
                    ws.Cells[27, 1] = "Предоставление реестров счетов в случае прекращения в установленном порядке действия лицензии медицинской организации обнаружено.";
            }
            // distsank is sized to the expertise count, which is always enough because there can
            // be no more distinct descriptions than expertises.
            int groupsank = 0;
            string[] distsank = new string[act.Expertises.Count];
            string mek = "I. Записей,   содержащих   сведения   о   дефектах   медицинской помощи, обнаружено: ";
            foreach (string cur in sankname.Distinct())
            {
                distsank[groupsank] = cur;
                groupsank++;
            }
            // The distinct descriptions are appended to the prefix, separated by commas, with no
            // comma after the last one. For example, descriptions A, B, A produce the prefix
            // followed by "A, B".
            for (int zap = 0; zap < groupsank; zap++)
            {
                if (zap == groupsank - 1) mek += distsank[zap];
                else mek = mek + distsank[zap] + ", ";
            }
            // A single expertise with sanction id 1 is treated as "nothing found". Its one row,
            // which was not duplicated, is blanked, and the defect line in row 29 is left as in
            // the template.
            if (act.Expertises.Count == 1 && act.Expertises.ElementAt(0).SanctionId == 1)
            {
                ws.Cells[37, 1] = "";
                ws.Cells[37, 2] = "";
                ws.Cells[37, 4] = "";
                ws.Cells[37, 6] = "";
                ws.Cells[37, 7] = "";
                ws.Cells[37, 8] = "";
                ws.Cells[37, 9] = "";
                ws.Cells[37, 10] = "";
            }
            else ws.Cells[(29), 1] = mek;
            // The amount is the report total minus fsum and nfpsum, and the same value is written
            // again in the footer below.
            ws.Cells[31 , 5] = act.FullSumReport - act.fsum - act.nfpsum;
            // Only sanction ids above 2 are counted here. Each group gives a fragment with the
            // code from ActsDb.Current.Sanctions and its case count, ending in "; ", and the
            // fragments are joined with no separator.
            string tempp = String.Join("", act.Expertises.Where<Expertise>(a =>  a.SanctionId > 2).GroupBy(a => a.SanctionId).Select(gr => "по коду " + ActsDb.Current.Sanctions[gr.Key].Code + " случаев " + gr.Count() + "; "));
            // Footer rows shift by i - 1, which equals the number of inserted rows. With three
            // expertises, the counts go to row 41, nfpsum to 43, the amount to 48 and the expert's
            // name to 50. With no expertises the offset is -1, so these values land one row above
            // the template positions.
            ws.Cells[39 + ((i - 1)), 3] = tempp;
            ws.Cells[(41 + ((i - 1))), 9] = act.nfpsum;
            ws.Cells[(46 + ((i - 1))), 5] = act.FullSumReport - act.fsum - act.nfpsum;
            ws.Cells[48 + ((i - 1)), 6] = act.Expert.FullName;
            // The workbook is neither saved nor closed. Showing Excel hands it over to the user,
            // who must save it from the open window.
            exapp.Visible = true;
        }
    }
}
