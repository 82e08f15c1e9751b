/*
 * Shows the SMO list with the configured company code preselected, and on save writes the chosen
 * code back to the config file before closing with a true result.
 */
using System;
using System.Windows;

namespace ActsExpertise
{
    /// <summary>
    /// Chooses the company (config "company") among the SMO list and saves config.xml.
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
            smo.ItemsSource = ActsDb.Current.SMOs;
            // A code that matches no SMO leaves the combo box empty.
            smo.SelectedValue = Convert.ToInt32(App.Current.config["company"]);
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // With nothing chosen, the click does nothing and the window stays open.
            if (smo.SelectedValue == null)
                return;
            App.Current.config["company"] = smo.SelectedValue.ToString();
            App.Current.config.Save();
            MessageBox.Show("Изменения вступят в силу после перезапуска программы");
            DialogResult = true;
        }
    }
}
