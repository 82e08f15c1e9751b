using System.Data.Common;
using DbFramework;
using FirebirdSql.Data.FirebirdClient;

namespace ActsExpertise
{
	/// <summary>
	/// A Firebird claims database (PolDb, StacDb, DispDb).
	/// </summary>
	public class FbDbBase : DbBase
	{
		public override DbConnection CreateConnection()
		{
			return new FbConnection(ConnectionString);
		}

		/// <summary>
		/// Releases the pooled connections of the given connection string.
		/// </summary>
		public void CloseCon(string connectionString)
		{
			using (var connection = new FbConnection(connectionString))
				FbConnection.ClearPool(connection);
		}
	}
}
