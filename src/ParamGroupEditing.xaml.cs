/*
 * Saves a parameter group from the code and name fields. The code is parsed as an integer and
 * looked up in ParamGroups, then one reused command either inserts or updates the row before the
 * dialog closes with a true result.
 */
using System;
using System.Data.Common;
using System.Windows;
using DbFramework;

namespace ActsExpertise
{
    public partial class ParamGroupEditing
    {
        public ParamGroupEditing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Parameters are created by the command itself so they suit its provider; each call
        /// appends one more parameter.
        /// </summary>
        private static void AddParam(DbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            cmd.Parameters.Add(p);
        }

        private void SaveBtnClick(object sender, RoutedEventArgs e)
        {
            int codeValue;
            if (!int.TryParse(code.Text, out codeValue))
            {
                MessageBox.Show("Упс");
                return;
            }
            using (var DW = new DbWorker(ActsDb.Current))
            {
                var cmd = DW.CreateCommand();
                cmd.CommandText = "select ID from ParamGroups where ID=@id";
                AddParam(cmd, "@id", code.Text);
                // With no matching row ExecuteScalar yields null, and Convert.ToInt32(null) gives
                // 0, so res is 0 and the insert path runs; an existing ID of 7 gives 7.
                int res = cmd.ExecuteScalar() is DBNull ? 0 : Convert.ToInt32(cmd.ExecuteScalar());
                if (res == codeValue || res == 0)
                {
                    // The command still holds @id, so both statements below bind id and name.
                    AddParam(cmd, "@name", fio.Text);
                    if (res == 0)
                    {
                        cmd.CommandText = "Insert into ParamGroups (Id,FullName) values (@id,@name)";
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        cmd.CommandText = "Update ParamGroups set FullName=@name where ID=@id";
                        cmd.ExecuteNonQuery();
                    }
                    MessageBox.Show("Изменения сохранены");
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
