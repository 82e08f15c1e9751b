/*
 * Collects the criteria for an insurer's expertise: payers come from ActsDb.Current.SMOs and
 * diagnoses from the caller, and both dates start at today. On OK it copies every choice into the
 * public fields, clears x and closes with a true result, so callers read the fields only after the
 * dialog returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ActsExpertise
{
    /// <summary>
    /// Логика взаимодействия для SelExpSMO.xaml
    /// </summary>
    public partial class SelExpSMO : Window
    {
        public int exptype;
        public int payer;
        public string polis;
        public string numK;
        public string diag;
        public DateTime dS;
        public DateTime dE;
        /// <summary>
        /// Stays true unless the user confirms with OK.
        /// </summary>
        public bool x = true;

        public SelExpSMO(IEnumerable<Diags> diags)
        {
            InitializeComponent();
            cbPayer.ItemsSource = ActsDb.Current.SMOs;
            cbDiag.ItemsSource = diags;
            dpS.SelectedDate = DateTime.Today;
            dpE.SelectedDate = DateTime.Today;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Convert.ToInt32 turns a null SelectedValue into 0, so a combo box with no selection
            // yields 0 rather than an error.
            exptype = Convert.ToInt32(cbExpType.SelectedValue);
            payer = Convert.ToInt32(cbPayer.SelectedValue);
            polis = tbPolis.Text;
            numK = tbNumK.Text;
            diag = cbDiag.SelectedValue as string;
            // A cleared date picker falls back to today instead of leaving the field at its
            // default date.
            dS = dpS.SelectedDate ?? DateTime.Today;
            dE = dpE.SelectedDate ?? DateTime.Today;
            x = false;
            DialogResult = true;
        }
    }
}
