/*
 * Handles the main window's database actions: deleting the selected acts together with their
 * linked sanction records, and changing and saving connection strings. On Delete in the second
 * grid, each selected act is handled in turn. Depending on the act, its sanction rows in the sank
 * database are deleted or unlinked, and for other expertises a set_sank_sluch stored procedure
 * zeroes the case's sanction in one of four case databases. The act row is then removed from the
 * acts database and from both in-memory lists. SetCommandText loads a reused command with text and
 * positional @p parameters, and the connection handlers write confirmed connection strings to the
 * app config.
 */
namespace ActsExpertise
{
    using Dapper;
    using DbFramework;
    using FirebirdSql.Data.FirebirdClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Data.SqlClient;

    public partial class MainWindow : Window
    {
        private void dataGrid2_KeyUp(object sender, KeyEventArgs e)
        {
           if (e.Key == Key.Delete)
           {
                 try
                 {
                     if (MessageBox.Show("Вы действительно хотите удалить выбранные акты?", this.Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                     {
                        // Dapper binds @Id from the act's Id property when this script runs at the
                        // end of each act's processing.
                        string script = "delete Acts where Id=@Id";
                        // The grid's own collection and the DateView's Acts list are both kept so
                        // a deleted act disappears from the grid and from the underlying list
                        // alike.
                        var curList = dataGrid2.ItemsSource as System.Collections.ObjectModel.Collection<Act>;
                        var srcList = (DataContext as DateView).Acts as List<Act>;
                        // One sank connection and one acts connection serve the whole batch; the
                        // four case databases are opened further down, per expertise.
                        using (var sank = new DbWorker(ActsExpertise.sank.Current))
                        {
                            using (var dbworker = new DbWorker(ActsDb.Current))
                            {
                                // The selection is copied with ToList because removing acts from
                                // the grid's collection inside the loop changes SelectedItems.
                                foreach (var act in dataGrid2.SelectedItems.Cast<Act>().ToList())
                                {
                                    // The events are loaded first: the ambulance branch below
                                    // reads each case's Event.Id.
                                    Act.LoadEvents(new[] { act });
                                    // The wallet type is passed as @s_ist to the stored procedure:
                                    // 2 when OwnerId is 45, 1 for any other owner.
                                    int walletType = 0;
                                    if (act.OwnerId == 45)
                                    {
                                        walletType = 2; //платный вызов
                                    }
                                    else
                                    {
                                        walletType = 1; //обычный
                                    }

                                    // The wallet owner is passed as @s_tip. For example, ExpTypeId
                                    // 4 gives 3, and 6 gives 1. Any ExpTypeId outside 0 to 7
                                    // leaves it at 0.
                                    int walletOwner = 0;
                                    if (act.ExpTypeId >= 0 && act.ExpTypeId <= 2)
                                    {
                                        walletOwner = 2; //Амбулатория
                                    }
                                    if (act.ExpTypeId >= 3 && act.ExpTypeId <= 5)
                                    {
                                        walletOwner = 3; //Стационар
                                    }
                                    if (act.ExpTypeId == 6 || act.ExpTypeId == 7)
                                    {
                                        walletOwner = 1; //Чек-лист/сбор подписей
                                    }

                                    // This one command is reused for every sank statement of the
                                    // act; SetCommandText clears the previous parameters each
                                    // time.
                                    DbCommand dbCommand = sank.CreateCommand();

                                    // Acts with IdReport -1 have their sank rows and the related
                                    // nPresentRep row deleted outright instead of unlinked.
                                    if(act.IdReport == -1)
                                    {
                                        // The case id is read before the sank rows are deleted,
                                        // since it is needed afterwards. If no row matches,
                                        // ExecuteScalar returns null and Convert.ToInt32 turns
                                        // that into 0.
                                        SetCommandText(dbCommand, "select idcase from sank where ID_AKT = @p0", act.Id);
                                        int IdSluch = Convert.ToInt32(dbCommand.ExecuteScalar());

                                        SetCommandText(dbCommand, "delete sank where ID_AKT=@p0", act.Id);
                                        dbCommand.ExecuteNonQuery();
                                        SetCommandText(dbCommand, "delete nPresentRep where ID=@p0", IdSluch);
                                        dbCommand.ExecuteNonQuery();
                                    }
                                    else if (act.ExpTypeId == 6 || act.ExpTypeId == 7)
                                    {
                                        // For check-list and signature acts the sank rows are kept
                                        // and only detached from the act.
                                        SetCommandText(dbCommand, "Update sank set ID_AKT = NULL where ID_AKT=@p0", act.Id);
                                        dbCommand.ExecuteNonQuery();
                                        if(act.ExpTypeId == 6 && act.OwnerId == 45)
                                        {
                                            // Возвращаем эксперту номер
                                            SetCommandText(dbCommand, "select top 1 mekNumber from MEKnumbers order by mekNumber desc");
                                            int maxNumber = Convert.ToInt32(dbCommand.ExecuteScalar());
                                            // The comparison is made on strings. If the highest
                                            // stored number is 120 and ActNumber is "120", that
                                            // row is deleted; otherwise the number's com field
                                            // records the deletion with the date as dd-MM-yyyy,
                                            // the type and the organisation's short name.
                                            if (maxNumber.ToString() == act.ActNumber)
                                            {
                                                SetCommandText(dbCommand, "delete MEKnumbers where mekNumber=@p0", act.ActNumber);
                                            }
                                            else
                                            {
                                                // The comment text is bound as @p0 and the act
                                                // number as @p1, matching the order of the values
                                                // passed.
                                                SetCommandText(dbCommand, "update MEKnumbers set com=@p0 where mekNumber=@p1",
                                                    "удален №" + act.ActNumber + " от " + act.DateStarts.ToString("dd-MM-yyyy") + " - " + act.MTypeString
                                                    + ", " + act.MedOrg.ShortName, act.ActNumber);
                                            }
                                            dbCommand.ExecuteNonQuery();
                                        }
                                    }
                                    else
                                    {
                                        // One pass runs per expertise of the act; the sank update
                                        // has the same act id on every pass, so it zeroes the sum,
                                        // penalty and reason on the act's rows.
                                        for (int j = 0; j < act.Expertises.Count; j++)
                                        {
                                            SetCommandText(dbCommand, @"update sank set ID_AKT = NULL, S_SUM=0, S_PENALTY=0, S_OSN=0
                                                                    where ID_AKT=@p0", act.Id);
                                            dbCommand.ExecuteNonQuery();

                                            using (var pol = new DbWorker(PolDb.Current))
                                            {
                                                using (var stac = new DbWorker(StacDb.Current))
                                                {
                                                    using (var amb = new DbWorker(AmbDbEx.Current))
                                                    {
                                                        using (var disp = new DbWorker(DispDb.Current))
                                                        {
                                                            // Both commands are created up front, then replaced
                                                            // below according to MTypeId, so that exactly one of
                                                            // them is executed.
                                                            SqlCommand ambCommand = (SqlCommand)amb.CreateCommand();
                                                            FbCommand command = (FbCommand)disp.CreateCommand();
                                                            // Routing by MTypeId: 4 goes to the SQL Server amb
                                                            // database, 3 to pol, 30 or any value whose tenth is
                                                            // 30 (for example 305, since 305/10 = 30) to disp,
                                                            // and everything else, such as 31, to stac.
                                                            if (act.MTypeId == 4)
                                                            {
                                                                ambCommand = (SqlCommand)amb.CreateCommand();
                                                            }
                                                            else if (act.MTypeId == 3)
                                                            {
                                                                command = (FbCommand)pol.CreateCommand();
                                                            }
                                                            else if (act.MTypeId == 30 || act.MTypeId / 10 == 30)
                                                            {
                                                                command = (FbCommand)disp.CreateCommand();
                                                            }
                                                            else
                                                            {
                                                                command = (FbCommand)stac.CreateCommand();
                                                            }
                                                            if (act.MTypeId == 4)
                                                            {
                                                                ambCommand.CommandText = "set_sank_sluch";
                                                                ambCommand.CommandType = CommandType.StoredProcedure;
                                                                // The SQL Server database is keyed by the case's
                                                                // Event.Id, while the Firebird databases below use
                                                                // the expertise's ForeignId.
                                                                ambCommand.Parameters.Add("@idcase", SqlDbType.Int).Value = act.Expertises.ElementAt(j).Event.Id;
                                                                ambCommand.Parameters.Add("@s_tip", SqlDbType.Int).Value = walletOwner;
                                                                ambCommand.Parameters.Add("@s_ist", SqlDbType.Int).Value = walletType;
                                                                // Sum and penalty are sent as 0, clearing the
                                                                // sanction for this case.
                                                                ambCommand.Parameters.Add("@s_sum", SqlDbType.Int).Value = 0;
                                                                ambCommand.Parameters.Add("@s_penalty", SqlDbType.Int).Value = 0;

                                                                ambCommand.ExecuteNonQuery();
                                                            }
                                                            else
                                                            {
                                                                command.CommandText = "set_sank_sluch";
                                                                command.CommandType = CommandType.StoredProcedure;
                                                                command.Parameters.Add("@idcase", FbDbType.Integer).Value = act.Expertises.ElementAt(j).ForeignId;
                                                                command.Parameters.Add("@s_tip", FbDbType.Integer).Value = walletOwner;
                                                                command.Parameters.Add("@s_ist", FbDbType.Integer).Value = walletType;
                                                                command.Parameters.Add("@s_sum", FbDbType.Integer).Value = 0;
                                                                command.Parameters.Add("@s_penalty", FbDbType.Integer).Value = 0;

                                                                command.ExecuteNonQuery(); 
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The act row is deleted only after its sanctions have been
                                    // handled, so if one of those steps throws, the act stays in
                                    // the database and the grid and can be deleted again. There
                                    // is no shared transaction: acts already processed stay
                                    // deleted and the catch below only reports the interruption.
                                    dbworker.Connection.Execute(script, act);
                                    // Removing the act from both lists updates the grid and the
                                    // view's data in the same step.
                                    curList.Remove(act);
                                    srcList.Remove(act);
                                }
                            }
                        }
                        // This message appears only once, after every selected act has been
                        // processed.
                        MessageBox.Show("Удаление акта успешно завершено");
                     }
                 }
                 catch
                 {
                     // Any exception from the confirmation onward ends the batch here. Acts
                     // handled before the failure stay deleted.
                     MessageBox.Show("Удаление акта прервано");
                 }
           }
        }

        private static void SetCommandText(DbCommand command, string text, params object[] values)
        {
            command.CommandText = text;
            command.Parameters.Clear();
            for (int k = 0; k < values.Length; k++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + k;
                parameter.Value = values[k] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Edits the amb connection in a modal ConnectionWindow. Only a true dialog result applies
        /// the change: the view's Month is then set from the month combo's index plus one (index 0
        /// gives month 1), Year is parsed from the year box text, and the connection string is
        /// saved under "ambconstr".
        /// </summary>
        private void ChangeAmbDb(object sender, RoutedEventArgs e)
        {
            var dialog = new ConnectionWindow(AmbDbEx.Current);
            var result = dialog.ShowDialog();
            if (result.HasValue && result == true)
            {
                (DataContext as DateView).Month = this.comboBox3.SelectedIndex + 1;
                (DataContext as DateView).Year = Convert.ToInt32(this.cmbYear.Text);
                App.Current.config["ambconstr"] = AmbDbEx.Current.ConnectionString;
                App.Current.config.Save();
            }
        }

        /// <summary>
        /// Works like ChangeAmbDb for the acts database, and also copies the new connection string
        /// to the sank connection, so sanction rows are read from the same database as the acts.
        /// The string is saved under "actsconstr".
        /// </summary>
        private void ChangeActsDb(object sender, RoutedEventArgs e)
        {
            var dialog = new ConnectionWindow(ActsDb.Current);
            var result = dialog.ShowDialog();
            if (result.HasValue && result == true)
            {
                (DataContext as DateView).Month = this.comboBox3.SelectedIndex + 1;
                (DataContext as DateView).Year = Convert.ToInt32(this.cmbYear.Text);
                sank.Current.ConnectionString = ActsDb.Current.ConnectionString;
                App.Current.config["actsconstr"] = ActsDb.Current.ConnectionString;
                App.Current.config.Save();
            }
        }

        /// <summary>
        /// Opens the Unload_fromDB window modally; this handler does nothing after it closes.
        /// </summary>
        private void Base_Click(object sender, RoutedEventArgs e)
        {
            Unload_fromDB i = new Unload_fromDB();
            i.ShowDialog();
        }
    }
}
