/*
 * Builds Excel notices and penalty orders for medical organisations from act and sanction rows,
 * and handles the window's year selection and expert-list dialogs. A click handler reads the
 * "company" config value and calls the notice or order builder once per review type (1, 2 or 3).
 * Each builder takes month and year from the DateView DataContext, finds the organisations with
 * matching acts in that month, and fills a workbook from a template under Templates in the current
 * directory. It saves the workbook under Уведомления or Предписания\year\month, and the handler
 * then opens that folder in Explorer. Choosing a year points PolDb and StacDb at that year's
 * connection strings from config.xml.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.Common;
using DbFramework;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;
using System.IO;

namespace ActsExpertise
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Writes one notice workbook per organisation that has acts of review type s_tip dated in
		/// the selected month; s_ist is not read here.
		/// </summary>
		private void Uved_TORVORO(int s_tip, int s_ist)
		{
			// DataContext must be a DateView, or these casts throw before anything is queried.
			var month = ((DateView)DataContext).Month;
			var year = ((DateView)DataContext).Year;
			string tip = "";
			string word = "";

			// Any s_tip other than 1, 2 or 3 leaves tip and word empty, and the queries then
			// filter on that S_TIP value as given.
			if (s_tip == 1)
			{
				tip = "МЭК";
				word = "медико-экономического контроля";
			}
			if (s_tip == 2)
			{
				tip = "МЭЭ ";
				word = "медико-экономической экспертизы";
			}
			if (s_tip == 3)
			{
				tip = "ЭКМП";
				word = "экспертизы качества медицинской помощи";
			}
			// comp goes into file names and the closing message, while tip goes into the sheet
			// cells; for type 2, tip carries a trailing space and comp does not.
			string comp = "";
			switch (s_tip)
			{
				case 1:
					comp = "МЭК";
					break;
				case 2:
					comp = "МЭЭ";
					break;
				case 3:
					comp = "ЭКМП";
					break;
			}
			// ld takes the value from Utils.getLastDayOfMonth as its day, so fd to ld spans the
			// whole selected month; both dates feed the contract lookup and the period text.
			string Day = Convert.ToString(Utils.getLastDayOfMonth(year, month));

			DateTime fd = (Convert.ToDateTime(year + "-" + month + "-1"));
			DateTime ld = (Convert.ToDateTime(year + "-" + month + "-" + Day));

			decimal sum10 = 0;
			int kol10 = 0;
			string kol = "";
			using (var db = new DbWorker(sank.Current))
			{
				DbCommand cmd = db.CreateCommand();

				// Counts distinct MCOD values for the month, year and type, and that count sizes
				// the mcod and Name arrays filled by the next query.
				cmd.CommandText = string.Format(@"select count(*)
                                                    from(select MCOD
                                                    from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK
                                                    where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and S_TIP={2}
                                                    group by MCOD)as qqq", month, year, s_tip);
				kol10 = Convert.ToInt32(cmd.ExecuteScalar());
				if (kol10 > 0)
				{
					int[] mcod = new int[kol10];
					string[] Name = new string[kol10];
					// This query adds the MO join and groups by MCOD and ShortName, so its rows
					// are expected to match the earlier count one to one, in ascending MCOD order.
					cmd.CommandText = string.Format(@"select MCOD,ShortName
                                                        from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK join MO m on m.Code=a.MedOrgCode
                                                        where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and S_TIP={2}
                                                        group by MCOD,ShortName
                                                        order by MCOD", month, year, s_tip);
					var reader = cmd.ExecuteReader();
					int t = 0;
					while (reader.Read()) //создаем массивы списка МО и кодов МО
					{
						mcod[t] = Convert.ToInt32(reader[0]);
						Name[t] = Convert.ToString(reader[1]);

						t++;
					}
					reader.Close();
					// Each pass opens its own Excel instance, fills it for one organisation and
					// quits it after saving.
					for (int j = 0; j < kol10; j++)
					{
						string nameMo = "";
						string glv = "";
						string numContract = "";
						string numContractDate = "";

						// If several MO rows share the code, the last one read wins; if none
						// match, the name and head-physician cells are written empty.
						cmd.CommandText = string.Format(@"select name,glvrach
                                                            from MO
                                                            where Code={0}", mcod[j]);
						reader = cmd.ExecuteReader(); //данные из таблицы МО их два столбца
						t = 0;
						while (reader.Read())
						{
							nameMo = reader[0].ToString();
							glv = reader[1].ToString();
							t++;
						}
						reader.Close();

						//Количество записей по заключительным актам МЭК за определенный месяц и год по мо
						string tmp = @"\Templates\Уведомление(ZENVINIX).xls";
						// Type 1 uses the МЭК notice template, and types 2 and 3 share the
						// combined МЭЭ/ЭКМП template.
						if (s_tip > 1)
						{
							tmp = @"\Templates\УведомлениеМЭЭ_ЭКМП(ZENVINIX).xls";
						}
						Microsoft.Office.Interop.Excel.Application ex = new Microsoft.Office.Interop.Excel.Application();
						Microsoft.Office.Interop.Excel.Workbook wb = ex.Workbooks.Open(Environment.CurrentDirectory + tmp); //Открываем книгу.
						Microsoft.Office.Interop.Excel.Worksheet sheet = wb.Worksheets[1];
						//заносим в шаблон таблицы Уведомление название м.о. и главврача
						sheet.Cells[18, 5] = nameMo;
						sheet.Cells[20, 5] = glv;
						sheet.Cells[11, 2] = comboBox3.Text;
						// Only the first column is used: kol1 is the number of act groups for this
						// organisation, and it sizes the per-act arrays below.
						cmd.CommandText = string.Format(@"select COUNT(*),sum(sum_act)
                                                            from(
                                                            select ActNumber,DateStarts,sum(S_SUM)as sum_act,MCOD,USL_OK
                                                            from Acts a join sank s on a.Id=s.ID_AKT
                                                            where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and MCOD={2} and S_TIP={3}
                                                            group by ActNumber,ReportNumber,DateStarts,MCOD,USL_OK) as qqq", month, year, mcod[j], s_tip);
						reader = cmd.ExecuteReader();
						t = 0;
						int kol1 = 0;
						while (reader.Read()) //кол-во записей по МО за определенный месяц и год(умма не используется)
						{
							kol1 = Convert.ToInt32(reader[0]);
							t++;
						}
						reader.Close();

						string[] nomer_akta = new string[kol1];
						string[] numakt = new string[kol1];
						decimal[] sum_act = new decimal[kol1];
						string[] sum = new string[kol1];
						string[] smo = new string[kol1];
						string nom_akt = "";
						// Each row is one act group; column 3 is the MTypes text and column 4 the
						// summed S_SUM for the act.
						cmd.CommandText = string.Format(@"select ActNumber,DateStarts,S_TIP,text,sum(S_SUM)as sum_act,usl_ok
                                                        from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK
                                                        where MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and MCOD={2} and S_TIP={3}
                                                        group by ActNumber,ReportNumber,DateStarts,MCOD,USL_OK,text,S_TIP", month, year, mcod[j], s_tip);
						reader = cmd.ExecuteReader(); //Получаем данные из sql запроса для каждой строки заносим в массив
						t = 0;
						while (reader.Read())
						{
							nomer_akta[t] = Convert.ToString(reader[0]);
							numakt[t] = Convert.ToDateTime(reader[1]).ToString("dd.MM.yyyy");
							smo[t] = tip;

							sum_act[t] = Convert.ToDecimal(reader[4]);
							// Despite its name, sum holds the MTypes text, which goes to sheet
							// column 4, while the amount goes to column 5.
							sum[t] = Convert.ToString(reader[3]);

							t++;
						}
						reader.Close();
						sum10 = 0;
						//Занесение данных для каждой строки числа с копейками, печать актов и сбор данных
						for (int i = 0; i < kol1; i++)
						{
							// Copying and inserting row 30+i above itself keeps a formatted
							// template row below for the next act. For example, with kol1 = 3, two
							// rows are inserted, the data fills rows 30 to 32, and the template's
							// total row moves from 32 to 34.
							if (i != (kol1 - 1))
							{
								sheet.Rows[30 + i].Copy();
								sheet.Rows[30 + i].Insert();
							}
							sheet.Cells[30 + i, 1] = nomer_akta[i];
							sheet.Cells[30 + i, 2] = numakt[i];
							sheet.Cells[30 + i, 3] = smo[i];
							sheet.Cells[30 + i, 4] = sum[i];
							sheet.Cells[30 + i, 5] = sum_act[i];
							sum10 += sum_act[i];

							// Builds a comma-separated list of act numbers, such as "12,15,20",
							// for the notice text.
							if (i == 0)
							{
								nom_akt = nomer_akta[i];
							}
							if (i >= 1)
							{
								nom_akt += "," + nomer_akta[i];
							}
						}
						// Writes the organisation total into the total row after it has been
						// shifted down by kol1 - 1 inserted rows.
						sheet.Cells[32 + kol1 - 1, 5] = sum10;

						// Kopecks come from the difference between isum and Convert.ToInt32(isum),
						// which rounds to the nearest whole number. For 1234.56 the rounded value
						// is 1235, the difference times 100 is -44, and the negative branch gives
						// 100 - 44 = 56. For 1234.25 the difference is 0.25, giving 25 directly.
						double isum = Convert.ToDouble(sum10);
						int Kops = 0;
						if (Convert.ToInt32((isum - Convert.ToDouble(Convert.ToInt32(isum))) * 100) < 0)
						{
							Kops = 100 + Convert.ToInt32((isum - Convert.ToDouble(Convert.ToInt32(isum))) * 100);
						}
						else
						{
							Kops = Convert.ToInt32((isum - Convert.ToDouble(Convert.ToInt32(isum))) * 100);
						}
						// The cast (int)isum truncates, so 1234.56 passes 1234 to RusNumber.Str;
						// uved_num is not written to the sheet in this method.
						String uved_num = RusNumber.Str((int)isum) + "руб.  " + Kops + " коп.";
						// Matches a contract whose DateS to DateE range covers the whole month;
						// with several matches the last row read wins, and with none both contract
						// strings stay empty.
						cmd.CommandText = string.Format(@"select Number,Date from ContractsNumber where MOCode={0} and DateS<='{1}' and DateE>='{2}'", mcod[j], fd, ld);
						reader = cmd.ExecuteReader();
						while (reader.Read())
						{
							numContract = reader[0] == DBNull.Value ? "" : reader[0].ToString();
							numContractDate = reader[1] == DBNull.Value ? "" : Convert.ToDateTime(reader[1]).ToString("dd.MM.yyyy");
						}
						reader.Close();


						// The suffix "ы" turns "составлен акт" into "составлены акты" when the
						// organisation has more than one act.
						if (kol1 > 1)
						{
							kol = "ы";
						}
						else
						{
							kol = "";
						}
						nom_akt += " с " + fd.ToString("dd.MM.yyyy") + "г. по " + ld.ToString("dd.MM.yyyy") + "г.";
						//Завершение документа txtуведомление с данными
						sheet.Cells[26, 1] = "В соответствии с частью 1 статьи 41 Федерального закона от 29.11.2010 №326-ФЗ «Об обязательном медицинском страховании в Российской Федерации», договором " + numContract + " от " + numContractDate + "г. на оказание и оплату медицинской помощи по ОМС по результатам " + word + " составлен" + kol + " акт" + kol + ": " + nom_akt + ". По актам установлены следующие нарушения в соответствии с перечнем оснований для отказа в оплате медицинской помощи (уменьшения оплаты медицинской помощи), предусматривающие оплату медицинской организацией штрафных санкций:";
						// The path is relative, so the folder is created under the process's
						// current directory, the same base used to build fileName below.
						string path = "Уведомления\\" + year + "\\" + month;
						if (!Directory.Exists(path))
						{
							Directory.CreateDirectory(path);
						}
						// Double quotes are removed from the short name before it goes into the
						// file name.
						string fileName = Environment.CurrentDirectory + "\\" + path + "\\Уведомление по " + comp + "(" + Name[j].Replace("\"", "") + ").xls";
						// With alerts off, SaveAs overwrites a file of the same name from an earlier
						// run for the same month, review type and organisation.
						ex.DisplayAlerts = false;
						wb.SaveAs(fileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal); //сохранение книги Уведомления
						ex.Quit();
					}
					// Shown once, after every organisation's workbook has been saved.
					System.Windows.MessageBox.Show("Выгрузка " + comp + " завершена");
				}
				else
				{
					// Reached when no organisation has acts of this type in the selected month, so
					// no workbook is opened.
					System.Windows.MessageBox.Show("За данный период нет актов" + tip);
				}
			}
		}

		/// <summary>
		/// Writes penalty orders for review type s_tip, one workbook per act and sanction-basis
		/// row, for organisations with acts that carry S_PENALTY above zero in the selected month.
		/// </summary>
		private void Pred_TORVORO(int s_tip, int s_ist)
		{
			var month = ((DateView)DataContext).Month;
			var year = ((DateView)DataContext).Year;
			string tip = "";
			string word = "";

			if (s_tip == 1)
			{
				tip = "МЭК";
				word = "медико-экономического контроля";
			}
			if (s_tip == 2)
			{
				tip = "МЭЭ ";
				word = "медико-экономической экспертизы";
			}
			if (s_tip == 3)
			{
				tip = "ЭКМП";
				word = "экспертизы качества медицинской помощи";
			}

			string comp = "";
			switch (s_tip)
			{
				case 1:
					comp = "МЭК";
					break;
				case 2:
					comp = "МЭЭ";
					break;
				case 3:
					comp = "ЭКМП";
					break;
			}

			string Day = Convert.ToString(Utils.getLastDayOfMonth(year, month));

			DateTime fd = (Convert.ToDateTime(year + "-" + month + "-1"));
			DateTime ld = (Convert.ToDateTime(year + "-" + month + "-" + Day));

			decimal sum10 = 0;
			int kol10 = 0;
			string kol = "";
			using (var db = new DbWorker(sank.Current))
			{
				DbCommand cmd = db.CreateCommand();

				// Unlike the notice builder, only sank rows with S_PENALTY > 0 make an
				// organisation count.
				cmd.CommandText = string.Format(@"select count(*)
                                                    from(select MCOD
                                                    from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK
                                                    where S_PENALTY>0 and MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and S_TIP={2}
                                                    group by MCOD)as qqq", month, year, s_tip);
				kol10 = Convert.ToInt32(cmd.ExecuteScalar());
				if (kol10 > 0)
				{
					int[] mcod = new int[kol10];
					string[] Name = new string[kol10];
					cmd.CommandText = string.Format(@"select MCOD,ShortName
                                                        from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK join MO m on m.Code=a.MedOrgCode
                                                        where S_PENALTY>0 and MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and S_TIP={2}
                                                        group by MCOD,ShortName
                                                        order by MCOD", month, year, s_tip);
					var reader = cmd.ExecuteReader();
					int t = 0;
					while (reader.Read()) //создаем массивы списка МО и кодов МО
					{
						mcod[t] = Convert.ToInt32(reader[0]);
						Name[t] = Convert.ToString(reader[1]);


						t++;
					}
					reader.Close();
					for (int j = 0; j < kol10; j++)
					{
						string nameMo = "";
						string glv = "";
						string numContract = "";
						string numContractDate = "";

						cmd.CommandText = string.Format(@"select name,glvrach
                                                            from MO
                                                            where Code={0}", mcod[j]);
						reader = cmd.ExecuteReader(); //данные из таблицы МО их два столбца
						t = 0;
						while (reader.Read())
						{
							nameMo = reader[0].ToString();
							glv = reader[1].ToString();
							t++;
						}
						reader.Close();

						//Количество записей по заключительным актам МЭК за определенный месяц и год по мо
						string tmp = @"\Templates\ПредписаниеМЭЭ_ЭКМП(ZENVINIX).xls";
						// Joins Sanctions and keeps only rows where DEsank is null, grouping per
						// act, sanction code and row month and year, so kol1 counts the orders to
						// be produced for this organisation.
						cmd.CommandText = string.Format(@"select COUNT(*),sum(sum_act)
                                                            from(
                                                            select ActNumber,DateStarts,sum(S_SUM)as sum_act,MCOD,USL_OK
                                                            from Acts a join sank s on a.Id=s.ID_AKT join MTypes mt on mt.Id=s.USL_OK join Sanctions sc on s.S_OSN=sc.Kod
                                                            where S_PENALTY>0 and MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and MCOD={2} and S_TIP={3} and  DEsank is null
                                                            group by ActNumber,ReportNumber,DateStarts,MCOD,USL_OK,text,S_TIP,Code,sc.id,month,year) as qqq", month, year, mcod[j], s_tip);
						reader = cmd.ExecuteReader();
						t = 0;
						int kol1 = 0;
						while (reader.Read()) //кол-во записей по МО за определенный месяц и год(сумма не используется)
						{
							kol1 = Convert.ToInt32(reader[0]);
							t++;
						}
						reader.Close();

						string[] nomer_akta = new string[kol1];
						string[] numakt = new string[kol1];
						decimal[] sum_act = new decimal[kol1];
						string[] sum = new string[kol1];
						string[] smo = new string[kol1];
						string[] t_osn = new string[kol1];
						int[] sank1 = new int[kol1];
						int[] uslOk = new int[kol1];
						int[] sankId = new int[kol1];
						int[] M = new int[kol1];
						int[] Y = new int[kol1];
						string member = "";
						// Column 4 here is the summed S_PENALTY, column 6 the sanction Code and
						// column 7 the number of sank rows in the group; fd and ld are passed but
						// not referenced by the format string.
						cmd.CommandText = string.Format(@"select ActNumber,DateStarts,S_TIP,text,sum(S_PENALTY)as sum_act,usl_ok,Code,count(*)count,sc.id,month,year
                                                        from Acts a 
                                                        join sank s on a.Id=s.ID_AKT 
                                                        join MTypes mt on mt.Id=s.USL_OK 
                                                        join Sanctions sc on s.S_OSN=sc.Kod
                                                        where S_PENALTY>0 and MONTH(DateStarts)={0} and YEAR(DateStarts)={1} and MCOD={2} and S_TIP={3} and  DEsank is null
                                                        group by ActNumber,ReportNumber,DateStarts,MCOD,USL_OK,text,S_TIP,Code,sc.id,month,year", month, year, mcod[j], s_tip, fd, ld);
						reader = cmd.ExecuteReader(); //Получаем данные из sql запроса для каждой строки заносим в массив

						t = 0;
						while (reader.Read())
						{
							nomer_akta[t] = Convert.ToString(reader[0]);
							numakt[t] = Convert.ToDateTime(reader[1]).ToString("dd.MM.yyyy");
							t_osn[t] = Convert.ToString(reader[6]);
							sank1[t] = Convert.ToInt32(reader[7]);

							smo[t] = tip;
							sum_act[t] = Convert.ToDecimal(reader[4]);
							sum[t] = Convert.ToString(reader[3]);
							uslOk[t] = Convert.ToInt32(reader[5]);
							sankId[t] = Convert.ToInt32(reader[8]);
							M[t] = Convert.ToInt32(reader[9]);
							Y[t] = Convert.ToInt32(reader[10]);
							t++;
						}
						reader.Close();
						sum10 = 0;
						// The same Act instance is reused for every row, and only its MTypeId
						// changes before each penalty calculation.
						Act aa = new Act();
						//Занесение данных для каждой строки числа с копейками, печать предписаний и сбор данных
						for (int i = 0; i < kol1; i++)
						{
							// A fresh Excel instance and a fresh copy of the template are opened
							// for every row, so each order fills rows 30 to 34 of a clean sheet.
							Microsoft.Office.Interop.Excel.Application ex = new Microsoft.Office.Interop.Excel.Application();
							Microsoft.Office.Interop.Excel.Workbook wb = ex.Workbooks.Open(Environment.CurrentDirectory + tmp); //Открываем книгу.
							Microsoft.Office.Interop.Excel.Worksheet sheet = wb.Worksheets[1];
							sheet.Cells[18, 5] = nameMo;
							sheet.Cells[20, 5] = glv;
							sheet.Cells[11, 2] = comboBox3.Text;
							// The calculator is picked from the group's own month and year
							// columns, not from the month selected in the window.
							IPenaltyCalculator penalty = PenaltyCalculator.GetPenaltyCalculator(Y[i], M[i]);

							sheet.Cells[30, 1] = nomer_akta[i];
							sheet.Cells[30, 2] = t_osn[i];
							aa.MTypeId = uslOk[i];
							sheet.Cells[30, 3] = penalty.CalculatePenalty(aa).ToString("00.00");
							sheet.Cells[30, 4] = sank1[i];
							// The amount is the rate times the summed S_PENALTY divided by 100.
							// For example, a rate of 30 and a sum of 1000 give 300, formatted as
							// "300.00"; the "00.00" format pads small values, so 5.5 shows as
							// "05.50".
							sheet.Cells[30, 5] = (penalty.CalculatePenalty(aa) * sum_act[i] / 100).ToString("00.00");
							// sum10 is set to this row's amount alone, so the fine in each order
							// covers only its own act and basis.
							sum10 = penalty.CalculatePenalty(aa) * sum_act[i] / 100;
							member = nomer_akta[i];
							sheet.Cells[32, 5] = (penalty.CalculatePenalty(aa) * sum_act[i] / 100).ToString("00.00");
							double isum = Convert.ToDouble(sum10);
							String pred_num;
							int Kops = 0;
							// Splits the amount into whole rubles and kopecks, using the same
							// rounding steps as the notice.
							if (Convert.ToInt32((isum - Convert.ToDouble(Convert.ToInt32(isum))) * 100) < 0)
							{
								Kops = 100 + Convert.ToInt32((isum - Convert.ToDouble(Convert.ToInt32(isum))) * 100);
							}
							else
							{
								Kops = Convert.ToInt32((isum - Convert.ToDouble(Convert.ToInt32(isum))) * 100);
							}
							pred_num = RusNumber.Str((int)isum) + "руб.  " + Kops + " коп.";
							cmd.CommandText = string.Format(@"select Number,Date from ContractsNumber where MOCode={0} and DateS<='{1}' and DateE>='{2}'", mcod[j], fd, ld);
							reader = cmd.ExecuteReader();
							while (reader.Read())
							{
								numContract = reader[0] == DBNull.Value ? "" : reader[0].ToString();
								numContractDate = reader[1] == DBNull.Value ? "" : Convert.ToDateTime(reader[1]).ToString("dd.MM.yyyy");
							}
							reader.Close();
							// The plural suffix depends on kol1, the count of all rows for the
							// organisation, even though each order names a single act.
							if (kol1 > 1)
							{
								kol = "ы";
							}
							else
							{
								kol = "";
							}
							// member is set anew for each row, so every order lists only its own
							// act number followed by the period text once.
							member += " с " + fd.ToString("dd.MM.yyyy") + "г. по " + ld.ToString("dd.MM.yyyy") + "г.";
							sheet.Cells[26, 1] = "В соответствии с частью 1 статьи 41 Федерального закона от 29.11.2010 №326-ФЗ «Об обязательном медицинском страховании в Российской Федерации», договором " + numContract + " от " + numContractDate + "г. на оказание и оплату медицинской помощи по ОМС по результатам " + word + " составлен" + kol + " акт" + kol + ": " + member + ". По актам установлены следующие нарушения в соответствии с перечнем оснований для отказа в оплате медицинской помощи (уменьшения оплаты медицинской помощи), предусматривающие оплату медицинской организацией штрафных санкций:";
							// Uses sum10 in its default string form for the numeric amount and
							// pred_num for the rubles-and-kopecks form.
							sheet.Cells[34, 1] = "Медицинская организация  обязана в  течение не более 30 (календарных) дней со дня получения настоящего предписания уплатить штраф в размере " + sum10 + " руб. (" + pred_num + ").путем перечисления  на текущий счет страховой медицинской организации: ";
							string path = "Предписания\\" + year + "\\" + month;
							if (!Directory.Exists(path))
							{
								Directory.CreateDirectory(path);
							}
							// The row index i is appended to the name so that each order for the
							// same organisation gets its own file.
							string fileName = Environment.CurrentDirectory + "\\" + path + "\\Предписание по " + comp + "(" + Name[j].Replace("\"", "") + ")" + Convert.ToString(i) + ".xls";
							ex.DisplayAlerts = false;
							wb.SaveAs(fileName, Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal); //сохранение книги Предписания
							ex.Quit();
						}
					}
					System.Windows.MessageBox.Show("Выгрузка " + comp + " завершена");
				}
				else
				{
					System.Windows.MessageBox.Show("За данный период нет актов" + tip);
				}
			}
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			// The "company" value from App.Current.config selects the builder; this handler
			// produces type 1 (МЭК) notices only.
			if (Convert.ToInt32(App.Current.config["company"]) == (int)Company.Bradaza)
				Uved_Bradaza();

			if (Convert.ToInt32(App.Current.config["company"]) == (int)Company.TORVORO)
				Uved_TORVORO(1, 1);
		}

		//Формирование уведомлений для передачи в СМО за период
		private void Uved_Button_Click(object sender, RoutedEventArgs e)
		{
			// Types 2 and 3 run one after the other, each showing its own completion message,
			// before the folder opens.
			if (Convert.ToInt32(App.Current.config["company"]) == (int)Company.Bradaza)
			{
				Uved_Bradaza(2, 1);
				Uved_Bradaza(3, 1);
			}

			if (Convert.ToInt32(App.Current.config["company"]) == (int)Company.TORVORO)
			{
				Uved_TORVORO(2, 1);
				Uved_TORVORO(3, 1);
			}

			// Explorer opens the month folder whatever branch ran, so this path is built the same
			// way as in the builder.
			string path = "Уведомления\\" + ((DateView)DataContext).Year + "\\" +
					  ((DateView)DataContext).Month;
			System.Diagnostics.Process.Start("explorer.exe", Environment.CurrentDirectory + "\\" + path);
		}

		/// <summary>
		/// Выгрузка приказов
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Pred_Button_Click(object sender, RoutedEventArgs e)
		{

			// Orders are produced only for the company that matches this branch; for any other
			// setting, only the Explorer step runs.
			if (Convert.ToInt32(App.Current.config["company"]) == (int)Company.TORVORO)
			{
				Pred_TORVORO(2, 1);
				Pred_TORVORO(3, 1);
			}

			string path = "Предписания\\" + ((DateView)DataContext).Year + "\\" + ((DateView)DataContext).Month;
			System.Diagnostics.Process.Start("explorer.exe", Environment.CurrentDirectory + "\\" + path);
		}

		/// <summary>
		/// Выбор базы данных по выбранному году
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cmbYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// When month 12 is selected in comboBox3, the previous year's connection strings are
			// loaded instead of those for the selected year.
			if (cmbYear.Text != "")
			{
				if (comboBox3.SelectedIndex + 1 == 12)
					SelectedYearBase(Convert.ToInt32(cmbYear.SelectedValue) - 1);
				else
					SelectedYearBase(Convert.ToInt32(cmbYear.SelectedValue));
			}
		}


		/// <summary>
		/// Reopens config.xml on each call and reads the keys "polconstr" and "stacconstr" with the
		/// year appended.
		/// </summary>
		private void SelectedYearBase(int year)
		{
			ConfigFile config = new ConfigFile();
			config.Open("config.xml");
			PolDb.Current.ConnectionString = config["polconstr" + year];
			StacDb.Current.ConnectionString = config["stacconstr" + year];
		}

		private void ExpMEKListClick(object sender, RoutedEventArgs e)
		{
			// Opens the expert list for type 1, seeded with the current start and end months and
			// years; cmbYear.Text and cmbYearEnd.Text must hold numbers, or Convert.ToInt32
			// throws.
			var wnd = new ExpList(Convert.ToInt32(comboBox3.SelectedValue), Convert.ToInt32(cmbYear.Text),
								  Convert.ToInt32(MonthEnd.SelectedValue), Convert.ToInt32(cmbYearEnd.Text), 1);
			var m1 = 0;
			var m2 = 0;
			var year1 = 0; var year2 = 0;
			var found = 0;
			var mo = "";

			// If the dialog is cancelled, mo stays empty and none of the selections below change.
			if (wnd.ShowDialog().Value)
			{
				m1 = wnd.m1;
				year1 = wnd.y1;
				m2 = wnd.m2;
				year2 = wnd.y2;
				mo = wnd.mo;
			}

			if (mo != "")
			{
				// Month combos are zero-based, so month m1 maps to index m1 - 1.
				comboBox3.SelectedIndex = m1 - 1;
				cmbYear.Text = year1.ToString();

				MonthEnd.SelectedIndex = m2 - 1;
				cmbYearEnd.Text = year2.ToString();
				var p = 0;

				// Keeps the index of the last organisation whose ShortName equals mo; if none
				// matches, found stays 0 and the first list item is selected.
				foreach (LPUView lpu in listBox1.ItemsSource)
				{
					if (lpu.MO.ShortName == mo)
					{
						found = p;
					}
					p++;
				}
				listBox1.SelectedIndex = found;
			}
		}

		/// <summary>
		/// Works like the type 1 handler, but opens the list for type 2.
		/// </summary>
		private void ExpMEEListClick(object sender, RoutedEventArgs e)
		{
			var wnd = new ExpList(Convert.ToInt32(comboBox3.SelectedValue), Convert.ToInt32(cmbYear.Text),
								  Convert.ToInt32(MonthEnd.SelectedValue), Convert.ToInt32(cmbYearEnd.Text), 2);
			var m1 = 0;
			var m2 = 0;
			var year1 = 0; var year2 = 0;
			var found = 0;
			var mo = "";

			if (wnd.ShowDialog().Value)
			{
				m1 = wnd.m1;
				year1 = wnd.y1;
				m2 = wnd.m2;
				year2 = wnd.y2;
				mo = wnd.mo;
			}

			if (mo != "")
			{
				comboBox3.SelectedIndex = m1 - 1;
				cmbYear.Text = year1.ToString();

				MonthEnd.SelectedIndex = m2 - 1;
				cmbYearEnd.Text = year2.ToString();
				var p = 0;

				foreach (LPUView lpu in listBox1.ItemsSource)
				{
					if (lpu.MO.ShortName == mo)
					{
						found = p;
					}
					p++;
				}
				listBox1.SelectedIndex = found;
			}
		}

		/// <summary>
		/// Works like the type 1 handler, but opens the list for type 3.
		/// </summary>
		private void ExpEKMPListClick(object sender, RoutedEventArgs e)
		{
			var wnd = new ExpList(Convert.ToInt32(comboBox3.SelectedValue), Convert.ToInt32(cmbYear.Text),
								  Convert.ToInt32(MonthEnd.SelectedValue), Convert.ToInt32(cmbYearEnd.Text), 3);
			var m1 = 0;
			var m2 = 0;
			var year1 = 0; var year2 = 0;
			var found = 0;
			var mo = "";

			if (wnd.ShowDialog().Value)
			{
				m1 = wnd.m1;
				year1 = wnd.y1;
				m2 = wnd.m2;
				year2 = wnd.y2;
				mo = wnd.mo;
			}

			if (mo != "")
			{
				comboBox3.SelectedIndex = m1 - 1;
				cmbYear.Text = year1.ToString();

				MonthEnd.SelectedIndex = m2 - 1;
				cmbYearEnd.Text = year2.ToString();
				var p = 0;

				foreach (LPUView lpu in listBox1.ItemsSource)
				{
					if (lpu.MO.ShortName == mo)
					{
						found = p;
					}
					p++;
				}
				listBox1.SelectedIndex = found;
			}
		}

		/// <summary>
		/// Changing the end year triggers nothing, unlike the start year, which reloads connection
		/// strings.
		/// </summary>
		private void cmbYearEnd_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}
	}
}
