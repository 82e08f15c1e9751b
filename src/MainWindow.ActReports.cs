/*
 * Builds Excel registers of expertise acts from the database for the period chosen in the window's
 * combo boxes and a filter dialog. acksReports collects the period and the filters, then calls
 * SMOakts, which fills rows from the downloaded-acts tables and passes its row count to TFakts so
 * that the acts from the Acts table land directly below. MTR is a separate handler that fills a
 * second template for one year's acts with SMO=45. Every report opens a copy of a template from
 * the Templates folder, writes one row per act starting at row 7, and then shows Excel to the user
 * without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DbFramework;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using System.Windows.Threading;
using Excel = Microsoft.Office.Interop.Excel;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Click handler for the acts register: it reads the period from the combo boxes, lets the
        /// user pick filters in RegisterActs, and then hands every value to SMOakts, which writes
        /// the workbook.
        /// </summary>
        void acksReports(object sender, RoutedEventArgs e)
        {
            
            // Sets the MO name to its short name wherever the name is an empty string, so the
            // reports that join MO and print m.Name never show a blank organisation name.
            using (DbWorker db = new DbWorker(sank.Current))
            {
                var dbCommand = db.CreateCommand();
                dbCommand.CommandText = String.Format("update mo set name=shortname where name=''");
                dbCommand.ExecuteNonQuery();
            }

            // These defaults mean "no filter": 0 for the codes, -1 for the ages, an empty string
            // for the diagnoses, and false for onko. They stay in place unless the dialog returns
            // true.
            int MOCode = 0, kod = 0, SMOCode = 0, mtype = 0, exptype = 0, expert = 0; string DS = "",
                 diag1 = "", diag2 = ""; bool onko = false; int age1 = -1, age2 = -1;

            int year_start = Convert.ToInt32(cmbYear.Text);
            int year_end = Convert.ToInt32(cmbYearEnd.Text);
            int month_start = comboBox3.SelectedIndex + 1;
            int month_end = MonthEnd.SelectedIndex + 1;
            // The period runs from the first day of the start month to the last day of the end
            // month. Each combo box index is zero-based, hence the +1; a third item gives month 3.
            // The text is built day-month-year, so the parsing relies on a culture that reads
            // dates in that order.
            string lastDay = Convert.ToString(Utils.getLastDayOfMonth(year_end, month_end));
            DateTime de = Convert.ToDateTime(lastDay + "-" + month_end + "-" + year_end);
            DateTime ds = Convert.ToDateTime("01-" + month_start + "-" + year_start);


            // The dialog receives the period just computed, and its public fields carry the chosen
            // filters back.
            RegisterActs sn = new RegisterActs(ds, de, false);

            // When the dialog is cancelled, no workbook is created.
            if (sn.ShowDialog() == true)
            {
                MOCode = sn.mocode;
                kod = sn.kod;
                SMOCode = sn.smocode;
                mtype = sn.mtype;
                exptype = sn.exptype;
                expert = sn.expert;
                DS = sn.oks_onmk;
                onko = sn.onko;
                diag1 = sn.diag1;
                diag2 = sn.diag2;
                age1 = sn.age1;
                age2 = sn.age2;


                // Once the report is written, the progress bar and label are cleared for the next
                // run.
                SMOakts(MOCode, kod, ds, de, SMOCode, mtype, exptype, expert, onko, DS, diag1, diag2, age1, age2);

                ProgressBar1.Value = 0;
                Label1.Content = "";
            }

        }

        /// <summary>
        /// Opens the register template and, when no diagnosis, onko, OKS/ONMK or age filter is set,
        /// fills one row per downloaded act from DownloadedActs and SanctionsDownloadedActs. It
        /// then calls TFakts with the number of rows written so that the Acts rows follow on the
        /// same sheet.
        /// </summary>
        void SMOakts(int mocode, int kod, DateTime ds, DateTime de, int smocode, int mtype, int exptype, int expert, bool onko, string oks_onmk, string diag1, string diag2, int age1, int age2)
        {


            var xlApp = new Excel.Application();
            // Workbooks.Add with a path creates a new workbook based on that file, so the template
            // itself stays unchanged.
            var workbook = xlApp.Workbooks.Add(Environment.CurrentDirectory + "\\Templates\\Реестр актов МЭЭ и ЭКМП.xls");
            var worksheet = (Excel.Worksheet)workbook.Worksheets.Item[1];
            // Any company other than 45 has its code written into the top-left cell. TFakts
            // repeats the same check on the same sheet.
            if (Convert.ToInt32(App.Current.config["company"]) != 45)
            {
                worksheet.Cells[1, 1] = Convert.ToInt32(App.Current.config["company"]);
            }
            var Year = ((DateView)DataContext).Year;
            var Month = comboBox3.SelectedIndex;
            var MonthEnd = this.MonthEnd.SelectedIndex;

            // Each q string is either empty or a ready-made " and ..." SQL fragment built from the
            // filter values. The fragments are substituted into every query below in the same
            // order, so the count, id and detail queries select the same acts.
            int count = 0;
            string q0 = "";
            string q1 = "";
            string q2 = "";
            string q4 = "";
            string q5 = "";
            string q6 = "";
            if (mocode != 0)
            {
                q0 = " and MOCode=" + mocode;

            }
            if (smocode != 0)
            {
                q1 = " and SMOCode=" + smocode;

            }
            if (mtype != 0)
                q2 = " and MTypeId=" + mtype;

            // An exptype of -1 stands for every expertise type except 6 and 7. Any other value
            // selects exactly that type.
            if (exptype != -1)
                q4 = " and ExpTypeID=" + exptype;
            else
                q4 = " and ExpTypeID!=6 and ExpTypeID!=7";


            if (expert != 0)
                q5 = " and a.ExpertID=" + expert;
            if (kod != 0)
            {
                // With a sanction code chosen, only acts that have a line with that code are kept,
                // and the code is printed in the sheet header at row 3, column 10.
                q6 = " and e.Kod=" + kod;
                worksheet.Cells[3, 10] = "по коду(F014): " + kod;
            }

            // Any diagnosis, onko, OKS/ONMK or age filter skips this whole section, because only
            // TFakts applies those filters. In that case count stays 0 and the Acts rows start at
            // row 7.
            if (oks_onmk == "" && diag1 == "" && diag2 == "" && onko == false && age1 == -1 && age2 == -1)
            {
                using (DbWorker db = new DbWorker(sank.Current))
                {
                    var dbCommand = db.CreateCommand();
                    dbCommand.CommandTimeout = 120;
					// count is set here only when the company is 45, and it only has to be
					// non-zero to open the block below. For any other company count stays 0, no
					// downloaded acts are written, and TFakts starts at row 7.
					if(Convert.ToInt32(App.Current.config["company"]) == 45)
					{
						dbCommand.CommandText = String.Format(@"select COUNT(*)c
                                                from Acts
                                                where year(ActReportsDate)>=2017 and OwnerId=45");
						count = Convert.ToInt32(dbCommand.ExecuteScalar());
					}

					if (count > 0)
                    {
                        dbCommand = db.CreateCommand();
                        dbCommand.CommandTimeout = 60;

                        // Counts the distinct downloaded acts that match. The join with the
                        // sanction lines means an act with no sanction line is not counted.
                        dbCommand.CommandText = String.Format(@"select count(distinct d.ID) from DownloadedActs d
                                                        inner join SanctionsDownloadedActs e on e.DownloadedActsID=d.ID
                                                        where ActReportsDate>='{0}' and ActReportsDate<='{1}'{2}{3}{4}{5}{6}{7}
                                                       ", ds, de, q0, q6, q1, q4, q2, q5);

						
						count = Convert.ToInt32(dbCommand.ExecuteScalar());

						if (count > 0)
						{
							// The array is sized from the count query. The grouped query below
							// returns one row per act id, and each id fills the next slot.
							int[] acts = new int[count];

							dbCommand.CommandText = String.Format(@"select a.ID,ActNumber Num_Act,DateStarts Date_Act,Month,Year
                                                from DownloadedActs a join SanctionsDownloadedActs e on a.ID=e.DownloadedActsID
                                                    where ActReportsDate>='{0}' and ActReportsDate<='{1}'{2}{3}{4}{5}{6}{7}
                                                    group by a.ID,ActNumber,DateStarts,Month,Year", ds, de, q0, q6, q1, q4, q2, q5);




							var dbReader = dbCommand.ExecuteReader();
							int i = 0;
							while (dbReader.Read())
							{
								acts[i] = Convert.ToInt32(dbReader[0]);
								i++;
							}
							dbReader.Close();


							// Each act k becomes sheet row 7+k. Detail and sanction counts are
							// fetched with separate queries that are narrowed to that act by a.Id.
							for (int k = 0; k < count; k++)
							{

								// Same filters as the count query, plus a.Id={5}. Expert data is
								// left-joined, so an act without an expert still yields a row; MO,
								// expertise type, MType and reason are inner joins and must exist.
								dbCommand.CommandText = String.Format(@"select ActNumber Num_Act,DateStarts Date_Act,expT.Text expT,r.Text reason,m.Name,mT.Text mT,evr.Speciality,evr.FullName,
                                                        VerifiedCases expsCount,a.SumNotPay ssum_np,a.SumPenalty ssum_p,Month,Year,a.ID,SMOCode,MOCode
                                                        from DownloadedActs a 
                                                        join SanctionsDownloadedActs e on a.ID=e.DownloadedActsID
                                                        join MO m on m.Code=a.MOCode
                                                        left join Experts eVr on evr.ExpertId=a.ExpertId
                                                        join ExpTypes expT on expT.Id=a.ExpTypeId 
                                                        join MTypes mT on mT.Id=a.MTypeId 
                                                        join Reasons r on r.Id=a.ReasonId
                                                        where ActReportsDate>='{0}' and ActReportsDate<='{1}'{2}{3}{4}{7}{6}{8} and a.Id={5}", ds, de, q0, q6, q1, acts[k], q4, q2, q5);

								dbReader = dbCommand.ExecuteReader();


								while (dbReader.Read())
								{
									// The code runs on the UI thread, so a Background-priority
									// Invoke lets pending layout and rendering work run and the
									// bar moves during the loop. The percentage is
									// Value/count*100; after the first of four acts that is
									// 1/4*100 = 25%.
									ProgressBar1.Maximum = count;
									Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
									{
										ProgressBar1.Value = ProgressBar1.Value + 1;
										Label1.Content = "Ожидайте... Выполнено " + Convert.ToString(Math.Round(ProgressBar1.Value / (count) * 100)) + "%";
										return null;
									}), null);


									// Reader columns follow the select list: 0–8 are act number,
									// start date, expertise type text, reason, MO name, MType
									// text, speciality, expert name and verified cases. Columns
									// 89–95 take the unpaid sum, penalty sum, month, year, act id
									// and MO code.
									worksheet.Cells[7 + k, 1] = dbReader[0];
									worksheet.Cells[7 + k, 2] = dbReader[1];
									worksheet.Cells[7 + k, 3] = dbReader[2];
									worksheet.Cells[7 + k, 4] = dbReader[3];
									// Owner column: SMOCode 45 is printed as "ТФ ОМС", 45001 as
									// "АСМ", and any other code as "РГС".
									worksheet.Cells[7 + k, 5] = Convert.ToInt32(dbReader[14]) == 45 ? "ТФ ОМС" : Convert.ToInt32(dbReader[14]) == 45001 ? "АСМ" : "РГС";
									worksheet.Cells[7 + k, 6] = dbReader[4];
									worksheet.Cells[7 + k, 7] = dbReader[5];
									worksheet.Cells[7 + k, 8] = dbReader[6];
									worksheet.Cells[7 + k, 9] = dbReader[7];
									worksheet.Cells[7 + k, 10] = dbReader[8];
									worksheet.Cells[7 + k, 89] = dbReader[9];
									worksheet.Cells[7 + k, 90] = dbReader[10];
									worksheet.Cells[7 + k, 92] = dbReader[11];
									worksheet.Cells[7 + k, 93] = dbReader[12];
									worksheet.Cells[7 + k, 94] = dbReader[13];
									worksheet.Cells[7 + k, 95] = dbReader[15];

								}
								dbReader.Close();

								// The left join from Sanctions returns every sanction code whose
								// DEsank is null and whose code is not '0', ordered by Code. It
								// shows the summed count for this act, or an empty string when the
								// act has none. Each row therefore lines up with a fixed column of
								// the template.
								dbCommand.CommandText = String.Format(@"select Code,ISNULL(cast(c as varchar),'')c,isnull(ActNumber,'')an
                                                        from Sanctions sc left join(
                                                            select sc.Id scid,a.ActNumber,e.Kod,sum(e.Count)c
                                                            from Sanctions sc join SanctionsDownloadedActs e on e.Kod=sc.Kod join DownloadedActs a on a.Id=e.DownloadedActsID
                                                            where ActReportsDate>='{0}' and ActReportsDate<='{1}'{2}{3}{4}{7}{6}{8} and a.Id={5}
                                                            group by sc.Id,a.ActNumber,e.Kod) es on es.scId=sc.Id 
                                                        where (DEsank is null) and code!='0'
                                                        order by Code", ds, de, q0, q6, q1, acts[k], q4, q2, q5);


								dbReader = dbCommand.ExecuteReader();

								int w = 0;
								while (dbReader.Read())
								{


									// Sanction counts start at column 12 and move one column per
									// code. The third code in Code order goes to column 14.
									worksheet.Cells[7 + k, 12 + w] = dbReader[1];

									w++;
								}
								dbReader.Close();
							}
						}
					}

				}

            }
            // n is the number of rows SMOakts claimed, even when nothing was written because count
            // was set but not filled in. TFakts adds it to its own row index.
            int n = count > 0 ? count : 0;
            ProgressBar1.Value = 0;
            TFakts(mocode, kod, ds, de, smocode, mtype, exptype, expert, worksheet, n, onko, oks_onmk, diag1, diag2, age1, age2);
            // The filled workbook is handed over to the user in a visible Excel window. Neither
            // the workbook nor the template is saved or closed here.
            xlApp.Visible = true;
        }

        /// <summary>
        /// Writes the acts from the Acts/Expertises tables onto the worksheet passed in, starting
        /// at row 7+k, where k is the row count from SMOakts. On top of SMOakts's filters it
        /// applies the onko, OKS/ONMK, diagnosis-range and age filters, and it adds a calculated
        /// penalty column and a list of diagnoses per act.
        /// </summary>
        void TFakts(int mocode, int kod, DateTime ds, DateTime de, int smocode, int mtype, int exptype, int expert, Excel.Worksheet ws, int k, bool onko, string oks_onmk, string diag1, string diag2, int age1, int age2)
        {
            if (Convert.ToInt32(App.Current.config["company"]) != 45)
            {
                ws.Cells[1, 1] = Convert.ToInt32(App.Current.config["company"]);
            }

            int count = 0;
            string q00 = "";
            string q01 = "";
            string q2 = "";
            string q4 = "";
            string q5 = "";
            string q6 = "";
            string q7 = "";
            string q8 = "";
            string q9 = "";
            string q10 = "";
            string q11 = "";
            string q12 = "";
            // These fragments mirror the ones in SMOakts but use the Acts column names: MedOrgCode
            // instead of MOCode, and OwnerId instead of SMOCode.
            if (mocode != 0)
            {
                q00 = " and MedOrgCode=" + mocode;

            }
            if (smocode != 0)
            {
                q01 = " and OwnerId=" + smocode;

            }
            if (mtype != 0)
                q2 = " and MTypeId=" + mtype;

            if (exptype != -1)
                q4 = " and ExpTypeID=" + exptype;
            else
                q4 = " and ExpTypeID!=6 and ExpTypeID!=7";


            if (expert != 0)
                q5 = " and a.ExpertID=" + expert;
            if (kod != 0)
            {
                q6 = " and Kod=" + kod;
            }
            // Diagnosis filters come in pairs: the " and ..." form is for queries that already
            // have a WHERE, and the " where ..." form starts the WHERE of the expertise subquery.
            // Row 2, column 7 takes the last label that applies, so a diagnosis range label
            // replaces the onko label.
            if (onko == true)
            {
                q8 = " and CodeOsnDiag like 'C%'";
                q9 = " where CodeOsnDiag like 'C%'";
                ws.Cells[2, 7] = "по ОНКО";
            }
            // oks_onmk is inserted as a complete SQL condition, taken unchanged from the dialog.
            if (oks_onmk != "")
            {
                q7 = " and " + oks_onmk;
                ws.Cells[2, 7] = "ОКС_ОНМК";

            }
            // Diagnosis values are not pasted into the text but sent as @diag1/@diag2 parameters.
            // With diag1 = "I2", the condition reads CodeOsnDiag like "I2%".
            if (diag1 != "" && diag2 == "")
            {
                q11 = " and CodeOsnDiag like @diag1 + '%'";
                q12 = " where CodeOsnDiag like @diag1 + '%'";
                ws.Cells[2, 7] = "по " + diag1;

            }
            if (diag1 == "" && diag2 != "")
            {
                q11 = " and CodeOsnDiag like @diag2 + '%'";
                q12 = " where CodeOsnDiag like @diag2 + '%'";
                ws.Cells[2, 7] = "по " + diag2;

            }
            // When both bounds are set, the filter becomes a string range between diag1+'%' and
            // diag2+'%' instead of a prefix match.
            if (diag1 != "" && diag2 != "")
            {
                q11 = " and CodeOsnDiag  between @diag1 + '%' and @diag2 + '%'";
                q12 = " where CodeOsnDiag  between @diag1 + '%' and @diag2 + '%'";
                ws.Cells[2, 7] = "по " + diag1 + "-" + diag2;

            }
            // Age is the difference in calendar years between ActReportsDate and dr. With age1=18
            // and age2=-1, only " and year(ActReportsDate)-year(dr)>=18" is added.
            if (age1 != -1 || age2 != -1)
            {
                q10 = (age1 != -1 ? " and year(ActReportsDate)-year(dr)>=" + Convert.ToString(age1) : "") + (age2 != -1 ? " and year(ActReportsDate)-year(dr)<=" + Convert.ToString(age2) : "");
            }

            
            using (DbWorker db = new DbWorker(sank.Current))
            {
                var ids = new List<int>();

                var dbCommand = db.CreateCommand();

                // Both parameters are added once to the same command object. Every later
                // CommandText reuses that object, so the parameters remain available to each query
                // that refers to them.
                var diag1Param = dbCommand.CreateParameter();
                diag1Param.ParameterName = "@diag1";
                diag1Param.Value = diag1 ?? "";
                dbCommand.Parameters.Add(diag1Param);
                var diag2Param = dbCommand.CreateParameter();
                diag2Param.ParameterName = "@diag2";
                diag2Param.Value = diag2 ?? "";
                dbCommand.Parameters.Add(diag2Param);

                // The query returns one row per matching act id, ordered by act number and start
                // date, and that order decides which sheet row each act gets. Here the onko,
                // OKS/ONMK, diagnosis and age filters all apply.
                dbCommand.CommandText = String.Format(@"select a.Id,ActNumber Num_Act,DateStarts Date_Act,Month,Year
                                                    from Acts a 
                                                    join Expertises e on e.ActId=a.Id
                                                    join Sanctions sc on e.SanctionId=sc.Id
                                                    where ActReportsDate>='{0}' and ActReportsDate<='{1}'{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}
                                                    group by a.Id,ActNumber,DateStarts,Month,Year
                                                    order by ActNumber ,DateStarts", ds, de, q00, q6, q01, q2, q4, q5, q8, q7, q11, q10);
                var dbReader = dbCommand.ExecuteReader();
                while (dbReader.Read())
                {
					ids.Add(Convert.ToInt32(dbReader[0]));
				}
                dbReader.Close();
                
                // count is the number of acts and serves as the progress bar's maximum. For each
                // act i the target row is 7+i+k.
                count = ids.Count();
                if (count > 0)
                    for (int i = 0; i < count; i++)
                    {
                        dbCommand.CommandTimeout = 120;
                        // Placeholders {9} and {10} filter the expertise subquery. When onko is
                        // set, {9} opens the WHERE clause and {10} appends the " and" diagnosis
                        // fragment. Otherwise {10} takes the " where" form, so the subquery
                        // contains exactly one WHERE. Example: onko plus diag1 gives " where
                        // CodeOsnDiag like 'C%' and CodeOsnDiag like @diag1 + '%'".
                        dbCommand.CommandText = String.Format(@"select ActNumber Num_Act,DateStarts Date_Act,expT.Text expT,r.Text reason,m.Name,mT.Text mT,evr.Speciality,evr.FullName,sum(exps.c) expsCount,0 sum,sum(exps.s_sum)ssum,sum(s_penalty)ss_penalty,Month(ActReportsDate),Year(ActReportsDate),a.id,OwnerId,MedOrgCode,yearend,max(SanctionId)SanctionId,MTypeId,a.month mm
                                                        from Acts a 
                                                        join MO m on m.Code=a.MedOrgCode
                                                        join Experts eVr on evr.ExpertId=a.ExpertId
                                                        join ExpTypes expT on expT.Id=a.ExpTypeId 
                                                        join MTypes mT on mT.Id=a.MTypeId 
                                                        join Reasons r on r.Id=a.ReasonId
                                                        join (select COUNT(*)c,ActId,SanctionId,Code,Kod,sum(S_SUM)s_sum ,SUM(S_PENALTY)s_penalty
		                                                        from Expertises exs join Sanctions sc on exs.SanctionId=sc.Id join sank s on s.ID_AKT=exs.ActId and s.IDCASE=exs.ForeignId {9} {10}
		                                                        group by ActId,SanctionId,Code,Kod) exps on a.Id=exps.ActId	
                                                        where ActReportsDate>='{0}' and ActReportsDate<='{1}'{2}{3}{7}{5}{6}{8} and a.Id={4}
                                                        group by ActNumber ,DateStarts,m.Name,expT.Text,mT.Text,r.Text,Month,Year,evr.FullName,evr.Speciality,a.id,OwnerId,ActReportsDate,MedOrgCode,yearend,MTypeId,a.month
                                                        order by ActNumber ,DateStarts", ds, de, q00, q6, ids[i], q01, q2, q4, q5, q9, q9 != "" ? q11 : q12);
                        dbReader = dbCommand.ExecuteReader();
                        int j = 0;
                        while (dbReader.Read())
                        {
							Act a = new Act();
							a.MTypeId = Convert.ToInt32(dbReader[19]);
							// The calculator is chosen by the act's yearend (column 17) and month
							// (column 20). The Act passed to it carries only MTypeId, read from
							// column 19.
							var pc = PenaltyCalculator.GetPenaltyCalculator(Convert.ToInt32(dbReader[17]), Convert.ToInt32(dbReader[20]));
                            ProgressBar1.Maximum = count;
                            Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                ProgressBar1.Value = ProgressBar1.Value + 1;
                                Label1.Content = "Ожидайте... Выполнено " + Convert.ToString(Math.Round(ProgressBar1.Value / (count) * 100)) + "%";
                                return null;
                            }), null);





                            // The layout matches SMOakts, but here column 89 takes the summed
                            // S_SUM from index 10, and columns 92–93 take the month and year of
                            // ActReportsDate.
                            ws.Cells[7 + i + k, 1] = dbReader[0];
                            ws.Cells[7 + i + k, 2] = dbReader[1];
                            ws.Cells[7 + i + k, 3] = dbReader[2];
                            ws.Cells[7 + i + k, 4] = dbReader[3];
                            ws.Cells[7 + i + k, 5] = Convert.ToInt32(dbReader[15]) == 45 ? "ТФ ОМС" : Convert.ToInt32(dbReader[15]) == 45001 ? "АСМ" : "РГС";
                            ws.Cells[7 + i + k, 6] = dbReader[4];
                            ws.Cells[7 + i + k, 7] = dbReader[5];
                            ws.Cells[7 + i + k, 8] = dbReader[6];
                            ws.Cells[7 + i + k, 9] = dbReader[7];
                            ws.Cells[7 + i + k, 10] = dbReader[8];
                            ws.Cells[7 + i + k, 89] = dbReader[10];
                            // The summed S_PENALTY is divided by 100 and multiplied by the
                            // calculator's result for this act, giving the value for column 90.
                            ws.Cells[7 + i + k, 90] = Convert.ToDecimal(dbReader[11]) / 100 * pc.CalculatePenalty(a);
                            ws.Cells[7 + i + k, 92] = dbReader[12];
                            ws.Cells[7 + i + k, 93] = dbReader[13];
                            ws.Cells[7 + i + k, 94] = dbReader[14];
                            ws.Cells[7 + i + k, 95] = dbReader[16];

                            j++;
                        }
                        dbReader.Close();


                        // Sanction counts for this act are taken from the sank rows joined to its
                        // expertises, using every filter including the diagnosis and onko
                        // conditions. The outer left join keeps one row per active code, so each
                        // count lands in column 12+j.
                        dbCommand.CommandText = String.Format(@"select  Code,ISNULL(cast(c as varchar),'')c,isnull(ActNumber,'')an
                                                        from Sanctions sc left join(
                                                            select sc.Id scid,a.ActNumber,COUNT(*)c
                                                            from Sanctions sc join sank s on s.S_OSN=sc.Kod join Acts a on a.Id=s.ID_AKT join Expertises e on e.ActId=a.Id and s.IDCASE=e.ForeignId 
                                                            where ActReportsDate>='{0}' and ActReportsDate<='{1}'{2}{3}{7}{5}{6}{8} and a.Id={4} {9}{10}{11} and  (DEsank is null) and code!='0'
                                                            group by sc.Id,a.ActNumber) es on es.scId=sc.Id 
                                                        where  (DEsank is null) and code!='0'
                                                        order by Code", ds, de, q00, q6, ids[i], q01, q2, q4, q5, q8, q7, q11);
                        dbReader = dbCommand.ExecuteReader();
                        j = 0;
                        while (dbReader.Read())
                        {
                            ws.Cells[7 + i + k, 12 + j] = dbReader[1];
                            j++;
                        }
                        dbReader.Close();
                        // Collects the main diagnosis code of every expertise of the act, filtered
                        // only by the OKS/ONMK condition. The values are joined with a leading
                        // space before each one, e.g. " I21 I22", and written to column 96.
                        dbCommand.CommandText = String.Format(@"select CodeOsnDiag
                                                        from Acts a 
                                                        join Expertises exs on a.Id=exs.ActId
                                                        where a.Id={0}{1}", ids[i], q7);

                        dbReader = dbCommand.ExecuteReader();
                        string CodeOsnDiag = "";
                        while (dbReader.Read())
                        {
                            CodeOsnDiag += " " + dbReader[0];
                            j++;
                        }
                        dbReader.Close();

                        ws.Cells[7 + i + k, 96] = CodeOsnDiag;
                    }
            }

        }

        /// <summary>
        /// Click handler for the MTR register: it fills a separate template with the acts for the
        /// year in DataContext that have sank rows with SMO=45, excluding expertise type 6. It
        /// writes one row per act from row 7 and then shows Excel.
        /// </summary>
        void MTR(object sender, RoutedEventArgs e)
        {
            var xlApp = new Excel.Application();
            var workbook = xlApp.Workbooks.Add(Environment.CurrentDirectory + "\\Templates\\Реестр актов МЭЭ и ЭКМП по МТР.xls");
            var worksheet = (Excel.Worksheet)workbook.Worksheets.Item[1];
            var Year = ((DateView)DataContext).Year;

            int count = 0;
            using (DbWorker db = new DbWorker(sank.Current))
            {
                var dbCommand = db.CreateCommand();

                // The count of distinct acts sizes the id array. Each act is counted once, even
                // when it has several sank rows.
                dbCommand.CommandText = String.Format(@"select COUNT(*)c
	                                            from(select a.Id
	                                                from Acts a join sank s on s.ID_AKT=a.Id
	                                                where ExpTypeId!=6 and year(DateStarts)={0} and SMO=45
	                                                group by Id)as q", Year);
                count = Convert.ToInt32(dbCommand.ExecuteScalar());

                if (count > 0)
                {

                    int[] acts = new int[count];

                    // The act number is cast to int, so ordering and output are numeric. An act
                    // number that is not numeric makes the query fail.
                    dbCommand.CommandText = String.Format(@"select Id,cast(ActNumber as int)Num_Act,DateStarts Date_Act,Month,Year
                                                    from Acts a join sank s on s.ID_AKT=a.Id
                                                    where ExpTypeId!=6 and year(DateStarts)={0} and SMO=45
                                                    group by Id,cast(ActNumber as int),DateStarts,Month,Year
                                                    order by cast(ActNumber as int),DateStarts", Year);

                    var dbReader = dbCommand.ExecuteReader();
                    int i = 0;
                    while (dbReader.Read())
                    {
                        acts[i] = Convert.ToInt32(dbReader[0]);
                        i++;
                    }
                    dbReader.Close();

                    // Month names are indexed by month number minus one, so the stored months must
                    // lie between 1 and 12.
                    string[] months = { "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" };
                    for (int k = 0; k < count; k++)
                    {

                        // For this act, the query sums expertise counts and S_SUM across the
                        // grouped sanction subquery, counting only sank rows with SMO=45.
                        dbCommand.CommandText = String.Format(@"select cast(ActNumber as int)Num_Act,DateStarts Date_Act,expT.Text expT,r.Text reason,m.Name,mT.Text mT,sum(exps.s_sum)ssum,sum(exps.c) expsCount,Month,Year,MonthEnd,YearEnd
                                                        from Acts a 
                                                        join MO m on m.Code=a.MedOrgCode
                                                        join ExpTypes expT on expT.Id=a.ExpTypeId 
                                                        join MTypes mT on mT.Id=a.MTypeId 
                                                        join Reasons r on r.Id=a.ReasonId
                                                        join (select COUNT(*)c,ActId,SanctionId,Code,sum(S_SUM)s_sum 
		                                                        from Expertises exs join Sanctions sc on exs.SanctionId=sc.Id join sank s on s.ID_AKT=exs.ActId and s.IDCASE=exs.ForeignId
                                                                where SMO=45
		                                                        group by ActId,SanctionId,Code) exps on a.Id=exps.ActId	
                                                        where ExpTypeId!=6 and year(DateStarts)={0} and a.Id={1}
                                                        group by cast(ActNumber as int),DateStarts,m.Name,expT.Text,mT.Text,r.Text,Month,Year,MonthEnd,YearEnd
                                                        order by cast(ActNumber as int),DateStarts", Year, acts[k]);
                        dbReader = dbCommand.ExecuteReader();
                        int j = 0;
                        while (dbReader.Read())
                        {
                            worksheet.Cells[7 + k, 1] = dbReader[0];
                            worksheet.Cells[7 + k, 2] = dbReader[1];
                            // The period is written as start month and year, then end month and
                            // year. Month 3 to MonthEnd 5 gives "Март <Year> - Май <YearEnd>".
                            worksheet.Cells[7 + k, 3] = months[Convert.ToInt32(dbReader[8]) - 1] + " " + Convert.ToInt32(dbReader[9]) + " - " + months[Convert.ToInt32(dbReader[10]) - 1] + " " + Convert.ToInt32(dbReader[11]);
                            worksheet.Cells[7 + k, 4] = dbReader[2];
                            worksheet.Cells[7 + k, 5] = dbReader[3];
                            worksheet.Cells[7 + k, 6] = dbReader[4];
                            worksheet.Cells[7 + k, 7] = dbReader[5];
                            worksheet.Cells[7 + k, 8] = dbReader[6];
                            worksheet.Cells[7 + k, 9] = dbReader[7];
                            j++;
                        }
                        dbReader.Close();

                        // Only sanctions in force during the report year are listed: those
                        // starting in or before that year and either ending in or after it or
                        // having no end. This keeps the order of the code columns in step with
                        // that year's set of codes.
                        dbCommand.CommandText = String.Format(@"select Code,ISNULL(cast(c as varchar),'')c,isnull(ActNumber,'')an
                                                        from Sanctions sc left join(
                                                            select sc.Id scid,a.ActNumber,COUNT(*)c
                                                            from Sanctions sc join Expertises exs on exs.SanctionId=sc.Id join Acts a on a.Id=exs.ActId join sank s on s.ID_AKT=a.Id and exs.ForeignId=s.IDCASE
                                                            where ExpTypeId!=6 and year(DateStarts)={0} and a.Id={1} and SMO=45
                                                            group by sc.Id,a.ActNumber) es on es.scId=sc.Id 
                                                        where {0}>=year(DSsank) and ({0}<=year(DEsank) or DEsank is null) and code!='0'
                                                        order by Code", Year, acts[k]);


                        dbReader = dbCommand.ExecuteReader();

                        j = 0;
                        while (dbReader.Read())
                        {


                            // In this template the sanction counts start at column 11 rather than
                            // 12.
                            worksheet.Cells[7 + k, 11 + j] = dbReader[1];

                            j++;
                        }
                        dbReader.Close();
                    }
                }

            }
            // The workbook is left open and unsaved for the user, as in SMOakts.
            xlApp.Visible = true;
        }
    }
}
