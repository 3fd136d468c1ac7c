/*
 * Writes one dataset into a new Hyper file, shaped by table metadata. WriteToFile checks that
 * every metadata column is present in the dataset, starts a Hyper process that logs to the given
 * or default directory, creates the file, schema and table, and streams rows through an Inserter.
 * _CreateTableDefinition maps metadata types to SQL types, and _AddRows converts each cell to its
 * column's type. Any failure deletes the partly written file before rethrowing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Tableau.HyperAPI;
using System.Threading;
using TordaNix.Data;

namespace TableauHyper
{
	public static class HyperWriter
	{
		const string USER_AGENT = "Tableau Hyper Add-on for TordaNix";
		const string DEFAULT_SCHEMA_NAME = "Extract";
		const string DEFAULT_TABLE_NAME = "Extract";

		public static void WriteToFile(string filePath, IDataset dataset, TableMetadata metadata, string logsDir, CancellationToken cancellationToken)
		{
			if (File.Exists(filePath))
			{
				throw new Exception("Hyper file already exists");
			}

			// Without a logs directory, the Hyper process logs next to the running assembly.
			if (logsDir == null)
			{
				logsDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}

			// Checked before the Hyper process starts, so a metadata mismatch fails without
			// creating any file.
			_CheckMissingColumns(dataset, metadata);

			Dictionary<string, string> hyperProcessSettings = new Dictionary<string, string>()
			{
				{ "log_dir", logsDir },
				{ "log_file_max_count", "1400" },
				{ "log_file_size_limit", "10M" }
			};

			using (HyperProcess hyperProcess = new HyperProcess(Telemetry.DoNotSendUsageDataToTableau, USER_AGENT, hyperProcessSettings))
			{
				try
				{
					using (Connection connection = new Connection(hyperProcess.Endpoint, filePath, CreateMode.Create))
					{
						// Cancellation is checked only once the file exists, so a cancel here
						// still runs the cleanup in the catch below.
						cancellationToken.ThrowIfCancellationRequested();

						// The schema must exist before CreateTable, since the table is named
						// inside it.
						connection.Catalog.CreateSchema(metadata.Schema);

						TableDefinition tableDefinition = _CreateTableDefinition(DEFAULT_SCHEMA_NAME, DEFAULT_TABLE_NAME, metadata);

						connection.Catalog.CreateTable(tableDefinition);

						using (Inserter hyperInserter = new Inserter(connection, tableDefinition))
						{
							_AddRows(hyperInserter, dataset, metadata, cancellationToken);
							// Execute submits the added rows; if _AddRows throws, the inserter is
							// disposed without it and the catch removes the file.
							hyperInserter.Execute();
						}
					}
				}
				catch (Exception)
				{
					// If something went wrong, remove the file
					if (File.Exists(filePath))
						File.Delete(filePath);

					throw;
				}
			}
		}

		private static TableDefinition _CreateTableDefinition(string schemaName, string tableName, TableMetadata tableMetadata)
		{
			// The table takes the metadata's schema and name, and its columns follow the
			// metadata's enumeration order, which _AddRows also uses for values.
			TableDefinition tableDefinition = new TableDefinition(new TableName(tableMetadata.Schema, tableMetadata.Name));

			foreach (KeyValuePair<string, ColumnMetadata> column in tableMetadata)
			{
				SqlType columnType;
				switch (column.Value.Type)
				{
					case TypeTag.Int:
						columnType = SqlType.Int();
						break;
					case TypeTag.Numeric:
						// Precision and scale come from the metadata column.
						columnType = SqlType.Numeric(	column.Value.Precision, column.Value.Scale);
						break;
					case TypeTag.Double:
						columnType = SqlType.Double();
						break;
					case TypeTag.Date:
						columnType = SqlType.Date();
						break;
					case TypeTag.Timestamp:
						columnType = SqlType.Timestamp();
						break;
					case TypeTag.Text:
						columnType = SqlType.Text();
						break;
					default:
						// Unmapped types fail here, before any row is inserted.
						throw new Exception($"Hyper column type {column.Value} is not supported");
				}

				tableDefinition.AddColumn(column.Key, columnType);
			}

			return tableDefinition;
		}

		private static void _CheckMissingColumns(IDataset dataset, TableMetadata metadata)
		{
			IEnumerable<string> readColumns = dataset.Columns.Select(c => c.Name);
			// Except yields metadata names absent from the dataset; extra dataset columns are
			// allowed. With metadata A, B, C and dataset columns A, C, the message reports 1
			// missing column, first B.
			IEnumerable<string> missingColumns = metadata.Keys.Except(readColumns);

			if (missingColumns.Any())
			{
				throw new Exception($"{missingColumns.Count()} columns, specified in the metadata file, are missing from the dataset file. " +
					$"Fist missing column: [{missingColumns.First()}]");
			}
		}

		private static void _AddRows(Inserter inserter, IDataset dataset, TableMetadata metadata, CancellationToken cancellationToken)
		{
			// The dataset's columns are taken in the metadata's order, as the table defines them;
			// those not named in the metadata are skipped, and the earlier check guarantees every
			// metadata column is present.
			IColumn[] columns = metadata.Keys.Select(name => Array.Find(dataset.Columns, c => c.Name == name)).ToArray();

			for (int rowIndex = 0; rowIndex < dataset.RowsCount; rowIndex++)
			{
				// Checked once per row, so a cancel stops between rows and WriteToFile's catch
				// deletes the partial file.
				cancellationToken.ThrowIfCancellationRequested();

				// add values to columns one by one
				for (int colIndex = 0; colIndex < columns.Length; colIndex++)
				{
					IColumn column = columns[colIndex];

					try
					{
						CellType cellType = column.GetType(rowIndex);
						TypeTag columnType = metadata[column.Name].Type;
						// Three paths: a number into a non-Text column is converted to that type,
						// any cell into a Text column is rendered as text, and every other case
						// inserts null.
						bool convertionWillTakePlace = cellType == CellType.Number && columnType != TypeTag.Text;

						if (convertionWillTakePlace)
						{
							// try to convert
							switch (columnType)
							{
								case TypeTag.Int:
									// Convert.ToInt32 rounds to the nearest even integer, so 2.5
									// becomes 2 and 3.5 becomes 4, and throws OverflowException
									// outside the Int32 range; the catch below wraps it with the
									// column and row.
									inserter.Add(Convert.ToInt32(column.GetNumber(rowIndex).Value));
									break;
								case TypeTag.Double:
									inserter.Add(Convert.ToDouble(column.GetNumber(rowIndex).Value));
									break;
								case TypeTag.Numeric:
									inserter.Add(Convert.ToDecimal(column.GetNumber(rowIndex).Value));
									break;
								case TypeTag.Date:
									// Date and Timestamp read the number as an OLE Automation
									// date: the whole part counts days and the fraction is the
									// time of day, which the Date conversion drops.
									inserter.Add(_DecimalToDate(column.GetNumber(rowIndex).Value));
									break;
								case TypeTag.Timestamp:
									inserter.Add(_DecimalToDateTime(column.GetNumber(rowIndex).Value));
									break;
							}
							continue;
						}
						else if (columnType == TypeTag.Text)
						{
							// Target column is of type Text, Hyper ignores the source column value type
							switch (cellType)
							{
								case CellType.Text:
									inserter.Add(column.GetText(rowIndex));
									break;
								case CellType.Number:
									// Invariant culture keeps the decimal point, so 1.5 is written
									// as "1.5" whatever the machine's locale.
									inserter.Add(Convert.ToString(column.GetNumber(rowIndex).Value, System.Globalization.CultureInfo.InvariantCulture));
									break;
								case CellType.Boolean:
									// bool.ToString gives "True" or "False".
									inserter.Add(column.GetBoolean(rowIndex).Value.ToString());
									break;
								case CellType.Error:
									inserter.Add(column.GetError(rowIndex));
									break;
								case CellType.Nothing:
									// An empty cell becomes SQL NULL even in a Text column, not an
									// empty string.
									inserter.AddNull();
									break;
								default:
									throw new Exception("Unsupported DSET CellType: " + cellType);
							}
						}
						else
						{
							// Try to add null to any kind of column if it's not possible
							// to insert a proper value and human mind considers it as a valid case.
							// May apply for such source CellType values as Nothing, Text, Error, Boolean.
							inserter.AddNull();
						}
					}
					catch (Exception e)
					{
						// Row numbers are reported from 1, so rowIndex 0 appears as row #1; the
						// original exception is kept as the inner one.
						throw new Exception($"Error occured when adding value in column [{column.Name}] and row #{rowIndex + 1} to a Hyper file.", e);
					}
				}

				// Each row ends after exactly one value or null per metadata column, matching the
				// table definition's column count.
				inserter.EndRow();
			}
		}

		private static Date _DecimalToDate(decimal number)
		{
			DateTime dateTime = _DecimalToDateTime(number);
			return new Date(dateTime.Year, dateTime.Month, dateTime.Day);
		}

		private static DateTime _DecimalToDateTime(decimal number)
		{
			// FromOADate throws ArgumentException for numbers outside the OLE Automation date
			// range.
			return DateTime.FromOADate(Convert.ToDouble(number));
		}
	}
}
