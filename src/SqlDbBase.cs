using System.Data.Common;
using System.Data.SqlClient;
using System.Windows;
using DbFramework;

namespace ActsExpertise
{
	/// <summary>
	/// A SQL Server database (the acts database and the ambulatory one).
	/// </summary>
	public class SqlDbBase : DbBase
	{
		public override DbConnection CreateConnection()
		{
			return new SqlConnection(ConnectionString);
		}

		/// <summary>
		/// Opens and closes one connection; a failure is shown to the user.
		/// </summary>
		public bool TestConnection()
		{
			try
			{
				using (var connection = CreateConnection())
					connection.Open();
				return true;
			}
			catch (System.Exception ex)
			{
				MessageBox.Show("Нет соединения с базой данных: " + ex.Message);
				return false;
			}
		}
	}
}
