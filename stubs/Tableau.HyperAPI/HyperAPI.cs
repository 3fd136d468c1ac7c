// A stand-in for Tableau's Hyper API, the .NET binding of the Hyper database engine, which no
// package registry here serves. It starts no engine: HyperProcess appends a line naming the user
// agent to hyperd.log in the log_dir folder, and the "database" file is UTF-8 text: one line
// CREATE TABLE "Schema"."Name" ("Column" TYPE, ...), then one line per inserted row, its values
// separated by tabs, NULL for a null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Tableau.HyperAPI
{
	public enum TypeTag { Int, Numeric, Double, Date, Timestamp, Text }

	public enum Telemetry { DoNotSendUsageDataToTableau }

	public enum CreateMode { Create }

	public class Endpoint { }

	public class HyperProcess : IDisposable
	{
		public Endpoint Endpoint { get; } = new Endpoint();

		/// <summary>
		/// Unlike the Hyper API, which launches the hyperd server, this starts no server and
		/// ignores telemetry. It only appends a line to hyperd.log under parameters["log_dir"],
		/// which must be present.
		/// </summary>
		public HyperProcess(Telemetry telemetry, string userAgent, Dictionary<string, string> parameters)
		{
			File.AppendAllText(Path.Combine(parameters["log_dir"], "hyperd.log"), $"Hyper stand-in started for {userAgent}{Environment.NewLine}");
		}

		public void Dispose() { }
	}

	public class Connection : IDisposable
	{
		internal readonly string DatabasePath;

		public Catalog Catalog { get; }

		public Connection(Endpoint endpoint, string databasePath, CreateMode createMode)
		{
			// Overwrites an existing file, whereas CreateMode.Create in the Hyper API fails when
			// the database already exists.
			File.WriteAllText(databasePath, string.Empty);
			this.DatabasePath = databasePath;
			this.Catalog = new Catalog(databasePath);
		}

		public void Dispose() { }
	}

	public class Catalog
	{
		private readonly string _databasePath;
		private readonly HashSet<string> _schemas = new HashSet<string>();

		internal Catalog(string databasePath)
		{
			this._databasePath = databasePath;
		}

		public void CreateSchema(string schema) => this._schemas.Add(schema);

		public void CreateTable(TableDefinition table)
		{
			if (!this._schemas.Contains(table.TableName.Schema))
				throw new InvalidOperationException($"Schema \"{table.TableName.Schema}\" does not exist");

			string columns = string.Join(", ", table.Columns.Select(c => $"\"{c.Name}\" {c.Type}"));
			File.AppendAllText(this._databasePath, $"CREATE TABLE {table.TableName} ({columns}){Environment.NewLine}");
		}
	}

	public class TableName
	{
		public string Schema { get; }

		public string Name { get; }

		public TableName(string schema, string name)
		{
			this.Schema = schema;
			this.Name = name;
		}

		public override string ToString() => $"\"{this.Schema}\".\"{this.Name}\"";
	}

	public class SqlType
	{
		private readonly string _sql;

		private SqlType(string sql)
		{
			this._sql = sql;
		}

		public static SqlType Int() => new SqlType("INTEGER");

		public static SqlType Numeric(uint precision, uint scale) => new SqlType($"NUMERIC({precision},{scale})");

		public static SqlType Double() => new SqlType("DOUBLE PRECISION");

		public static SqlType Date() => new SqlType("DATE");

		public static SqlType Timestamp() => new SqlType("TIMESTAMP");

		public static SqlType Text() => new SqlType("TEXT");

		public override string ToString() => this._sql;
	}

	public class TableDefinition
	{
		internal readonly List<(string Name, SqlType Type)> Columns = new List<(string, SqlType)>();

		public TableName TableName { get; }

		public TableDefinition(TableName tableName)
		{
			this.TableName = tableName;
		}

		public void AddColumn(string name, SqlType type) => this.Columns.Add((name, type));
	}

	public struct Date
	{
		private readonly int _year, _month, _day;

		public Date(int year, int month, int day)
		{
			this._year = year;
			this._month = month;
			this._day = day;
		}

		public override string ToString() => $"{this._year:D4}-{this._month:D2}-{this._day:D2}";
	}

	/// <summary>
	/// Keeps the rows until Execute appends them to the database file.
	/// </summary>
	public class Inserter : IDisposable
	{
		private readonly string _databasePath;
		private readonly List<string> _rows = new List<string>();
		private readonly List<string> _row = new List<string>();

		/// <summary>
		/// The table argument is ignored, so no added value is checked against its column type. The
		/// Hyper API inserter rejects mismatched values.
		/// </summary>
		public Inserter(Connection connection, TableDefinition table)
		{
			this._databasePath = connection.DatabasePath;
		}

		public void Add(int value) => this._row.Add(value.ToString(CultureInfo.InvariantCulture));

		public void Add(double value) => this._row.Add(value.ToString(CultureInfo.InvariantCulture));

		public void Add(decimal value) => this._row.Add(value.ToString(CultureInfo.InvariantCulture));

		public void Add(Date value) => this._row.Add(value.ToString());

		public void Add(DateTime value) => this._row.Add(value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));

		public void Add(string value) => this._row.Add(value);

		public void AddNull() => this._row.Add("NULL");

		public void EndRow()
		{
			this._rows.Add(string.Join("\t", this._row));
			this._row.Clear();
		}

		public void Execute() => File.AppendAllLines(this._databasePath, this._rows);

		public void Dispose() { }
	}
}
