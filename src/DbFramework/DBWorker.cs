/*
 * Opens one database connection per worker from a DbBase and runs SQL over it: building select and
 * update text from the schema's type mappings, streaming query results, and running batched
 * updates inside a transaction. The constructor opens the connection at once and Dispose closes
 * it, so every command the worker creates shares that one connection until disposal. The Select
 * overloads are iterators, so their commands run only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace DbFramework
{
	public class DbWorker : IDisposable
	{
		protected readonly DbConnection _connection;
		protected readonly DbSchema _schema;

		public DbConnection Connection { get { return _connection; } }
		public DbSchema Schema { get { return _schema; } }
		public DbBase Base { get; private set; }

		internal DbWorker(DbBase db)
		{
			_schema = db.Schema;
			Base = db;
			
			// Opening here makes the worker usable straight after construction; a failure to open
			// propagates out of the constructor.
			_connection = db.CreateConnection();
			_connection.Open();
		}

		public DbCommand CreateCommand()
		{
			return _connection.CreateCommand();
		}

		public String GenSql<T>(String includes)
		{
			var tm = _schema.TableBindings[typeof (T)];

			// Each column is emitted as table.column aliased by its property name, e.g. column
			// user_id of table Users bound to property Id gives "Users.user_id Id".
			var select = "select " + string.Join(",", tm.ColumnProperties.Select(s => s.FullName + " " + s.PropertyInfo.Name));
			var from = " from " + tm.TableName;

			foreach (var inc in includes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Single throws unless exactly one navigation targets a table with this name, so
				// includes must name tables, not navigation properties.
				var nav = tm.NavigationProperties.Single(s => s.TargetTable.TableName == inc);

				select += "," + string.Join(",", nav.TargetTable.ColumnProperties.Select(s => s.FullName + " " + s.PropertyInfo.Name));
				from += " join " + nav.TargetTable.TableName + " on " + nav.SourceColumn.FullName + "=" + nav.TargetColumn.FullName;
			}

			return select + from;
		}

		public String GenUpdateSql<T>()
		{
			var tm = _schema.TableBindings[typeof (T)];
			var set = "update " + tm.TableName + " set " +
				string.Join(",", tm.ColumnProperties.Where(cp => !cp.IsIdentity).Select(cp => cp.Name + "=@" + cp.Name));
        
			// Identity columns form the where clause and all others the set list; parameters are
			// named after columns, so callers must supply @column parameters.
			var where = " where " + string.Join(" and ", tm.ColumnProperties.Where(cp => cp.IsIdentity).Select(cp => cp.Name + "=@" + cp.Name));

			return set + where;
		}

		public IEnumerable<IDataRecord> Select(string query, params DbParameter[] prs)
		{
			var cmd = CreateCommand();
			cmd.CommandText = query;
			cmd.Parameters.AddRange(prs);

			using (var reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					// The same reader object is yielded for every row, so a record is valid only
					// until the next iteration; callers must copy any values they keep.
					yield return reader;
				}
			}
		}

		public IEnumerable<T> Select<T>(String query, Func<DbDataReader, T> rfunc, params DbParameter[] prs)
		{
			var cmd = CreateCommand();
			cmd.CommandText = query;
			cmd.Parameters.AddRange(prs);

			using (var reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					yield return rfunc(reader);
				}
			}
		}

		public IEnumerable<IDataRecord> Select<T>(String query, IEnumerable<T> source, Action<DbParameterCollection, T>  setter, params DbParameter[] prs)
		{
			var cmd = CreateCommand();

			cmd.CommandText = query;
			cmd.Parameters.AddRange(prs);

			foreach (var obj in source)
			{
				// The setter writes into the shared parameter collection before each execution, so
				// a value left unset keeps the previous item's value.
				setter(cmd.Parameters, obj);

				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						yield return reader;
					}
				}
			}
		}

		public void Update<T>(String query, IEnumerable<T> source, Action<DbParameterCollection, T> setter, params DbParameter[] prs)
		{
			var cmd = CreateCommand();
			cmd.CommandText = query;
			cmd.Parameters.AddRange(prs);
            
			// All executions share one transaction that is committed only after the last item; an
			// exception skips the commit.
			using (var trans = _connection.BeginTransaction())
			{
				cmd.Transaction = trans;

				foreach (var obj in source)
				{
					setter(cmd.Parameters, obj);
					cmd.ExecuteNonQuery();
				}
				
				trans.Commit();
			}
		}

		public void Dispose()
		{
			_connection.Close();
		}
	}
}
