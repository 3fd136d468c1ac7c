using System.IO;
using System.Linq;
using System.Text;
using TordaNix.Data;
using TordaNix.Drivers;

namespace TableauHyper.Tests
{
	/// <summary>
	/// An Error cell's text, for the test files.
	/// </summary>
	public record CellError(string Text);

	/// <summary>
	/// Writes DSET files for the tests. A cell is a decimal, string, bool, CellError or null (Nothing);
	/// a constant column writes its row count and its first cell.
	/// </summary>
	public static class Dset
	{
		public static string Write(string path, params (string Name, object[] Rows, bool Constant)[] columns)
		{
			using (var writer = new BinaryWriter(File.Create(path), Encoding.UTF8))
			{
				writer.Write(Encoding.ASCII.GetBytes("DSET"));
				writer.Write(columns.Length);
				foreach (var (name, rows, constant) in columns)
				{
					writer.Write(name);
					writer.Write((byte)(constant ? 1 : 0));
					if (constant)
					{
						writer.Write(rows.Length);
						WriteCell(writer, rows[0]);
						continue;
					}
					var items = rows.Distinct().ToList();
					writer.Write(items.Count);
					items.ForEach(item => WriteCell(writer, item));
					writer.Write(rows.Length);
					foreach (object row in rows)
						writer.Write(items.IndexOf(row));
				}
			}
			return path;
		}

		public static IDataset Import(string path) => DriverFactory.GetImportDriver().ImportAsync(new ImportConfig(path)).Result.Single();

		private static void WriteCell(BinaryWriter writer, object cell)
		{
			switch (cell)
			{
				case decimal number: writer.Write((byte)0); writer.Write(number); break;
				case string text: writer.Write((byte)1); writer.Write(text); break;
				case bool boolean: writer.Write((byte)2); writer.Write(boolean); break;
				case null: writer.Write((byte)3); break;
				case CellError error: writer.Write((byte)4); writer.Write(error.Text); break;
			}
		}
	}
}
