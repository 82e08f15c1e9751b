/*
 * Shows a dialog that lists care types from the MTypes table in a grid and hands the
 * double-clicked one back through the public Uslok_Code and Uslok_Text fields. When the configured
 * company is 45002, each candidate Id is first passed to the get_info_schet stored procedure on a
 * database chosen by the Id. Only Ids that report cases are kept, and ItemUSL45002 then loads
 * their texts. Otherwise ItemUSL loads the list directly. The Loaded and double-click handlers
 * check the same company value, so the item type bound to the grid matches the type cast on
 * selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DbFramework;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using FirebirdSql.Data.FirebirdClient;

namespace ActsExpertise
{
    class ItemUfDB
    {
        public int usl_ok { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Reads every MTypes row, mapping Id to usl_ok and Text to text; the result holds ItemUSL
        /// objects, not instances of this class.
        /// </summary>
        public static ObservableCollection<ItemUSL> GetItems()
        {
            ObservableCollection<ItemUSL> result = new ObservableCollection<ItemUSL>();

            using (var db = new DbFramework.DbWorker(sank.Current))
            {
                var com = db.CreateCommand();
                com.CommandText = String.Format("select Id,Text from MTypes ");
                DbDataReader r = com.ExecuteReader();
                while (r.Read())
                {
                    result.Add(new ItemUSL { text = r[1].ToString(), usl_ok = Convert.ToInt32(r[0]) });
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Логика взаимодействия для usl_ok.xaml
    /// </summary>
    public partial class Usl_ok : Window
    {
        /// <summary>
        /// Uslok_Code and Uslok_Text receive the chosen row; mcod, d_rep and s_ist are copied from
        /// the constructor and fed to the filtering queries.
        /// </summary>
        public int Uslok_Code, mcod, s_ist;
        public string Uslok_Text;
        public DateTime d_rep;
        /// <summary>
        /// Only stores the arguments; no query runs until the Loaded handler fires.
        /// </summary>
        public Usl_ok(int mocode, DateTime daterep, int ist)
        {
            InitializeComponent();
            mcod = mocode;
            d_rep = daterep;
            s_ist = ist;
            this.Loaded += new RoutedEventHandler(Usl_ok_Loaded);
        }
        /// <summary>
        /// Counts and reads the candidate Ids, asks get_info_schet about each one for the single
        /// date d_rep, and binds only those that report cases; is_pd reaches the Firebird calls
        /// only.
        /// </summary>
        void Usl_ok_Loaded45002(int is_pd)
        {
            int sh = 0;
            // Sent as @smo to every get_info_schet call.
            int smo = 45002;

            using (var db = new DbFramework.DbWorker(sank.Current))
            {
                var com = db.CreateCommand();
                // s_ist picks the filter: 1 drops Id 30, 2 keeps Ids below 300, and any other
                // value keeps every row; the same text is used for the count and the read so the
                // arrays are sized to fit.
                string Condit = "";
                if (s_ist == 1)
                {
                    Condit = "where Id!=30";
                }
                if (s_ist == 2)
                {
                    Condit = "where Id<300";
                }
                com.CommandText = String.Format("select count(*) from MTypes {0}", Condit);
                sh = Convert.ToInt32(com.ExecuteScalar());

                // All three arrays are sized by the count; usl is filled from index 0, and all
                // tracks how many of its slots are used.
                int[] massrashks = new int[sh];
                int[] amounts = new int[sh];
                int[] usl = new int[sh];
                int all = 0;

                // The first column of select * is read as the Id below.
                com.CommandText = String.Format("select * from MTypes {0}", Condit);
                DbDataReader r = com.ExecuteReader();
                int j = 0;
                while (r.Read())
                {
                    massrashks[j] = Convert.ToInt32(r[0]);
                    j++;
                }
                // The reader is closed before the loop runs further commands.
                r.Close();

                // Four connections are opened for every Id and disposed at the end of its
                // iteration, whichever one the Id actually needs.
                for (int i = 0; i < sh; i++)
                {
                    using (var pol = new DbFramework.DbWorker(PolDb.Current))
                    {
                        using (var stac = new DbFramework.DbWorker(StacDb.Current))
                        {
                            using (var ambex = new DbFramework.DbWorker(AmbDbEx.Current))
                            {
                                using (var disp = new DbFramework.DbWorker(DispDb.Current))
                                {
                                    // Default commands; the branches below replace them with
                                    // commands on the database that serves this Id.
                                    SqlCommand comAMBEx = (SqlCommand)ambex.CreateCommand();
                                    SqlCommand comAMB = (SqlCommand)ambex.CreateCommand();
                                    FbCommand comStac = (FbCommand)disp.CreateCommand();
                                    FbCommand comPol = (FbCommand)disp.CreateCommand();

                                    // Id 4 skips this block and reaches the SQL Server code below;
                                    // every other Id takes the Firebird path, which ends in
                                    // continue.
                                    if (massrashks[i] == 4)
                                    {
                                        comAMBEx = (SqlCommand)ambex.CreateCommand();
                                    }
                                    else
                                    {
                                        if (massrashks[i] == 3)
                                        {
                                            comStac = (FbCommand)pol.CreateCommand();
                                            comPol = (FbCommand)pol.CreateCommand();
                                        }
                                        else
                                        {
                                            // Integer division makes Ids 300 to 309 match as well
                                            // as 30, for example 305 / 10 = 30; these go to the
                                            // disp database.
                                            if (massrashks[i] == 30 || massrashks[i] / 10 == 30)//скорая помощь
                                            {
                                                comStac = (FbCommand)disp.CreateCommand();
                                                comPol = (FbCommand)disp.CreateCommand();
                                            }
                                            else
                                            {
                                                comStac = (FbCommand)stac.CreateCommand();
                                                comPol = (FbCommand)stac.CreateCommand();
                                            }
                                        }

                                        FbTransaction transactionstac;
                                        FbConnection connstac = (FbConnection)stac.Connection;

                                        transactionstac = (FbTransaction)stac.Connection.BeginTransaction();
                                        transactionstac.Commit();
                                        // Same routing as above: 3 uses pol, 30 and 300 to 309 use
                                        // disp, and the rest use stac. The command is rebuilt
                                        // below on this connection and transaction, so the
                                        // commands created earlier are not the ones executed.
                                        if (massrashks[i] == 3)
                                        {
                                            transactionstac = (FbTransaction)pol.Connection.BeginTransaction();
                                            connstac = (FbConnection)pol.Connection;
                                        }
                                        else
                                        {
                                            if (massrashks[i] == 30 || massrashks[i] / 10 == 30)//скорая помощь
                                            {
                                                transactionstac = (FbTransaction)disp.Connection.BeginTransaction();
                                                connstac = (FbConnection)disp.Connection;
                                            }
                                            else
                                            {
                                                transactionstac = (FbTransaction)stac.Connection.BeginTransaction();
                                                connstac = (FbConnection)stac.Connection;
                                            }
                                        }

                                        // d_rep is passed as both date bounds, so one day is
                                        // queried.
                                        comStac = new FbCommand("get_info_schet", connstac, transactionstac);
                                        comStac.CommandType = CommandType.StoredProcedure;
                                        comStac.Parameters.Add("@mcod", FbDbType.Integer).Value = mcod;
                                        comStac.Parameters.Add("@date_1", FbDbType.Date).Value = d_rep;
                                        comStac.Parameters.Add("@date_2", FbDbType.Date).Value = d_rep;
                                        comStac.Parameters.Add("@usl_ok", FbDbType.Integer).Value = massrashks[i];
                                        comStac.Parameters.Add("@smo", FbDbType.Integer).Value = smo;
                                        comStac.Parameters.Add("@is_mek", FbDbType.Integer).Value = 0;
                                        comStac.Parameters.Add("@is_pd", FbDbType.Integer).Value = is_pd;
                                        // Results are taken from the result-set columns below,
                                        // with column 0 as the sum and column 1 as the case count.
                                        comStac.Parameters.Add("@summav", FbDbType.Decimal).Direction = ParameterDirection.Output;
                                        comStac.Parameters.Add("@sl_count", FbDbType.Integer).Direction = ParameterDirection.Output;

                                        try
                                        {
                                            int summav = 0;
                                            int sl_count = 0;
                                            r = comStac.ExecuteReader();
                                            // If several rows come back, only the last row's count
                                            // is kept; with no rows the count stays 0 and the Id
                                            // is dropped.
                                            while (r.Read())
                                            {
                                                decimal summa = r[0] is DBNull ? 0 : Convert.ToDecimal(r[0]);
                                                sl_count = r[1] is DBNull ? 0 : Convert.ToInt32(r[1]);
                                            }
                                            r.Close();
                                            transactionstac.Commit();

                                            // Only a positive case count keeps the Id; usl is
                                            // packed from the front, so all always equals the
                                            // number of kept Ids.
                                            if (sl_count > 0)
                                            {
                                                amounts[i] = summav;
                                                usl[all] = massrashks[i];
                                                all++;
                                            }
                                        }
                                        catch (Exception ex) { MessageBox.Show(ex.Message); }
                                        // Keeps every non-4 Id away from the SQL Server code
                                        // below.
                                        continue;
                                    }

                                    // For Id 4 the same procedure runs on SQL Server, with is_pd
                                    // fixed at 0 and results read from the output parameters.
                                    comAMBEx.CommandText = "get_info_schet";
                                    comAMBEx.CommandType = CommandType.StoredProcedure;
                                    comAMBEx.Parameters.Add("@mcod", SqlDbType.Int).Value = mcod;
                                    comAMBEx.Parameters.Add("@date_1", SqlDbType.Date).Value = d_rep;
                                    comAMBEx.Parameters.Add("@date_2", SqlDbType.Date).Value = d_rep;
                                    comAMBEx.Parameters.Add("@usl_ok", SqlDbType.Int).Value = massrashks[i];
                                    comAMBEx.Parameters.Add("@smo", SqlDbType.Int).Value = smo;
                                    comAMBEx.Parameters.Add("@is_mek", SqlDbType.Int).Value = 0;
                                    comAMBEx.Parameters.Add("@is_pd", SqlDbType.Int).Value = 0;
                                    comAMBEx.Parameters.Add("@summav", SqlDbType.Money).Direction = ParameterDirection.Output;
                                    comAMBEx.Parameters.Add("@sl_count", SqlDbType.Int).Direction = ParameterDirection.Output;
                                    comAMBEx.ExecuteNonQuery();

                                    // Here an Id is dropped only when @sl_count is DBNull, so a
                                    // count of 0 still keeps it, unlike on the Firebird path.
                                    if (comAMBEx.Parameters["@sl_count"].Value is DBNull)
                                        continue;

                                    usl[all] = massrashks[i];
                                    all++;
                                }
                            }
                        }
                    }
                }

                // Trims usl to its used length; for example, with 7 candidates of which 4, 30 and
                // 301 report cases, all is 3 and usl_new is {4, 30, 301}.
                int[] usl_new = new int[all];

                for (int i = 0; i < all; i++)
                {
                    usl_new[i] = usl[i];
                }

                // When no Id survives, ItemUSL45002 returns an empty list and the grid shows
                // nothing.
                dataGrid1.ItemsSource = ItemUSL45002.GetItems(usl_new);
            }
        }

        /// <summary>
        /// Dispatches on the company setting: the 45002 path queries several databases before
        /// binding, while any other company binds the MTypes list at once.
        /// </summary>
        void Usl_ok_Loaded(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt32(App.Current.config["company"]) == 45002)
            {
                Usl_ok_Loaded45002(0);
                return;
            }

            dataGrid1.ItemsSource = ItemUSL.GetItems(0);
        }
        /// <summary>
        /// Repeats the company check so the selected row is cast to the same type the Loaded
        /// handler bound.
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Convert.ToInt32(App.Current.config["company"]) == 45002)
            {
                MouseDoubleClick45002();
                return;
            }

            MouseDoubleClick();
        }
        void MouseDoubleClick()
        {
            // With no selected row, the fields stay unchanged and the window stays open.
            if (dataGrid1.SelectedIndex < 0)
                return;
            Uslok_Code = ((ItemUSL)dataGrid1.Items[dataGrid1.SelectedIndex]).usl_ok;
            Uslok_Text = ((ItemUSL)dataGrid1.Items[dataGrid1.SelectedIndex]).text;
            // Setting DialogResult makes ShowDialog return true to the opener, which can then read
            // Uslok_Code and Uslok_Text; WPF allows this only on a window opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
        /// <summary>
        /// Same as MouseDoubleClick, but for the ItemUSL45002 rows bound on the 45002 path.
        /// </summary>
        void MouseDoubleClick45002()
        {
            if (dataGrid1.SelectedIndex < 0)
                return;
            Uslok_Code = ((ItemUSL45002)dataGrid1.Items[dataGrid1.SelectedIndex]).usl_ok;
            Uslok_Text = ((ItemUSL45002)dataGrid1.Items[dataGrid1.SelectedIndex]).text;
            this.DialogResult = true;
            this.Close();
        }
    }

    class ItemUSL
    {
        public int usl_ok { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Reads Id and Text from MTypes; for company 45 only Ids below 300 are listed, and for any
        /// other company every row is listed.
        /// </summary>
        public static ObservableCollection<ItemUSL> GetItems(int test)
        {
            ObservableCollection<ItemUSL> result = new ObservableCollection<ItemUSL>();

            using (var db = new DbFramework.DbWorker(sank.Current))
            {
                string Usl = "";
                if (Convert.ToInt32(App.Current.config["company"]) == 45)
                {
                    Usl = "where Id<300";
                }
                var com = db.CreateCommand();
                com.CommandText = String.Format("select Id,Text from MTypes {0}", Usl);
                DbDataReader r = com.ExecuteReader();
                while (r.Read())
                {
                    result.Add(new ItemUSL { text = r[1].ToString(), usl_ok = Convert.ToInt32(r[0]) });
                }
            }

            return result;
        }
    }

    class ItemUSL45002
    {
        public int usl_ok { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Loads texts for the given Ids only. Null or empty input returns an empty collection
        /// without opening the database, which also keeps the condition below from ending in a bare
        /// "where Id=".
        /// </summary>
        public static ObservableCollection<ItemUSL45002> GetItems(int[] usl)
        {
            ObservableCollection<ItemUSL45002> result = new ObservableCollection<ItemUSL45002>();

            if (usl == null || usl.Length == 0)
                return result;

            using (var db = new DbFramework.DbWorker(sank.Current))
            {
                // Joins equality tests with or, so {4, 30, 301} gives "where Id=4 or Id=30 or
                // Id=301"; rows come back in the database's order, not the array's.
                string Condit = "where Id=";
                for (int i = 0; i < usl.Length; i++)
                {
                    Condit = Condit + usl[i];
                    if (i != usl.Length - 1)
                        Condit = Condit + " or Id=";
                }

                var com = db.CreateCommand();
                com.CommandText = String.Format("select Id,Text from MTypes {0}", Condit);
                DbDataReader r = com.ExecuteReader();
                while (r.Read())
                {
                    result.Add(new ItemUSL45002 { text = r[1].ToString(), usl_ok = Convert.ToInt32(r[0]) });
                }
            }


            return result;
        }
    }
}
