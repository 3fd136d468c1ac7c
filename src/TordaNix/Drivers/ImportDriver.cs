/*
 * Parses a binary DSET file on a background task. The file holds a four-byte ASCII signature, an
 * Int32 column count, and then, for each column, a length-prefixed name and a kind byte. A
 * vocabulary column lists its distinct cells once, followed by one Int32 position per row. A
 * constant column stores a row count and a single cell. _ReadCell decodes every cell, and
 * _ReadVocabularyColumn packs the numbers and strings into separate arrays that each
 * VocabularyItem indexes into.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using TordaNix.Data;

namespace TordaNix.Drivers
{
	/// <summary>
	/// Reads a DSET file into one dataset holding its columns in file order.
	/// </summary>
	internal class ImportDriver : IImportDriver
	{
		private const byte VOCABULARY_COLUMN = 0;
		private const byte CONSTANT_COLUMN = 1;

		public Task<IDataset[]> ImportAsync(ImportConfig config)
		{
			// Runs on the thread pool; a failure surfaces through the returned task.
			return Task.Run(() => new IDataset[] { _ReadFile(config) });
		}

		private static IDataset _ReadFile(ImportConfig config)
		{
			// The UTF8 encoding matters because ReadString reads a 7-bit-encoded length and then
			// that many UTF-8 bytes. Disposing the reader closes the file stream, including on an
			// exception.
			using (BinaryReader reader = new BinaryReader(File.OpenRead(config.FileName), Encoding.UTF8))
			{
				if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "DSET")
					throw new InvalidDataException("Not a DSET file: " + config.FileName);

				IColumn[] columns = new IColumn[reader.ReadInt32()];
				for (int i = 0; i < columns.Length; i++)
				{
					// Cancellation is checked once per column, so one large column is read in full
					// before the token is seen again.
					config.Token.ThrowIfCancellationRequested();

					string name = reader.ReadString();
					byte kind = reader.ReadByte();
					if (kind == VOCABULARY_COLUMN)
					{
						columns[i] = _ReadVocabularyColumn(reader, name);
					}
					else if (kind == CONSTANT_COLUMN)
					{
						int rowCount = reader.ReadInt32();
						(CellType type, object value) = _ReadCell(reader);
						columns[i] = new ConstantColumn(rowCount, value, type, name);
					}
					else
					{
						throw new InvalidDataException("Unknown DSET column kind: " + kind);
					}
				}

				return new Dataset(columns);
			}
		}

		private static VocabularyColumn _ReadVocabularyColumn(BinaryReader reader, string name)
		{
			List<string> strings = new List<string>();
			List<decimal> decimals = new List<decimal>();
			VocabularyItem[] items = new VocabularyItem[reader.ReadInt32()];
			for (int i = 0; i < items.Length; i++)
			{
				(CellType type, object value) = _ReadCell(reader);
				// Each item records an index into the list for its kind. For example, the cells
				// 1.5, "a", Error "#N/A" and 2 give Number→0, Text→0, Error→1 and Number→1,
				// because Text and Error share the strings list.
				switch (type)
				{
					case CellType.Number:
						items[i] = new VocabularyItem(type, decimals.Count);
						decimals.Add((decimal)value);
						break;
					case CellType.Text:
					case CellType.Error:
						items[i] = new VocabularyItem(type, strings.Count);
						strings.Add((string)value);
						break;
					case CellType.Boolean:
						// Booleans take no list entry; the index holds 1 for true and 0 for false.
						items[i] = new VocabularyItem(type, (bool)value ? 1 : 0);
						break;
					default:
						items[i] = new VocabularyItem(type, 0);
						break;
				}
			}

			int[] positions = new int[reader.ReadInt32()];
			for (int row = 0; row < positions.Length; row++)
				positions[row] = reader.ReadInt32();

			return new VocabularyColumn(name, new Vocabulary(strings.ToArray(), decimals.ToArray(), items), positions);
		}

		/// <summary>
		/// Reads a cell's type byte and its value, whose runtime type matches the cell type.
		/// </summary>
		private static (CellType, object) _ReadCell(BinaryReader reader)
		{
			byte type = reader.ReadByte();
			switch ((CellType)type)
			{
				case CellType.Number:
					return (CellType.Number, reader.ReadDecimal());
				case CellType.Text:
					return (CellType.Text, reader.ReadString());
				case CellType.Boolean:
					// Any byte other than 1 reads as false.
					return (CellType.Boolean, reader.ReadByte() == 1);
				case CellType.Nothing:
					return (CellType.Nothing, Nothing.Instance);
				case CellType.Error:
					return (CellType.Error, reader.ReadString());
				default:
					throw new InvalidDataException("Unknown DSET cell type: " + type);
			}
		}
	}
}
