/*
 * Adds or renames one record in the Economists table, keyed by a numeric code. The save handler
 * rejects a non-numeric code, checks whether that ID exists, then inserts a new row or updates
 * FullName. It reuses one command on a DbWorker that is disposed when the handler finishes.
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
    /// Interaction logic for EconomistEditing.xaml
    /// </summary>
    public partial class EconomistEditing : Window
    {
      
        public EconomistEditing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates the parameter from the command itself, so it matches whatever provider the
        /// DbWorker uses; the value is attached unchanged.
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
                com.CommandText = "select ID from Economists where ID=@id";
                AddParameter(com, "@id", code.Text);
                // A missing row makes ExecuteScalar return null, which Convert.ToInt32 turns into
                // 0, so rez is 0 and the insert branch runs.
                int rez = com.ExecuteScalar() is DBNull ? 0 : Convert.ToInt32(com.ExecuteScalar());
                // A non-numeric code is rejected before the lookup.
                if (rez == codeValue || rez == 0)
                {
                    // Drops the lookup parameter so that @id is not attached twice when the save
                    // parameters are added to the same command.
                    com.Parameters.Clear();
                    AddParameter(com, "@id", code.Text);
                    AddParameter(com, "@fullName", fio.Text);
                    if (rez == 0)
                    {
                        com.CommandText = "Insert into Economists (ID,FullName) values (@id,@fullName)";
                        com.ExecuteNonQuery();
                    }
                    else
                    {
                        com.CommandText = "Update Economists set FullName=@fullName where ID=@id";
                        com.ExecuteNonQuery();
                    }
                    MessageBox.Show("Изменения сохранены");
                    // When the window was shown with ShowDialog, this closes it and returns true
                    // to the caller.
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
