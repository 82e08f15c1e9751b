/*
 * Adds or renames one record in the Directors table, keyed by the numeric code typed into the
 * form. Saving checks that the code parses, looks it up, and then either inserts a new row or
 * updates FullName on the existing one. All of this runs through a single command on one DbWorker,
 * which is disposed when the handler ends.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;
using DbFramework;

namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for DirectorEditing.xaml
    /// </summary>
    public partial class DirectorEditing : Window
    {
      
        public DirectorEditing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates the parameter through the command's own CreateParameter, so the helper works for
        /// any DbCommand; the value is attached exactly as passed, with no conversion here.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        private void SaveBtnClick(object sender, RoutedEventArgs e)
        {
            using (DbWorker worker = new DbWorker(ActsDb.Current))
            {
                int codeValue;
                if (!int.TryParse(code.Text, out codeValue))
                {
                    MessageBox.Show("Упс");
                    return;
                }
                DbCommand com = worker.CreateCommand();
                com.CommandText = "select ID from Directors where ID=@id";
                // The parameter carries the raw text rather than the parsed codeValue; the
                // TryParse above only guards that the text is numeric.
                AddParameter(com, "@id", code.Text);
                // When no row matches, ExecuteScalar returns null and Convert.ToInt32(null) yields
                // 0, so rez is 0 for a missing director as well as for a DBNull ID.
                int rez = com.ExecuteScalar() is DBNull ? 0 : Convert.ToInt32(com.ExecuteScalar());
                // Any returned ID equals the typed code, so this only fails to match in the
                // unexpected case. A non-numeric code was rejected before the lookup.
                if (rez == codeValue || rez == 0)
                {
                    // The command is reused, so clearing drops the lookup's @id before @id is
                    // added again alongside @fullName.
                    com.Parameters.Clear();
                    AddParameter(com, "@id", code.Text);
                    AddParameter(com, "@fullName", fio.Text);
                    if (rez == 0)
                    {
                        com.CommandText = "Insert into Directors (Id,FullName) values (@id,@fullName)";
                        com.ExecuteNonQuery();
                    }
                    else
                    {
                        com.CommandText = "Update Directors set FullName=@fullName where ID=@id";
                        com.ExecuteNonQuery();
                    }
                    MessageBox.Show("Изменения сохранены");
                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true from that call.
                    DialogResult = true;

                }
                else
                {
                    MessageBox.Show("Упс");
                }

            }
        }
        
    }
}
