/*
 * Edits one expertise act in a WPF window and writes it to several databases. The constructor
 * hides grid columns and controls according to the expertise type. Save takes the Act bound to
 * grid1 and either inserts it with its expertises or updates a stored one, using
 * DbFramework-generated SQL run by Dapper on ActsDb. It then links rows in the sank table to the
 * act. For types other than 6 and 7 whose IdReport is not -1, it also recomputes each case's
 * yearly sum and passes it to the set_sank_sluch stored procedure on a database chosen by MTypeId.
 * Save reports its outcome through saveFailed, which button1_Click checks before closing the
 * dialog, and through Added.
 */
using DbFramework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FirebirdSql.Data.FirebirdClient;
using System.Windows.Input;
using System.Data.Common;
using System.Data.SqlClient;
using Dapper;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для ActEditing.xaml
    /// </summary>
    public partial class ActEditing : Window
    {
        /// <summary>
        /// Save sets this to true once a new act and its expertises are inserted. Nothing in this
        /// class resets it, so it stays true for the window's life even if a later save fails.
        /// </summary>
        public bool Added = false;
        /// <summary>
        /// Save clears this at its start and sets it in its catch block, so after each call it
        /// tells whether that call hit an exception.
        /// </summary>
        private bool saveFailed = false;

        /// <summary>
        /// ExpID chooses the layout: 6 and 7 get a reduced form, and every other value gets the
        /// full form with lists loaded from ActsDb. Visibility.Hidden still keeps each control's
        /// layout space, unlike Collapsed.
        /// </summary>
        public ActEditing(int ExpID)
        {
            InitializeComponent();

            if (ExpID == 6 || ExpID == 7)
            {
                // Columns are addressed by position, so reordering columns in the XAML changes
                // which ones these indices hide. ElementAt throws if the grid has fewer than 15
                // columns.
                dataGrid1.Columns.ElementAt(5).Visibility = Visibility.Hidden;
                dataGrid1.Columns.ElementAt(6).Visibility = Visibility.Hidden;
                dataGrid1.Columns.ElementAt(9).Visibility = Visibility.Hidden;
                dataGrid1.Columns.ElementAt(13).Visibility = Visibility.Hidden;
                dataGrid1.Columns.ElementAt(14).Visibility = Visibility.Hidden;
                Recommendation.Visibility = Visibility.Hidden;

                // Type 6 also hides Conclusion and sets the grid's top margin to 100. Type 7 keeps
                // Conclusion and the grid margin from the XAML.
                if (ExpID == 6)
                {
                    dataGrid1.Margin = new Thickness(0, 100, 0, 30);
                    Conclusion.Visibility = Visibility.Hidden;
                }

                PurposeExp.Visibility = Visibility.Hidden;
                DopDoc.Visibility = Visibility.Hidden;

                dse.Visibility = Visibility.Hidden;
                dee.Visibility = Visibility.Hidden;

                MedDocBox.Visibility = Visibility.Hidden;

                label2_Copy.Visibility = Visibility.Hidden;
                label3_Copy.Visibility = Visibility.Hidden;
                label4.Visibility = Visibility.Hidden;

                Load.Visibility = Visibility.Hidden;

                cb.Visibility = Visibility.Hidden;

                gb.Visibility = Visibility.Hidden;
            }
            else
            {
                // Only the full form loads the lists, passing false. LoadLists is not called for
                // types 6 and 7.
                ActsDb.Current.LoadLists(false);
                gb.Visibility = Visibility.Visible;
                // Load stays visible only for types 3, 4 and 5. For example, type 2 hides it and
                // type 4 keeps it.
                if (ExpID != 3 && ExpID != 4 && ExpID != 5)
                {
                    Load.Visibility = Visibility.Hidden;
                }

                dataGrid1.Margin = new Thickness(0, 150, 0, 30);

                // Column 8 is hidden for every type that reaches this branch. Types 0 and 1 also
                // hide Recommendation, while types 2 to 5 and any other value keep it.
                if (ExpID == 0 || ExpID == 1)
                {
                    Recommendation.Visibility = Visibility.Hidden;
                    dataGrid1.Columns.ElementAt(8).Visibility = Visibility.Hidden;
                }
                else
                {
                    dataGrid1.Columns.ElementAt(8).Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// A single click gives keyboard focus and selection to an editable cell that is not
        /// already in edit mode. Read-only cells, cells already editing and senders that are not a
        /// DataGridCell are left alone.
        /// </summary>
        private void CellClicked(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                if (!cell.IsSelected)
                {
                    cell.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Save(0, 0) shows the success message and passes no fallback parameter group.
        /// DialogResult is set only when Save did not catch an error.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {            
            Save(0,0);
            if (!saveFailed)
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Creates the parameter through the command itself, so one helper serves every provider
        /// used here. A null value is stored as DBNull.Value, the ADO.NET marker for a database
        /// NULL.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// When u is 0, a success message is shown at the end; any other value saves silently.
        /// param is used only as PARAM_GROUP for a new act of type 6 or 7 with MTypeId 3, IdReport
        /// not -1 and ParamGroup 0. Exceptions are not rethrown: they are shown in a message box
        /// and recorded in saveFailed.
        /// </summary>
        public void Save(int u, int param)
        {
            saveFailed = false;
            try
            {
                string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                // If the DataContext is not an Act, the cast gives null and the next line throws,
                // which the catch turns into a message box.
                Act currentAct = grid1.DataContext as Act;
                // When _DateStart is null, DateStarts is set to today's date at midnight before
                // anything is written.
                if(currentAct._DateStart == null)
                {
                    currentAct.DateStarts = DateTime.Now.Date;
                }
                // OwnerId 45 maps to group 2 and every other owner to group 1. The group is later
                // sent as S_IST and @s_ist.
                int OwnerGroup = 0;
                if (currentAct.OwnerId == 45)
                {
                    OwnerGroup = 2;//2-ПФ
                }
                else
                {
                    OwnerGroup = 1;//1-ФСС
                }
                // ExGroup is sent as s_tip. ExpTypeId 0 to 2 gives 2, 3 to 5 gives 3, and 6 or 7
                // gives 1; any other value, including negatives, leaves it 0.
                int ExGroup = 0;
                if (currentAct.ExpTypeId >= 0 && currentAct.ExpTypeId <= 2) { ExGroup = 2; }//2-ЭКМП
                if (currentAct.ExpTypeId >= 3 && currentAct.ExpTypeId <= 5) { ExGroup = 3; }//3-ЭКСМП
                if (currentAct.ExpTypeId == 6 || currentAct.ExpTypeId == 7) { ExGroup = 1; }//1-ЭМП
                // dbw runs the sank and nPresentRep statements on sank.Current, while dbAct holds
                // the Act and Expertise rows on ActsDb.Current. Both are disposed when control
                // leaves these blocks, whether by success or by an exception.
                using (DbWorker dbw = new DbWorker(sank.Current))
                {
                    using (DbWorker dbAct = new DbWorker(ActsDb.Current))
                    {
                        // The report range runs from the first day of Month/Year to the last day
                        // of MonthEnd/YearEnd. Convert.ToDateTime parses these strings with the
                        // current culture. For example, Month 2 and MonthEnd 4 in one year span
                        // the 1st of month 2 to the last day of month 4. The statements using
                        // @dateStart and @dateEnd compare DATE_REPORT inclusively with both ends.
                        DateTime firsActDay = Convert.ToDateTime("01-" + currentAct.Month + "-" + currentAct.Year);
                        string LastDay = Convert.ToString(Utils.getLastDayOfMonth(currentAct.YearEnd, currentAct.MonthEnd));
                        DateTime lastActDay = Convert.ToDateTime(LastDay + "-" + currentAct.MonthEnd + "-" + currentAct.YearEnd);

                        // CodeOsnDiag follows Event.Diag for every case whose Diag is not null. A
                        // null Diag leaves the current CodeOsnDiag unchanged on this pass.
                        for (int i = 0; i < currentAct.Expertises.Count; i++)
                        {
                            if (currentAct.Expertises.ElementAt(i).Event.Diag != null)
                            {
                                currentAct.Expertises.ElementAt(i).CodeOsnDiag = currentAct.Expertises.ElementAt(i).Event.Diag;
                            }
                        }

                        // Id 0 marks an act not yet stored: it is inserted with its expertises and
                        // then linked to sank rows. Any other Id takes the update path.
                        if (currentAct.Id == 0)
                        {
                            DateTime reportDate = currentAct.ActReportsDate;                            
                            // This loop runs before the insert, so the nfptp values it sets are
                            // saved with the expertises. It also copies Event.Diag into
                            // CodeOsnDiag again, this time without the null check above.
                            for (int i = 0; i < currentAct.Expertises.Count; i++)
                            {
                                currentAct.Expertises.ElementAt(i).CodeOsnDiag = currentAct.Expertises.ElementAt(i).Event.Diag;
                                DbCommand comAct = dbw.CreateCommand();
                                // Totals s_sum over the case's sank rows, matched by idcase equal
                                // to ForeignId, with the act's MTypeId, owner group and
                                // MedOrgCode, within the report range. The result is 0 when
                                // nothing matches.
                                comAct.CommandText = @"select coalesce (sum(s_sum),0) from sank where idcase=@idcase 
                                                               and usl_ok=@uslOk and s_ist=@sIst and mcod=@mcod and  date_report>=@dateStart 
                                                               and date_report<=@dateEnd";
                                AddParameter(comAct, "@idcase", currentAct.Expertises.ElementAt(i).ForeignId);
                                AddParameter(comAct, "@uslOk", currentAct.MTypeId);
                                AddParameter(comAct, "@sIst", OwnerGroup);
                                AddParameter(comAct, "@mcod", currentAct.MedOrgCode);
                                AddParameter(comAct, "@dateStart", firsActDay);
                                AddParameter(comAct, "@dateEnd", lastActDay);


                                decimal sumAct = Convert.ToDecimal(comAct.ExecuteScalar());
                                // For types 6 and 7, nfptp becomes -1 only when it was 0 and the
                                // case's sank total is positive; every other combination sets it
                                // to 0. Examples: nfptp 0 with total 150 gives -1, nfptp 0 with
                                // total 0 stays 0, and nfptp 5 becomes 0 whatever the total.
                                if (currentAct.ExpTypeId == 6 || currentAct.ExpTypeId == 7)
                                {
                                    if (currentAct.Expertises.ElementAt(i).nfptp == 0 && sumAct > 0)
                                    {
                                        currentAct.Expertises.ElementAt(i).nfptp = -1;
                                    }
                                    else
                                    {
                                        currentAct.Expertises.ElementAt(i).nfptp = 0;
                                    }
                                }
                                else
                                {
                                    // For other types, an nfptp of 0 becomes -1 regardless of the
                                    // sank total, and non-zero values are kept.
                                    if (currentAct.Expertises.ElementAt(i).nfptp == 0)
                                    {
                                        currentAct.Expertises.ElementAt(i).nfptp = -1;
                                    }
                                }
                            }

                            // The insert is generated from the Act table binding, and Dapper fills
                            // its parameters from the act's properties. The single int returned
                            // becomes the act's Id; Single throws unless exactly one row comes
                            // back.
                            string query = DbFramework.SqlGenerator.GetInsertSql(dbAct.Schema.TableBindings[typeof(Act)]);
                            currentAct.Id = dbAct.Connection.Query<int>(query, currentAct).Single();

                            // Each expertise gets the new Id as its ActId before its own insert.
                            // Dapper then runs the Expertise insert once per item in the list.
                            foreach (var item in currentAct.Expertises)
                            {
                                item.ActId = currentAct.Id;
                            }
                            query = DbFramework.SqlGenerator.GetInsertSql(dbAct.Schema.TableBindings[typeof(Expertise)]);
                            dbAct.Connection.Execute(query, currentAct.Expertises);
                            // Added is set as soon as both inserts succeed, so it stays true even
                            // if a later sank step throws. The act's Id is now non-zero, so
                            // another Save on the same act takes the update path.
                            Added = true;                                                        
                            DbCommand com2 = dbw.CreateCommand();

                            // An act of type 6 or 7 with exactly one case whose SanctionId is 1 or
                            // 2 skips the bulk sank update below. Two cases, or one case with
                            // SanctionId 3, still run it.
                            bool singleSanctionAct = currentAct.Expertises.Count == 1 && (currentAct.Expertises.ElementAt(0).SanctionId == 1 || currentAct.Expertises.ElementAt(0).SanctionId == 2) && (currentAct.ExpTypeId == 6 || currentAct.ExpTypeId == 7);

                            // Types 6 and 7, and any act with IdReport -1, link sank rows in one
                            // bulk update. All other acts go case by case in the else branch,
                            // setting sums and calling set_sank_sluch.
                            if (currentAct.ExpTypeId == 6 || currentAct.ExpTypeId == 7 || currentAct.IdReport == -1)
                            {
                                // Only type 6 with OwnerId 45 also records the act number in
                                // MEKnumbers. The text is built from the number, DateStarts as
                                // dd-MM-yyyy, MTypeString and MedOrg.ShortName, and the insert
                                // runs on its own DbWorker for sank.Current.
                                if (currentAct.ExpTypeId == 6 && currentAct.OwnerId == 45)
                                {
                                    using (DbWorker dbad = new DbWorker(sank.Current))
                                    {

                                        DbCommand comp = dbad.CreateCommand();

                                        comp.CommandText = "insert into MEKnumbers (mekNumber,com) values (@mekNumber,@com)";
                                        AddParameter(comp, "@mekNumber", currentAct.ActNumber);
                                        AddParameter(comp, "@com", "№" + currentAct.ActNumber
                                            + " от " + currentAct.DateStarts.ToString("dd-MM-yyyy")+ " - " + currentAct.MTypeString+", " + currentAct.MedOrg.ShortName);

                                        comp.ExecuteNonQuery();
                                    }
                                }

                                if (!singleSanctionAct)
                                {
                                    // Every bulk variant claims only rows in the report range for
                                    // this MedOrgCode, owner group, MTypeId and ExGroup whose
                                    // ID_AKT is null or 0, so rows already tied to another act are
                                    // untouched. With IdReport -1, rows must also have id_report
                                    // -1, and S_OSN takes the first case's Sanction.Kod, so this
                                    // variant needs at least one case.
                                    if (currentAct.IdReport == -1)
                                    {
                                        com2.CommandText = @"update sank set ID_AKT=@idAkt, S_OSN=@sOsn
                                                        where DATE_REPORT >=@dateStart and DATE_REPORT<=@dateEnd and MCOD=@mcod and (ID_AKT is null or ID_AKT=0)
                                                            and S_IST=@sIst and usl_ok=@uslOk
                                                            and s_tip=@sTip and id_report=-1";
                                        AddParameter(com2, "@sOsn", currentAct.Expertises.ElementAt(0).Sanction.Kod);
                                    }
                                    else if (currentAct.MTypeId == 3 && currentAct.IdReport != -1)
                                    {
                                        // For MTypeId 3, rows are narrowed to one PARAM_GROUP: the
                                        // act's ParamGroup, or the param argument when ParamGroup
                                        // is 0. For example, ParamGroup 0 with param 2 matches
                                        // PARAM_GROUP 2.
                                        com2.CommandText = @"update sank set ID_AKT=@idAkt
                                                        where DATE_REPORT >=@dateStart and DATE_REPORT<=@dateEnd and MCOD=@mcod and (ID_AKT is null or ID_AKT=0)
                                                            and S_IST=@sIst and usl_ok=@uslOk
                                                            and PARAM_GROUP=@paramGroup and s_tip=@sTip";
                                        AddParameter(com2, "@paramGroup", (currentAct.ParamGroup==0 ? param : currentAct.ParamGroup));
                                    }
                                    else
                                    {
                                        // Any other act on this path links every unassigned
                                        // matching row, with no PARAM_GROUP or id_report filter.
                                        com2.CommandText = @"update sank set ID_AKT=@idAkt
                                                        where DATE_REPORT >=@dateStart and DATE_REPORT<=@dateEnd and MCOD=@mcod and (ID_AKT is null or ID_AKT=0)
                                                            and S_IST=@sIst and usl_ok=@uslOk
                                                            and s_tip=@sTip";
                                    }
                                    // These parameters are shared by all three variants and are
                                    // added after the variant-specific ones.
                                    AddParameter(com2, "@idAkt", currentAct.Id);
                                    AddParameter(com2, "@dateStart", firsActDay);
                                    AddParameter(com2, "@dateEnd", lastActDay);
                                    AddParameter(com2, "@mcod", currentAct.MedOrgCode);
                                    AddParameter(com2, "@sIst", OwnerGroup);
                                    AddParameter(com2, "@uslOk", currentAct.MTypeId);
                                    AddParameter(com2, "@sTip", ExGroup);

                                    com2.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                // Each case's sank row is claimed and given its nfp_tp, fine and
                                // Sanction.Kod. The case's yearly total is then recomputed and
                                // passed to set_sank_sluch. com2 serves both the update and the
                                // select, so its parameters are cleared before each statement.
                                for (int i = 0; i < currentAct.Expertises.Count; i++)
                                {
                                    com2.Parameters.Clear();
                                    // Rows are matched by idcase equal to Event.Id and only while
                                    // ID_AKT is null or 0, so a row already tied to another act
                                    // keeps its values. S_SUM comes from nfp_tp, not nfptp.
                                    com2.CommandText = @"update sank set ID_AKT=@idAkt, S_SUM=@sSum, S_PENALTY=@sPenalty, S_OSN=@sOsn
                                                        where DATE_REPORT >=@dateStart and DATE_REPORT<=@dateEnd and MCOD=@mcod and (ID_AKT is null or ID_AKT=0)
                                                        and S_IST=@sIst and usl_ok=@uslOk and s_tip=@sTip and idcase=@idcase";
                                    AddParameter(com2, "@idAkt", currentAct.Id);
                                    AddParameter(com2, "@sSum", currentAct.Expertises.ElementAt(i).nfp_tp);
                                    AddParameter(com2, "@sPenalty", currentAct.Expertises.ElementAt(i).fine);
                                    AddParameter(com2, "@sOsn", currentAct.Expertises.ElementAt(i).Sanction.Kod);
                                    AddParameter(com2, "@dateStart", firsActDay);
                                    AddParameter(com2, "@dateEnd", lastActDay);
                                    AddParameter(com2, "@mcod", currentAct.MedOrgCode);
                                    AddParameter(com2, "@sIst", OwnerGroup);
                                    AddParameter(com2, "@uslOk", currentAct.MTypeId);
                                    AddParameter(com2, "@sTip", ExGroup);
                                    AddParameter(com2, "@idcase", currentAct.Expertises.ElementAt(i).Event.Id);


                                    com2.ExecuteNonQuery();

                                    // SluchYear picks which DATE_REPORT year is summed for the
                                    // case. Starting from Event.ReportYear, it moves on one year
                                    // when that year is before the act's Year. It also moves on
                                    // when the event ended from 25 to 31 December, MTypeId is 3
                                    // and the end year is after YearEnd. Examples: ReportYear Y-1
                                    // with Year Y gives Y; ReportYear Y with an end on 28 December
                                    // of Y+1, MTypeId 3 and YearEnd Y gives Y+1.
                                    int SluchYear = currentAct.Expertises.ElementAt(i).Event.ReportYear;

                                    if (SluchYear < currentAct.Year ||
                                        (currentAct.Expertises.ElementAt(i).Event.EndDate.Month == 12 && currentAct.Expertises.ElementAt(i).Event.EndDate.Day >=25 && currentAct.MTypeId == 3 && currentAct.Expertises.ElementAt(i).Event.EndDate.Year > currentAct.YearEnd))
                                    {
                                        SluchYear = SluchYear + 1;
                                    }

                                    com2.Parameters.Clear();
                                    // coalesce makes the total 0 when there are no rows, so
                                    // Convert never sees DBNull.
                                    com2.CommandText = @"select coalesce(sum(S_SUM),0)
                                                                    from sank                                                                    
                                                                    where year(DATE_REPORT) = @sluchYear
                                                                                 and MCOD = @mcod
                                                                                 and S_IST=@sIst and usl_ok=@uslOk
                                                                                 and s_tip=@sTip and idcase=@idcase";
                                    AddParameter(com2, "@sluchYear", SluchYear);
                                    AddParameter(com2, "@mcod", currentAct.MedOrgCode);
                                    AddParameter(com2, "@sIst", OwnerGroup);
                                    AddParameter(com2, "@uslOk", currentAct.MTypeId);
                                    AddParameter(com2, "@sTip", ExGroup);
                                    AddParameter(com2, "@idcase", currentAct.Expertises.ElementAt(i).Event.Id);

                                    // FullsluchSum is the case's S_SUM over all sank rows of
                                    // SluchYear, whatever their act, including the row just
                                    // updated. set_sank_sluch therefore receives the case's total,
                                    // not this act's share.
                                    decimal FullsluchSum = Convert.ToDecimal(com2.ExecuteScalar());
                                    // All four DbWorkers are created for every case and disposed
                                    // at the end of each iteration. MTypeId decides which one runs
                                    // the procedure.
                                    using (DbWorker dbasd = new DbWorker(PolDb.Current))
                                    {
                                        using (DbWorker dbasf = new DbWorker(StacDb.Current))
                                        {
                                            using (DbWorker dbaef = new DbWorker(AmbDbEx.Current))
                                            {
                                                using (DbWorker aEdb = new DbWorker(DispDb.Current))
                                                {
                                                    SqlCommand comsql = (SqlCommand)dbaef.CreateCommand();
                                                    FbCommand comFB = (FbCommand)aEdb.CreateCommand();

                                                    // MTypeId picks the target database. 4 uses AmbDbEx
                                                    // through SqlClient, and 3 uses PolDb. 30, or any
                                                    // value whose integer tenth is 30 (300 to 309), uses
                                                    // DispDb. Every other value uses StacDb. The last
                                                    // three go through Firebird. The casts throw if a
                                                    // DbWorker's command is not of the expected provider
                                                    // type.
                                                    if (currentAct.MTypeId == 4)
                                                    {
                                                        comsql = (SqlCommand)dbaef.CreateCommand();
                                                    }
                                                    else if (currentAct.MTypeId == 3)
                                                    {
                                                        comFB = (FbCommand)dbasd.CreateCommand();
                                                    }
                                                    else if (currentAct.MTypeId == 30 || currentAct.MTypeId / 10 == 30)
                                                    {
                                                        comFB = (FbCommand)aEdb.CreateCommand();
                                                    }
                                                    else
                                                    {
                                                        comFB = (FbCommand)dbasf.CreateCommand();
                                                    }

                                                    // Both providers call the same procedure name with
                                                    // the same five parameters. Only the parameter types
                                                    // differ: Money for SqlClient and Decimal for
                                                    // Firebird.
                                                    if (currentAct.MTypeId == 4)
                                                    {
                                                        comsql.CommandText = "set_sank_sluch";
                                                        comsql.CommandType = System.Data.CommandType.StoredProcedure;

                                                        comsql.Parameters.Add("@idcase", System.Data.SqlDbType.Int).Value = currentAct.Expertises.ElementAt(i).Event.Id;
                                                        comsql.Parameters.Add("@s_tip", System.Data.SqlDbType.Int).Value = ExGroup;
                                                        comsql.Parameters.Add("@s_ist", System.Data.SqlDbType.Int).Value = OwnerGroup;
                                                        // The sum and penalty are money amounts and keep
                                                        // their kopecks.
                                                        comsql.Parameters.Add("@s_sum", System.Data.SqlDbType.Money).Value = FullsluchSum;
                                                        comsql.Parameters.Add("@s_penalty", System.Data.SqlDbType.Money).Value = currentAct.Expertises.ElementAt(i).fine;

                                                        comsql.ExecuteNonQuery();
                                                    }
                                                    else
                                                    {
                                                        comFB.CommandText = "set_sank_sluch";
                                                        comFB.CommandType = System.Data.CommandType.StoredProcedure;

                                                        comFB.Parameters.Add("@idcase", FbDbType.Integer).Value = currentAct.Expertises.ElementAt(i).Event.Id;
                                                        comFB.Parameters.Add("@s_tip", FbDbType.Integer).Value = ExGroup;
                                                        comFB.Parameters.Add("@s_ist", FbDbType.Integer).Value = OwnerGroup;
                                                        comFB.Parameters.Add("@s_sum", FbDbType.Decimal).Value = FullsluchSum;
                                                        comFB.Parameters.Add("@s_penalty", FbDbType.Decimal).Value = currentAct.Expertises.ElementAt(i).fine;

                                                        comFB.ExecuteNonQuery();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                          
                        }
                        else
                        {
                            // For a stored act, the act row and every expertise row are rewritten
                            // by generated update statements; Dapper runs the Expertise update
                            // once per item.
                            string sqlquery = DbFramework.SqlGenerator.GetUpdateSql(dbAct.Schema.TableBindings[typeof(Act)]);
                            dbAct.Connection.Execute(sqlquery, currentAct);
                            sqlquery = DbFramework.SqlGenerator.GetUpdateSql(dbAct.Schema.TableBindings[typeof(Expertise)]);
                            dbAct.Connection.Execute(sqlquery, currentAct.Expertises);

                            // Only acts of types other than 6 and 7 with IdReport not -1 touch
                            // sank here; the else branch handles the rest.
                            if (currentAct.ExpTypeId != 6 && currentAct.ExpTypeId != 7 && currentAct.IdReport != -1)
                            {
                                        DbCommand com2 = dbw.CreateCommand();
                                        for (int i = 0; i < currentAct.Expertises.Count; i++)
                                        {
                                            com2.Parameters.Clear();
                                            // Unlike the insert path, this matches rows that
                                            // already hold this act's ID_AKT. It refreshes sum,
                                            // penalty and S_OSN on the rows linked at the first
                                            // save and never claims new ones. @idAkt serves both
                                            // the SET and the WHERE.
                                            com2.CommandText = @"update sank set ID_AKT=@idAkt, S_SUM=@sSum, S_PENALTY=@sPenalty, S_OSN=@sOsn
                                                        where DATE_REPORT >=@dateStart and DATE_REPORT<=@dateEnd and MCOD=@mcod and ID_AKT=@idAkt
                                                        and S_IST=@sIst and usl_ok=@uslOk and s_tip=@sTip and idcase=@idcase";
                                            AddParameter(com2, "@idAkt", currentAct.Id);
                                            AddParameter(com2, "@sSum", currentAct.Expertises.ElementAt(i).nfp_tp);
                                            AddParameter(com2, "@sPenalty", currentAct.Expertises.ElementAt(i).fine);
                                            AddParameter(com2, "@sOsn", currentAct.Expertises.ElementAt(i).Sanction.Kod);
                                            AddParameter(com2, "@dateStart", firsActDay);
                                            AddParameter(com2, "@dateEnd", lastActDay);
                                            AddParameter(com2, "@mcod", currentAct.MedOrgCode);
                                            AddParameter(com2, "@sIst", OwnerGroup);
                                            AddParameter(com2, "@uslOk", currentAct.MTypeId);
                                            AddParameter(com2, "@sTip", ExGroup);
                                            AddParameter(com2, "@idcase", currentAct.Expertises.ElementAt(i).Event.Id);


                                            com2.ExecuteNonQuery();

                                    // Here the summed year is the later of the event's end year
                                    // and the act's Year. End year Y-1 with Year Y gives Y, and
                                    // end year Y+1 gives Y+1. ReportYear and the December rule
                                    // from the insert path play no part.
                                    int Syear = currentAct.Expertises.ElementAt(i).Event.EndDate.Year;
                                    int SluchYear = Syear < currentAct.Year ? currentAct.Year : currentAct.Expertises.ElementAt(i).Event.EndDate.Year;

                                    com2.Parameters.Clear();
                                    com2.CommandText = @"select coalesce(sum(S_SUM),0)
                                                                    from sank
                                                                    where year(DATE_REPORT) =@sluchYear 
                                                                                 and MCOD=@mcod
                                                                                 and S_IST=@sIst and usl_ok=@uslOk
                                                                                 and s_tip=@sTip and idcase=@idcase";
                                    AddParameter(com2, "@sluchYear", SluchYear);
                                    AddParameter(com2, "@mcod", currentAct.MedOrgCode);
                                    AddParameter(com2, "@sIst", OwnerGroup);
                                    AddParameter(com2, "@uslOk", currentAct.MTypeId);
                                    AddParameter(com2, "@sTip", ExGroup);
                                    AddParameter(com2, "@idcase", currentAct.Expertises.ElementAt(i).Event.Id);

                                    decimal FullsluchSum = Convert.ToDecimal(com2.ExecuteScalar());
                                    using (DbWorker dbasd = new DbWorker(PolDb.Current))
                                    {
                                        using (DbWorker dbasf = new DbWorker(StacDb.Current))
                                        {
                                            using (DbWorker dbaef = new DbWorker(AmbDbEx.Current))
                                            {
                                                using (DbWorker aEdb = new DbWorker(DispDb.Current))
                                                {
                                                    SqlCommand comsql = (SqlCommand)dbaef.CreateCommand();
                                                    FbCommand comFB = (FbCommand)aEdb.CreateCommand();

                                                    // The database choice by MTypeId and the
                                                    // set_sank_sluch call match the new-act path.
                                                    if (currentAct.MTypeId == 4)
                                                    {
                                                        comsql = (SqlCommand)dbaef.CreateCommand();
                                                    }
                                                    else if (currentAct.MTypeId == 3)
                                                    {
                                                        comFB = (FbCommand)dbasd.CreateCommand();
                                                    }
                                                    else if (currentAct.MTypeId == 30 || currentAct.MTypeId / 10 == 30)
                                                    {
                                                        comFB = (FbCommand)aEdb.CreateCommand();
                                                    }
                                                    else
                                                    {
                                                        comFB = (FbCommand)dbasf.CreateCommand();
                                                    }

                                                    if (currentAct.MTypeId == 4)
                                                    {
                                                        comsql.CommandText = "set_sank_sluch";
                                                        comsql.CommandType = System.Data.CommandType.StoredProcedure;

                                                        comsql.Parameters.Add("@idcase", System.Data.SqlDbType.Int).Value = currentAct.Expertises.ElementAt(i).Event.Id;
                                                        comsql.Parameters.Add("@s_tip", System.Data.SqlDbType.Int).Value = ExGroup;
                                                        comsql.Parameters.Add("@s_ist", System.Data.SqlDbType.Int).Value = OwnerGroup;
                                                        comsql.Parameters.Add("@s_sum", System.Data.SqlDbType.Money).Value = FullsluchSum;
                                                        comsql.Parameters.Add("@s_penalty", System.Data.SqlDbType.Money).Value = currentAct.Expertises.ElementAt(i).fine;

                                                        comsql.ExecuteNonQuery();
                                                    }
                                                    else
                                                    {
                                                        comFB.CommandText = "set_sank_sluch";
                                                        comFB.CommandType = System.Data.CommandType.StoredProcedure;

                                                        comFB.Parameters.Add("@idcase", FbDbType.Integer).Value = currentAct.Expertises.ElementAt(i).Event.Id;
                                                        comFB.Parameters.Add("@s_tip", FbDbType.Integer).Value = ExGroup;
                                                        comFB.Parameters.Add("@s_ist", FbDbType.Integer).Value = OwnerGroup;
                                                        comFB.Parameters.Add("@s_sum", FbDbType.Decimal).Value = FullsluchSum;
                                                        comFB.Parameters.Add("@s_penalty", FbDbType.Decimal).Value = currentAct.Expertises.ElementAt(i).fine;

                                                        comFB.ExecuteNonQuery();
                                                    }

                                                }

                                            }
                                        }
                                    }

                                }
                                    }
                                else
                            {
                                // Types 6 and 7 and IdReport -1 write the act and cases a second
                                // time, because they were already updated above. The act's
                                // nPresentRep row (ID = the first case's ForeignId) gets the first
                                // case's data. An act with no cases throws here.
                                sqlquery = DbFramework.SqlGenerator.GetUpdateSql(dbAct.Schema.TableBindings[typeof(Act)]);
                                dbAct.Connection.Execute(sqlquery, currentAct);
                                sqlquery = DbFramework.SqlGenerator.GetUpdateSql(dbAct.Schema.TableBindings[typeof(Expertise)]);
                                dbAct.Connection.Execute(sqlquery, currentAct.Expertises);

                                DbCommand comnPrsr = dbw.CreateCommand();
                                // SNpolis takes PolicyNumber, NumHistory takes DocNumber, Sdate
                                // and Edate take StartDate and EndDate, and Diag takes Diag. A
                                // null value is written as NULL through AddParameter.
                                comnPrsr.CommandText = @"update nPresentRep set  SNpolis=@SNpolis,NumHistory=@NumHistory,Sdate=@Sdate,Edate=@Edate,Diag=@Diag where ID=@id";
                                AddParameter(comnPrsr, "@id", currentAct.Expertises.ElementAt(0).ForeignId);
                                AddParameter(comnPrsr, "@SNpolis", currentAct.Expertises.ElementAt(0).Event.PolicyNumber);
                                AddParameter(comnPrsr, "@NumHistory", currentAct.Expertises.ElementAt(0).Event.DocNumber);
                                AddParameter(comnPrsr, "@Sdate", currentAct.Expertises.ElementAt(0).Event.StartDate);
                                AddParameter(comnPrsr, "@Edate", currentAct.Expertises.ElementAt(0).Event.EndDate);
                                AddParameter(comnPrsr, "@Diag", currentAct.Expertises.ElementAt(0).Event.Diag);

                                comnPrsr.ExecuteNonQuery();
                            }
                        }

                    }
                }
                // The message appears only after every step has succeeded. After an exception, the
                // catch runs instead and u has no effect.
                if (u == 0)
                {
                    MessageBox.Show("Изменения успешно сохранены!");
                }
                
            }
            catch (Exception xe)
            {
                // Marks the failure for button1_Click, then shows one message. It uses
                // InnerException.InnerException's message if present, otherwise InnerException's,
                // otherwise the exception's own; anything nested deeper is not shown.
                saveFailed = true;
                if (xe.InnerException != null)
                {
                    if (xe.InnerException.InnerException != null)
                    {
                        MessageBox.Show(xe.InnerException.InnerException.Message);
                    }
                    else
                    {
                        MessageBox.Show(xe.InnerException.Message);
                    }
                }
                else
                {
                    MessageBox.Show(xe.Message);
                }
            }
            // Runs after both the success path and a caught exception, closing PolDb's connection
            // by its connection string.
            PolDb.Current.CloseCon(PolDb.Current.ConnectionString);

        }

        private void grid1_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var currentAct1 = e.NewValue as Act;
        }

        /// <summary>
        /// Calls ActToWord directly; nothing is saved first.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            ActToWord();
        }
    }
}
