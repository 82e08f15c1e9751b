/*
 * Puts the database's connection string in a text box, and on OK writes the edited text back to
 * that same DbBase object and closes with a true result; a window closed any other way changes
 * nothing.
 */
using System.Windows;
using DbFramework;

namespace ActsExpertise
{
    /// <summary>
    /// Edits the connection string of one database.
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        private readonly DbBase _db;

        public ConnectionWindow(DbBase db)
        {
            InitializeComponent();
            _db = db;
            conString.Text = db.ConnectionString;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            _db.ConnectionString = conString.Text;
            DialogResult = true;
        }
    }
}
