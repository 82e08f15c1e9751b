/*
 * Declares a view model class derived from ViewModelBase whose empty constructor adds no state or
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FirebirdSql.Data.FirebirdClient;
using ActsExpertise;
using DbFramework;
using System.Data.Common;
using System.Data.SqlClient;

namespace ActsExpertise
{
    class ActViewModel : ViewModelBase
    {
        public ActViewModel()
        {

        }
    }
}
