/*
 * Saves the fields of a MO form to the database in two tables, MO and MedOrgs. A lookup by Code
 * chooses between inserting a new row in both tables and updating the existing rows. For company
 * 45, the MO insert also assigns the next pos2 value. A single command object is reused for every
 * statement, with its parameters cleared before each new SQL text.
 */
using System;
using System.Data.Common;
using System.Windows;

namespace ActsExpertise
{
    public partial class MOediting : Window
    {
        /// <summary>
        /// codeReadOnly locks the Code box, which is the key the save uses to match existing rows.
        /// </summary>
        public MOediting(bool codeReadOnly)
        {
            InitializeComponent();
            code.IsReadOnly = codeReadOnly;
        }

        /// <summary>
        /// Adds a named parameter and maps a null value to DBNull.Value, so the provider receives a
        /// database NULL instead of a missing value.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        private void SaveBtnClick(object sender, RoutedEventArgs e)
        {
            using (DbFramework.DbWorker worker = new DbFramework.DbWorker(ActsDb.Current))
            {
                DbCommand command = worker.CreateCommand();
                command.CommandText = "select Code from MO where Code=@code";
                AddParameter(command, "@code", code.Text);
                // When no row matches, ExecuteScalar returns null, Convert.ToInt32(null) yields 0,
                // and the insert branch runs. A found Code converts to its numeric value and leads
                // to the update branch. The query executes twice on this line.
                if ((command.ExecuteScalar() is DBNull ? 0 : Convert.ToInt32(command.ExecuteScalar())) == 0)
                {
                    if (Convert.ToInt32(App.Current.config["company"]) == 45)
                    {
                        // The @code parameter from the lookup is still attached and must be
                        // removed before the command is reused with new SQL and parameters.
                        command.Parameters.Clear();
                        // Computes the next pos2 as the current maximum plus 1, for example 17
                        // gives 18. An empty table makes Max null, so the scalar is DBNull and
                        // nextPos starts at 1.
                        command.CommandText = "select (Max(pos2)+1) maxPos2  from mo";
                        object maxPos2 = command.ExecuteScalar();
                        int nextPos = maxPos2 is DBNull ? 1 : Convert.ToInt32(maxPos2);
                        command.CommandText = "Insert into MO (Code,ShortName,Name,GlVrach,Address,OGRN,EditingDate,pos2) values (@code,@shortName,@name,@glVrach,@address,@ogrn,@editingDate,@pos2)";
                        AddParameter(command, "@code", code.Text);
                        AddParameter(command, "@shortName", moshname.Text);
                        AddParameter(command, "@name", moname.Text);
                        AddParameter(command, "@glVrach", glv.Text);
                        AddParameter(command, "@address", addr.Text);
                        AddParameter(command, "@ogrn", ogrn.Text);
                        AddParameter(command, "@editingDate", DateTime.Now.Date);
                        AddParameter(command, "@pos2", nextPos);
                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        command.Parameters.Clear();
                        command.CommandText = "Insert into MO (Code,ShortName,Name,GlVrach,Address,OGRN,EditingDate) values (@code,@shortName,@name,@glVrach,@address,@ogrn,@editingDate)";
                        AddParameter(command, "@code", code.Text);
                        AddParameter(command, "@shortName", moshname.Text);
                        AddParameter(command, "@name", moname.Text);
                        AddParameter(command, "@glVrach", glv.Text);
                        AddParameter(command, "@address", addr.Text);
                        AddParameter(command, "@ogrn", ogrn.Text);
                        AddParameter(command, "@editingDate", DateTime.Now.Date);
                        command.ExecuteNonQuery();
                    }
                    // Every new code also gets a MedOrgs row with the shared fields: code, short
                    // name, address, OGRN and today's date.
                    command.Parameters.Clear();
                    command.CommandText = "Insert into MedOrgs (Code,ShortName,Address,OGRN,EditingDate) values (@code,@shortName,@address,@ogrn,@editingDate)";
                    AddParameter(command, "@code", code.Text);
                    AddParameter(command, "@shortName", moshname.Text);
                    AddParameter(command, "@address", addr.Text);
                    AddParameter(command, "@ogrn", ogrn.Text);
                    AddParameter(command, "@editingDate", DateTime.Now.Date);
                    command.ExecuteNonQuery();
                }
                else
                {
                    // The update rewrites the editable columns in both tables by Code. EditingDate
                    // and pos2 are left as they are.
                    command.Parameters.Clear();
                    command.CommandText = "Update MO set ShortName=@shortName, Name=@name, GlVrach=@glVrach, Address=@address, OGRN=@ogrn where Code=@code";
                    AddParameter(command, "@shortName", moshname.Text);
                    AddParameter(command, "@name", moname.Text);
                    AddParameter(command, "@glVrach", glv.Text);
                    AddParameter(command, "@address", addr.Text);
                    AddParameter(command, "@ogrn", ogrn.Text);
                    AddParameter(command, "@code", code.Text);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                    command.CommandText = "Update MedOrgs set ShortName=@shortName, Address=@address, OGRN=@ogrn where Code=@code";
                    AddParameter(command, "@shortName", moshname.Text);
                    AddParameter(command, "@address", addr.Text);
                    AddParameter(command, "@ogrn", ogrn.Text);
                    AddParameter(command, "@code", code.Text);
                    command.ExecuteNonQuery();
                }
                MessageBox.Show("Изменения сохранены");
            }
            // Set after the using block has disposed the worker; in a ShowDialog window this
            // closes the form with a true result.
            DialogResult = true;
        }
    }
}
