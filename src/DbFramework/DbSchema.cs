/*
 * Maps attributed classes to tables and builds SQL text from those mappings. Table, Column and
 * Navigation attributes mark a class, its column properties and its links to other mapped classes;
 * DbSchema reads them by reflection into one cached TypeMapping per type, following navigations
 * recursively. SqlGenerator turns a mapping into insert, update and delete statements, and
 * SqlQuery composes select statements as immutable values. Types must be registered through
 * RegisterType before SqlQuery.From or DbWorker look them up, since those index the cache
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DbFramework
{
	public class Table : Attribute
	{
		public string TableName;

		public Table(string tableName)
		{
			TableName = tableName;
		}
	}

	public class Column : Attribute
	{
		public string ColumnName;
		/// <summary>
		/// Marks the key column: it is left out of insert columns and update set lists and becomes
		/// the where condition of update and delete.
		/// </summary>
		public bool IsIdentity;

		public Column(string columnName, bool isIdentity = false)
		{
			ColumnName = columnName;
			IsIdentity = isIdentity;
		}
	}

	public class Navigation : Attribute
	{
		/// <summary>
		/// Both hold column names from Column attributes: SourceColumn is matched on the declaring
		/// type, TargetColumn on the navigation property's type.
		/// </summary>
		public string SourceColumn;
		public string TargetColumn;

		public Navigation(string sourceColumn, string targetColumn)
		{
			SourceColumn = sourceColumn;
			TargetColumn = targetColumn;
		}
	}

	public class ColumnProperty
	{
		public string Name;
		public string FullName;
		public string PropertyName;
		public bool IsIdentity;
		public bool IsForeignKey;
		public PropertyInfo PropertyInfo;
	}

	public class NavigationProperty
	{
		public PropertyInfo PropertyInfo;
		public ColumnProperty SourceColumn;
		public TypeMapping TargetTable;
		public ColumnProperty TargetColumn;
	}

	public class DbSchema
	{
		internal Dictionary<Type, TypeMapping> TableBindings { get; private set; }

		public DbSchema()
		{
			TableBindings = new Dictionary<Type, TypeMapping>();
		}

		private TypeMapping ParseType(Type type)
		{
			// The cache means each type is parsed at most once per schema.
			if (TableBindings.ContainsKey(type))
				return TableBindings[type];

			var columnProperties = new List<ColumnProperty>();
			var navigationProperies = new List<NavigationProperty>();
			// Without a Table attribute the name stays empty, so FullName values become ".column".
			var tableName = String.Empty;

			var attrs = type.GetCustomAttributes(typeof (Table), true);
			if (attrs.Length != 0)
				tableName = ((Table) attrs[0]).TableName;

			foreach (var pInfo in type.GetProperties())
			{
				// Only the first Column attribute on a property is used; properties without one
				// are not mapped.
				var tmpAttr = pInfo.GetCustomAttributes(typeof (Column), true);
				if (tmpAttr.Length != 0)
				{
					var cAttr = (Column) tmpAttr[0];

					columnProperties.Add(new ColumnProperty()
						{
							Name = cAttr.ColumnName,
							FullName = tableName + "." + cAttr.ColumnName,
							IsIdentity = cAttr.IsIdentity,
							PropertyInfo = pInfo,
							PropertyName = pInfo.Name
						});
				}
			}

			// The mapping is cached before the navigations are read, so a navigation cycle back to
			// this type finds it instead of parsing the type again; the list fills in below.
			var mapping = new TypeMapping(this, columnProperties, navigationProperies, tableName);
			TableBindings[type] = mapping;

			foreach (var pInfo in type.GetProperties())
			{
				var tmpAttr = pInfo.GetCustomAttributes(typeof (Navigation), true);
				if (tmpAttr.Length != 0)
				{
					var fkAttr = (Navigation) tmpAttr[0];

					// Single throws if the source name matches no Column attribute, or several, on
					// this type; the match also flags that column as a foreign key.
					var tcp = columnProperties.Single(a => a.Name == fkAttr.SourceColumn);
					tcp.IsForeignKey = true;

					// Recursion parses the target type first; a type still being parsed is taken
					// from the cache.
					var targetMapping = ParseType(pInfo.PropertyType);

					// The target column is found the same way among the target type's columns, and
					// Single throws likewise.
					navigationProperies.Add(new NavigationProperty()
						{
							PropertyInfo = pInfo,
							TargetTable = targetMapping,
							SourceColumn = tcp,
							TargetColumn = targetMapping.ColumnProperties.Single(a => a.Name == fkAttr.TargetColumn)
						});
				}
			}

			return mapping;
		}

		public void RegisterType(Type type)
		{
			ParseType(type);
		}
	}

	public class TypeMapping
	{
		public DbSchema Schema { get; private set; }
		public List<ColumnProperty> ColumnProperties { get; private set; }
		public List<NavigationProperty> NavigationProperties { get; private set; }
		public string TableName { get; private set; }

		internal TypeMapping(DbSchema schema, List<ColumnProperty> columnProperties, List<NavigationProperty> navigationProperies, string tableName)
		{
			Schema = schema;
			ColumnProperties = columnProperties;
			NavigationProperties = navigationProperies;
			TableName = tableName;
		}
	}

	public static class SqlGenerator
	{
		public static string GetInsertSql(TypeMapping tm)
		{
			var sb = new StringBuilder();
			sb.Append("insert ");
			sb.Append(tm.TableName);
			sb.Append(" (");

			// The column list uses column names, but the values below use @PropertyName, whereas
			// update and delete use @ColumnName; parameters must be named to match.
			sb.Append(string.Join(",", tm.ColumnProperties.Where(c => !c.IsIdentity).Select(c => c.Name)));

			sb.Append(") values (");

			sb.Append(string.Join(",", tm.ColumnProperties.Where(c => !c.IsIdentity).Select(c => "@" + c.PropertyName)));

			// The appended scope_identity select returns the new row's identity as an int, so the
			// command suits ExecuteScalar.
			sb.Append("); select cast(scope_identity() as int)");

			return sb.ToString();
		}

		public static string GetUpdateSql(TypeMapping tm)
		{
			var sb = new StringBuilder();
			sb.Append("update ");
			sb.Append(tm.TableName);
			sb.Append(" set ");

			sb.Append(string.Join(",", tm.ColumnProperties.Where(cp => !cp.IsIdentity).Select(cp => cp.Name + "=@" + cp.Name)));

			sb.Append(" where ");
			sb.Append(string.Join(" and ", tm.ColumnProperties.Where(cp => cp.IsIdentity).Select(cp => cp.Name + "=@" + cp.Name)));

			return sb.ToString();
		}

		public static string GetDeleteSql(TypeMapping tm)
		{
			var sb = new StringBuilder();
			sb.Append("delete ");
			sb.Append(tm.TableName);
			sb.Append(" where ");
			sb.Append(string.Join(" and ", tm.ColumnProperties.Where(cp => cp.IsIdentity).Select(cp => cp.Name + "=@" + cp.Name)));

			return sb.ToString();
		}
	}

	/// <summary>
	/// Each builder method returns a new SqlQuery and leaves this one unchanged, so a partial query
	/// can serve as the base of several others.
	/// </summary>
	public class SqlQuery
	{
		private DbSchema _schema;
		private string _select;
		private string _from;
		private string _where;

		public string Sql
		{
			get
			{
				var sb = new StringBuilder("select ");
				sb.Append(_select);
				sb.Append(" from ");
				sb.Append(_from);

				// The where keyword is written only when some condition exists.
				if (!string.IsNullOrEmpty(_where))
				{
					sb.Append(" where ");
					sb.Append(_where);
				}

				return sb.ToString();
			}
		}

		public SqlQuery()
		{
		}
		public SqlQuery(DbSchema schema)
		{
			_schema = schema;
		}
		public SqlQuery(DbSchema schema, Type type)
		{
		}

		private SqlQuery(SqlQuery query, string newSelect, string newFrom, string newWhere)
		{
			_schema = query._schema;
			_select = newSelect;
			_from = newFrom;
			_where = newWhere;
		}

		public SqlQuery Select(string expressions)
		{
			var newS = _select;

			// Repeated calls accumulate, e.g. Select("a") then Select("b") gives "a,b".
			if (!string.IsNullOrEmpty(newS))
				newS += ",";

			newS += expressions;

			return new SqlQuery(this, newS, _from, _where);
		}

		public SqlQuery From(string tableName)
		{
			return new SqlQuery(this, _select, tableName, _where);
		}

		public SqlQuery From(Type type, string includes = "")
		{
			// Replaces any earlier select list and from with the mapped type's columns and joins,
			// keeping only the where; an unregistered type makes the lookup throw
			// KeyNotFoundException.
			var tm = _schema.TableBindings[type];

			var select = string.Join(",", tm.ColumnProperties.Select(s => s.FullName + " " + s.PropertyInfo.Name));
			var from = tm.TableName;

			foreach (var inc in includes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var nav = tm.NavigationProperties.Single(s => s.TargetTable.TableName == inc);

				select += "," + string.Join(",", nav.TargetTable.ColumnProperties.Select(s => s.FullName + " " + s.PropertyInfo.Name));
				from += " join " + nav.TargetTable.TableName + " on " + nav.SourceColumn.FullName + "=" + nav.TargetColumn.FullName;
			}

			return new SqlQuery(this, select, from, _where);
		}

		private string SafeAppend(string left, string right, string splitter)
		{
			// Joins only non-empty parts, e.g. ("a","b",",") gives "a,b", ("","b",",") gives "b"
			// and ("a",null,",") gives "a".
			var n = left;

			if (string.IsNullOrEmpty(left))
				n = right;
			else if (!string.IsNullOrEmpty(right))
				n += splitter + right;

			return n;
		}

		public SqlQuery Join(SqlQuery query, string on)
		{
			var select = SafeAppend(_select, query._select, ",");
			// The left from is parenthesised so chained joins nest, e.g. "(A) join B on x" then
			// becomes "((A) join B on x) join C on y".
			var from = "(" + _from + ") join " + query._from + " on " + on;
			var where = SafeAppend(_where, query._where, " and ");

			return new SqlQuery(this, select, from, where);
		}

		public SqlQuery Where(string expressions)
		{
			var w = _where;

			// Successive Where calls are combined with and, e.g. "x=1" then "y=2" gives "x=1 and
			// y=2".
			if (!string.IsNullOrEmpty(w))
				w += " and ";

			w += expressions;

			return new SqlQuery(this, _select, _from, w);
		}
	}
}
