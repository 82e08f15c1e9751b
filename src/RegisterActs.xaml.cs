/*
 * Collects report filter settings in a modal dialog and returns them through public fields. The
 * constructor loads the diagnosis list, binds it to two suggestion lists and resets the diagnosis
 * controls; the Loaded handler then fills the seven combo boxes. Three radio buttons choose which
 * diagnosis input is enabled. The OK handler reads only the chosen group into the fields, sets
 * DialogResult and closes. Diags_ and ItemMO run the queries behind the lists, over the
 * connections named AmbDbEx and sank.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections;
using System.Data.Common;
using DbFramework;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для RegisterActs.xaml
    /// </summary>
    public partial class RegisterActs : Window
    {
        /// <summary>
        /// Period bounds given by the caller; only the code list of comboBox2 uses them.
        /// </summary>
        DateTime DS;
        DateTime DE;
        /// <summary>
        /// Filled only when OK is pressed. A combo left empty gives 0, because Convert.ToInt32 of a
        /// null SelectedValue returns 0. The exception is exptype, which gives -1.
        /// </summary>
        public int kod;
        public int mocode;
        public int mtype;
        public int exptype;
        public int smocode;
        public int expert;
        public string oks_onmk;
        public bool onko;
        public string diag1;
        public string diag2;
        public int age1;
        public int age2;

        public RegisterActs(DateTime ds, DateTime de, bool enabled)
        {
            InitializeComponent();
            this.DS = ds;
            this.DE = de;
            Diags_.Current.LoadData();

            // Both lists take the default view of the same list, and WPF keeps one default view
            // per collection, so they share one Filter. Each TextChanged handler therefore sets
            // the filter again from its own box before checking the view.
            this.lbSuggestion_1.ItemsSource = CollectionViewSource.GetDefaultView(Diags_.Current.Diags);
            this.lbSuggestion_2.ItemsSource = CollectionViewSource.GetDefaultView(Diags_.Current.Diags);
            
            Loaded += new RoutedEventHandler(RegisterActs_Loaded);
            // A true argument locks every combo except comboBox1; the locked lists are still
            // filled on Loaded.
            if (enabled)
            {
                comboBox2.IsEnabled = false;
                comboBox3.IsEnabled = false;
                comboBox4.IsEnabled = false;
                comboBox5.IsEnabled = false;
                comboBox6.IsEnabled = false;
                comboBox7.IsEnabled = false;
            }
            // Starts with no diagnosis group chosen, so pressing OK with no radio checked returns
            // onko false and empty oks_onmk, diag1 and diag2.
            DiagSel();
        }

        void RegisterActs_Loaded(object sender, RoutedEventArgs e)
        {
            // ItemCode gets the period that was passed to the constructor.
            comboBox1.ItemsSource = ItemMO.GetItems();
            comboBox2.ItemsSource = ItemCode.GetItems(DS,DE);
            comboBox3.ItemsSource = ItemSMO.GetItems();
            comboBox4.ItemsSource = ItemMType.GetItems();
            comboBox5.ItemsSource = ItemExpType.GetItems();
            comboBox6.ItemsSource = ItemExpert.GetItems();
            comboBox7.ItemsSource = ItemOKS_ONMK.GetItems();
        }
        /// <summary>
        /// The all* handlers clear a combo's selection, which Button_Click turns into 0, or into -1
        /// for the expertise type.
        /// </summary>
        private void allMO(object sender, RoutedEventArgs e) { comboBox1.SelectedIndex = -1; }
        private void allCode(object sender, RoutedEventArgs e) { comboBox2.SelectedIndex = -1; }
        private void allSMO(object sender, RoutedEventArgs e) { comboBox3.SelectedIndex = -1; }
        private void allMType(object sender, RoutedEventArgs e) { comboBox4.SelectedIndex = -1; }
        private void allExpType(object sender, RoutedEventArgs e) { comboBox5.SelectedIndex = -1; }
        private void allExp(object sender, RoutedEventArgs e) { comboBox6.SelectedIndex = -1; }
        /// <summary>
        /// Clearing the diagnosis choice also resets the whole diagnosis group through DiagSel.
        /// </summary>
        private void allDiag(object sender, RoutedEventArgs e) { comboBox7.SelectedIndex = -1; DiagSel(); }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            mocode = Convert.ToInt32(comboBox1.SelectedValue);
            kod = Convert.ToInt32(comboBox2.SelectedValue);
            smocode = Convert.ToInt32(comboBox3.SelectedValue);
            mtype = Convert.ToInt32(comboBox4.SelectedValue);
            // SelectedIndex is tested so that an empty choice gives -1 here instead of the 0 that
            // Convert.ToInt32 makes of null.
            exptype = comboBox5.SelectedIndex == -1 ? -1 : Convert.ToInt32(comboBox5.SelectedValue);
            expert = Convert.ToInt32(comboBox6.SelectedValue);
            // Only the chosen diagnosis group's values count; the other groups' stay unread.
            onko = (C_rb.IsChecked == true && ONKO.IsChecked == true) ? true : false;
            // The cast relies on comboBox7 holding ItemOKS_ONMK objects, as RegisterActs_Loaded
            // binds it.
            oks_onmk = (I_rb.IsChecked != true || comboBox7.SelectedIndex == -1) ? "" : ((ItemOKS_ONMK)comboBox7.SelectedItem).DiagSelect;
            diag1 = DR_rb.IsChecked == true ? tbDiag.Text : "";
            diag2 = DR_rb.IsChecked == true ? tbDiag_Copy.Text : "";
            DialogResult = true;
            // An empty box gives -1. Other text goes through Convert.ToInt32, which throws
            // FormatException on input such as "12a".
            if (tbAge1.Text != "")
            {
                age1 = Convert.ToInt32(tbAge1.Text);
            }
            else
            {
                age1 = -1;
            }
            if (tbAge2.Text != "")
            {
                age2 = Convert.ToInt32(tbAge2.Text);
            }
            else
            {
                age2 = -1;
            }
            this.Close();
        }

        /// <summary>
        /// Disables and empties every diagnosis input, and unchecks the three radios and ONKO.
        /// Unchecking raises Unchecked, not Checked, so none of the radio handlers enable anything
        /// again here.
        /// </summary>
        void DiagSel()
        {
            comboBox7.IsEnabled = false;
            l_oks_onmk.IsEnabled = false;
            ONKO.IsEnabled = false;
            tbDiag.IsEnabled = false;
            label3.IsEnabled = false;
            tbDiag_Copy.IsEnabled = false;
            label3_Copy.IsEnabled = false;
            comboBox7.SelectedIndex = -1;
            tbDiag.Text = "";
            tbDiag_Copy.Text = "";
            ONKO.IsChecked = false;
            I_rb.IsChecked = false;
            C_rb.IsChecked = false;
            DR_rb.IsChecked = false;
        }
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The focus test stops text set from code, such as a picked suggestion, from reopening
            // the list; that case falls to the else branch, which hides the list.
            if (tbDiag.Text != "" && tbDiag.IsKeyboardFocused)
            {
                var view = lbSuggestion_1.ItemsSource as CollectionView;
                
                // Prefix match on the code (Item1), case- and culture-sensitive. Typing "I2" keeps
                // codes starting with "I2" and shows the list. A prefix that matches nothing turns
                // the box pink and hides the list.
                view.Filter = d => ((Tuple<string,string>)d).Item1.StartsWith(tbDiag.Text);
                if (view.IsEmpty)
                {
                    this.tbDiag.Background = Brushes.LightPink;
                    lbSuggestion_1.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.tbDiag.Background = Brushes.White;
                    lbSuggestion_1.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.tbDiag.Background = Brushes.White;
                lbSuggestion_1.Visibility = Visibility.Hidden;
            }
        }

        private void lbSuggestion_1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && lbSuggestion_1.SelectedItem != null)
            {
                // Acts only when an item is selected.
                tbDiag.Text = (lbSuggestion_1.SelectedItem as Tuple<string,string>).Item1;
                lbSuggestion_1.Visibility = Visibility.Hidden;
                Keyboard.Focus(tbDiag);
                // The caret goes to the end, so typing continues after the picked code.
                tbDiag.CaretIndex = tbDiag.Text.Length;
            }
        }

        private void lbSuggestion_1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbSuggestion_1.SelectedItem == null) return;
            // Text is set before Focus, so TextChanged sees the box unfocused and hides the list
            // instead of filtering again.
            tbDiag.Text = (lbSuggestion_1.SelectedItem as Tuple<string,string>).Item1;
            tbDiag.Focus();
            lbSuggestion_1.Visibility = Visibility.Hidden;
        }

        private void tbDiag_1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down arrow hands keyboard focus to the list, so it can be walked with the arrows and
            // confirmed with Enter.
            if (e.Key == Key.Down && lbSuggestion_1.Visibility != Visibility.Collapsed)
            {
                Keyboard.Focus(lbSuggestion_1);
            }
        }

        private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same scheme as the first box, applied to tbDiag_Copy and lbSuggestion_2;
            // Button_Click reads diag2 from this box.
            if (tbDiag_Copy.Text != "" && tbDiag_Copy.IsKeyboardFocused)
            {
                var view = lbSuggestion_2.ItemsSource as CollectionView;

                view.Filter = d => ((Tuple<string,string>)d).Item1.StartsWith(tbDiag_Copy.Text);
                if (view.IsEmpty)
                {
                    this.tbDiag_Copy.Background = Brushes.LightPink;
                    lbSuggestion_2.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.tbDiag_Copy.Background = Brushes.White;
                    lbSuggestion_2.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.tbDiag_Copy.Background = Brushes.White;
                lbSuggestion_2.Visibility = Visibility.Hidden;
            }
        }

        private void lbSuggestion_2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && lbSuggestion_2.SelectedItem != null)
            {
                tbDiag_Copy.Text = (lbSuggestion_2.SelectedItem as Tuple<string,string>).Item1;
                lbSuggestion_2.Visibility = Visibility.Hidden;
                Keyboard.Focus(tbDiag_Copy);
                tbDiag_Copy.CaretIndex = tbDiag_Copy.Text.Length;
            }
        }

        private void lbSuggestion_2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbSuggestion_2.SelectedItem == null) return;
            tbDiag_Copy.Text = (lbSuggestion_2.SelectedItem as Tuple<string,string>).Item1;
            tbDiag_Copy.Focus();
            lbSuggestion_2.Visibility = Visibility.Hidden;
        }

        private void tbDiag_2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && lbSuggestion_2.Visibility != Visibility.Collapsed)
            {
                Keyboard.Focus(lbSuggestion_2);
            }
        }

        /// <summary>
        /// Each radio handler enables only its own group's controls; values left in the other
        /// groups stay in place but are not read on OK.
        /// </summary>
        private void I_Checked(object sender, RoutedEventArgs e)
        {
            comboBox7.IsEnabled = true;
            l_oks_onmk.IsEnabled = true;
            ONKO.IsEnabled = false;
            tbDiag.IsEnabled = false;
            label3.IsEnabled = false;
            tbDiag_Copy.IsEnabled = false;
            label3_Copy.IsEnabled = false;
        }
        /// <summary>
        /// Only ONKO becomes usable, and Button_Click reads it only while C_rb is checked.
        /// </summary>
        private void C_Checked(object sender, RoutedEventArgs e)
        {
            comboBox7.IsEnabled = false;
            l_oks_onmk.IsEnabled = false;
            ONKO.IsEnabled = true;
            tbDiag.IsEnabled = false;
            label3.IsEnabled = false;
            tbDiag_Copy.IsEnabled = false;
            label3_Copy.IsEnabled = false;
        }
        /// <summary>
        /// Enables both code boxes with their labels; their text becomes diag1 and diag2 on OK.
        /// </summary>
        private void DR_Checked(object sender, RoutedEventArgs e)
        {
            comboBox7.IsEnabled = false;
            l_oks_onmk.IsEnabled = false;
            ONKO.IsEnabled = false;
            tbDiag.IsEnabled = true;
            label3.IsEnabled = true;
            tbDiag_Copy.IsEnabled = true;
            label3_Copy.IsEnabled = true;
        }



    }

    /// <summary>
    /// Holds diagnosis codes with their names. Diags feeds the suggestion lists and DiagsDictionary
    /// maps a code to its name. Current is the instance that the window loads.
    /// </summary>
    class Diags_
    {
        public List<Tuple<string,string>> Diags;
        public static Diags_ Current = new Diags_();
        public string item1 { get; set; }
        public string item2 { get; set; }
        public IDictionary<string, string> DiagsDictionary { get; set; }

        public void LoadData()
        {
            using (DbFramework.DbWorker db = new DbWorker(AmbDbEx.Current))
            {
                // Each call builds a new list, so views bound earlier keep pointing at the
                // previous list.
                Diags = new List<Tuple<string,string>>();

                DbCommand cmd = db.CreateCommand();
                // Leaves out codes containing the letters v, w or y, together with rows failing
                // the year and oms conditions.
                cmd.CommandText = string.Format("select Code Item1,Name Item2 from Diags where Code not like '%v%' and Code not like '%w%' and Code not like '%y%' and year=2015 and oms=1");
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    Diags.Add(new Tuple<string,string>(dr[0].ToString(), dr[1].ToString()));
                }
            }
            // Built after the reader loop. ToDictionary throws ArgumentException if the query
            // returns the same code twice.
            DiagsDictionary = Diags.ToDictionary(r => r.Item1, r => r.Item2);
        }

        /// <summary>
        /// Runs the same query but returns a separate Diags_ per row, with the code in item1 and
        /// the name in item2; Diags and DiagsDictionary stay unset on these objects.
        /// </summary>
        public static ObservableCollection<Diags_> GetItems()
        {
            ObservableCollection<Diags_> MOList = new ObservableCollection<Diags_>();
            using (DbFramework.DbWorker db = new DbWorker(AmbDbEx.Current))
            {
                DbCommand cmd = db.CreateCommand();
                cmd.CommandText = string.Format("select Code Item1,Name Item2 from Diags where Code not like '%v%' and Code not like '%w%' and Code not like '%y%' and year=2015 and oms=1");
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    MOList.Add(new Diags_() { item2 = dr[1].ToString(), item1 = dr[0].ToString() });
                }
            }
            return MOList;
        }
    }

    /// <summary>
    /// GetItems returns MO objects, not ItemMO, read from the MO table over the sank connection.
    /// </summary>
    class ItemMO
    {
        public int Code { get; set; }
        public string ShortName { get; set; }

        public static ObservableCollection<MO> GetItems()
        {
            ObservableCollection<MO> MOList = new ObservableCollection<MO>();
            using (DbFramework.DbWorker db = new DbWorker(sank.Current))
            {
                DbCommand cmd = db.CreateCommand();
                cmd.CommandText = string.Format("select Code,ShortName from MO ");
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    MOList.Add(new MO() { ShortName = dr[1].ToString(), Code = Convert.ToInt32(dr[0]) });
                }
            }
            return MOList;
        }
    }
}
