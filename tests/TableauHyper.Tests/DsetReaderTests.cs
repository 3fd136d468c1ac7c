/*
 * Checks ImportDriver against files written by Dset.Write. One test reads back a mixed vocabulary
 * column and a constant column cell by cell. The other expects InvalidDataException for a bad
 * signature and OperationCanceledException for an already-cancelled token.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordaNix.Data;
using TordaNix.Drivers;
using Xunit;

namespace TableauHyper.Tests
{
	public class DsetReaderTests
	{
		/// <summary>
		/// Formats every getter for one row with the invariant culture, so each getter that does
		/// not match the cell's type shows an empty slot. For example, a Text cell "a" gives
		/// "Text:|a||".
		/// </summary>
		private static string Cell(IColumn column, int row) => FormattableString.Invariant(
			$"{column.GetType(row)}:{column.GetNumber(row)}|{column.GetText(row)}|{column.GetBoolean(row)}|{column.GetError(row)}");

		[Fact]
		public async Task ReadsVocabularyAndConstantColumns()
		{
			string path = Dset.Write(Path.GetTempFileName(),
				("Mixed", new object[] { 1.5m, "a", true, null, new CellError("#N/A"), "b", 1.5m, false, -3m, "a" }, false),
				("Fixed", Enumerable.Repeat<object>("x", 10).ToArray(), true));

			IDataset dataset = (await DriverFactory.GetImportDriver().ImportAsync(new ImportConfig(path))).Single();

			Assert.Equal(10, dataset.RowsCount);
			Assert.Equal(new[] { "Mixed", "Fixed" }, dataset.Columns.Select(c => c.Name));
			Assert.Equal(new[]
			{
				"Number:1.5|||", "Text:|a||", "Boolean:||True|", "Nothing:|||", "Error:|||#N/A",
				"Text:|b||", "Number:1.5|||", "Boolean:||False|", "Number:-3|||", "Text:|a||",
			}, Enumerable.Range(0, 10).Select(row => Cell(dataset.Columns[0], row)));
			Assert.All(Enumerable.Range(0, 10), row => Assert.Equal("Text:|x||", Cell(dataset.Columns[1], row)));
		}

		[Fact]
		public async Task ImportFails_ForFileNotDset_AndCancelledToken()
		{
			string notDset = Path.GetTempFileName();
			File.WriteAllText(notDset, "PK not a dataset");
			var error = await Assert.ThrowsAsync<InvalidDataException>(
				() => DriverFactory.GetImportDriver().ImportAsync(new ImportConfig(notDset)));
			Assert.Contains("Not a DSET file", error.Message);
			Assert.Contains(notDset, error.Message);

			string dset = Dset.Write(Path.GetTempFileName(), ("A", new object[] { 1m }, false));
			// The token is cancelled before the import starts, so the check before the first
			// column throws inside the task.
			await Assert.ThrowsAnyAsync<OperationCanceledException>(
				() => DriverFactory.GetImportDriver().ImportAsync(new ImportConfig(dset, new CancellationToken(true))));
		}
	}
}
