using System.Data.Common;

namespace DbFramework
{
	/// <summary>
	/// One database: its connection string and, where a class registers one, its schema.
	/// </summary>
	public abstract class DbBase
	{
		public string ConnectionString { get; set; }
		public DbSchema Schema { get; protected set; }

		/// <summary>
		/// A new, unopened connection for the current ConnectionString.
		/// </summary>
		public abstract DbConnection CreateConnection();
	}
}
