using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActsExpertise
{
    /// <summary>
    /// Interaction logic for ViewWindow.xaml
    /// </summary>
    public partial class ViewWindow : Window
    {
        public ViewWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected row is handed to the dialog itself, so edits change the listed object in
        /// place. If nothing is selected, the dialog opens with a null DataContext.
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MO mo = (MO)this.DataContext;
            mo = (MO)dataGrid1.SelectedItem;
            MOediting med = new MOediting(true);
            med.DataContext = mo;
            med.ShowDialog();
        }

        private void dataGrid3_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Expert doctor = (Expert)this.DataContext;
            doctor = (Expert)dataGrid3.SelectedItem;
            DoctorEditing dedit = new DoctorEditing();
            dedit.DataContext = doctor;
            dedit.ShowDialog();
        }

        private void dataGrid4_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Economist economist = (Economist)this.DataContext;
            economist = (Economist)dataGrid4.SelectedItem;
            EconomistEditing eedit = new EconomistEditing();
            eedit.DataContext = economist;
            eedit.ShowDialog();
        }

        private void dataGrid5_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Director director = (Director)this.DataContext;
            director = (Director)dataGrid5.SelectedItem;
            DirectorEditing dedit = new DirectorEditing();
            dedit.DataContext = director;
            dedit.ShowDialog();
        }

        private void dataGrid6_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ParamGroup paramGroup = (ParamGroup)this.DataContext;
            paramGroup = (ParamGroup)dataGrid6.SelectedItem;
            ParamGroupEditing pgedit = new ParamGroupEditing();
            pgedit.DataContext = paramGroup;
            pgedit.ShowDialog();
        }


        /// <summary>
        /// The new organization goes into the shared list only when the dialog returns true.
        /// Cancelling leaves the list untouched.
        /// </summary>
        private void Add1Button_Click(object sender, RoutedEventArgs e)
        {
            IDictionary<int, MO> mos = ActsDb.Current.MedOrgs;
            MO nmo = new MO();
            bool? result = new MOediting(false) { DataContext = nmo }.ShowDialog();
            if (result == true)
            {
                // Keyed by the code entered in the dialog. For a code that already exists the
                // dialog updated that organization, so its entry is replaced.
                mos[nmo.Code] = nmo;
                // Setting DialogResult closes this window as well, so only one item can be added
                // per opening.
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Same flow as organizations: the new item is added only on OK, keyed by the ID filled in
        /// the dialog.
        /// </summary>
        private void Add3Button_Click(object sender, RoutedEventArgs e)
        {
            IDictionary<int, Expert> doctors = ActsDb.Current.Experts;
            Expert ndoctor = new Expert();
            bool? result = new DoctorEditing() { DataContext = ndoctor }.ShowDialog();
            if (result == true)
            {
                // An existing ExpertId was updated by the dialog, so its entry is replaced.
                doctors[ndoctor.ExpertId] = ndoctor;
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// The new economist is stored under its ID. An existing ID was updated by the dialog, so
        /// its entry is replaced.
        /// </summary>
        private void Add4Button_Click(object sender, RoutedEventArgs e)
        {
            IDictionary<int, Economist> economists = ActsDb.Current.Economists;
            Economist neconomist = new Economist();
            bool? result = new EconomistEditing() { DataContext = neconomist }.ShowDialog();
            if (result == true)
            {
                economists[neconomist.ID] = neconomist;
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// The new director is stored under its ID. An existing ID was updated by the dialog, so
        /// its entry is replaced.
        /// </summary>
        private void Add5Button_Click(object sender, RoutedEventArgs e)
        {
            IDictionary<int, Director> directors = ActsDb.Current.Directors;
            Director ndirector = new Director();
            bool? result = new DirectorEditing() { DataContext = ndirector }.ShowDialog();
            if (result == true)
            {
                directors[ndirector.ID] = ndirector;
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// The new parameter group is stored under its ID. An existing ID was updated by the
        /// dialog, so its entry is replaced.
        /// </summary>
        private void Add6Button_Click(object sender, RoutedEventArgs e)
        {
            IDictionary<int, ParamGroup> paramGroups = ActsDb.Current.ParamGroups;
            ParamGroup npg = new ParamGroup();
            bool? result = new ParamGroupEditing() { DataContext = npg }.ShowDialog();
            if (result == true)
            {
                paramGroups[npg.ID] = npg;
                this.DialogResult = true;
            }
        }
    }
}
