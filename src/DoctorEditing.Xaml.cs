/*
 * Adds or edits one row in Experts, storing full name, speciality, the time of the edit and a
 * source code chosen with three radio buttons. On save it first turns the radio choice into that
 * code, then checks that the typed code parses and looks it up. It then either inserts the row or
 * updates it, through one reused command inside a DbWorker that is disposed when the handler
 * returns.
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
    /// Interaction logic for DoctorEditing.xaml
    /// </summary>
    public partial class DoctorEditing : Window
    {
       
        private Expert _doctor;
        
        public DoctorEditing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses the command's own CreateParameter, so any DbCommand works; the value is attached
        /// exactly as given.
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
                // Source code stored in FromTFOMS: 0 is other or no choice, 1 is ТФОМС, and 2 or 3
                // is СМО. The radio buttons share a group and start from the stored FromTFOMS, so at
                // most one branch usually applies.
                int rtfoms = 0;
                // The checks run in order and each later match overwrites rtfoms, so if more than
                // one button were checked, drugoe would win and leave 0.
                if (tf.IsChecked == true)
                {
                    rtfoms = 1;
                }
                if (smo.IsChecked == true)
                {
                    // The СМО code depends on the configured company: 45001 gives 2 and any other
                    // number gives 3. A config value Convert.ToInt32 cannot parse throws here,
                    // before anything is written.
                    if (Convert.ToInt32(App.Current.config["company"])==45001)
                    {
                        rtfoms = 2;
                    }
                    else
                    {
                        rtfoms = 3;
                    }
                }
                if (drugoe.IsChecked == true)
                {
                    rtfoms = 0;
                }
                int codeValue;
                if (!int.TryParse(code.Text, out codeValue))
                {
                    MessageBox.Show("Упс");
                    return;
                }
                DbCommand com = worker.CreateCommand();
                com.CommandText = "select ExpertID from Experts where ExpertID=@id";
                AddParameter(com, "@id", code.Text);
                // With no matching expert, ExecuteScalar returns null and Convert.ToInt32(null)
                // gives 0, so a missing row also leaves rez at 0 and leads to the insert.
                int rez = com.ExecuteScalar() is DBNull ? 0 : Convert.ToInt32(com.ExecuteScalar());
                // A non-numeric code is rejected before the lookup.
                if (rez == codeValue || rez == 0)
                {
                    // Clearing removes the lookup's @id from the reused command before all five
                    // save parameters are attached.
                    com.Parameters.Clear();
                    AddParameter(com, "@id", code.Text);
                    AddParameter(com, "@fullName", fio.Text);
                    AddParameter(com, "@speciality", spec.Text);
                    // The local clock at save time is written on both insert and update, so
                    // EditingDate reflects the latest save made from this dialog.
                    AddParameter(com, "@editingDate", DateTime.Now);
                    AddParameter(com, "@fromTfoms", rtfoms);
                    if (rez == 0)
                    {
                        com.CommandText = "Insert into Experts (ExpertId,FullName,Speciality,EditingDate,FromTFOMS) values (@id,@fullName,@speciality,@editingDate,@fromTfoms)";
                        com.ExecuteNonQuery();
                    }
                    else
                    {
                        com.CommandText = "Update Experts set FullName=@fullName,Speciality=@speciality,EditingDate=@editingDate,FromTFOMS=@fromTfoms where ExpertId=@id";
                        com.ExecuteNonQuery();
                    }
                    MessageBox.Show("Изменения сохранены");
                    // Closes the dialog when it was opened with ShowDialog and makes that call
                    // return true.
                    DialogResult = true;
                }
                else{
                    MessageBox.Show("Упс");
                }
            }
        }


        
    }
}
