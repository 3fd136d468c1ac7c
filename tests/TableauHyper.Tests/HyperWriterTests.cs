/*
 * Drives HyperWriter.WriteToFile with datasets imported from DSET files and metadata XML written
 * to a temporary folder, then reads the resulting file as text. The tests cover converting cells
 * to each column type and failures that must leave no output file. They also cover
 * DsetToHyperCommand's checks for missing or existing paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TordaNix.Data;
using Xunit;

namespace TableauHyper.Tests
{
	public class HyperWriterTests
	{
		/// <summary>
		/// xUnit creates a new instance per test, so each test gets its own folder. That folder
		/// also serves as the log folder passed to WriteToFile.
		/// </summary>
		private readonly string _folder = Directory.CreateTempSubdirectory("hyperwriter").FullName;

		private string Path(string name) => System.IO.Path.Combine(this._folder, name);

		private TableMetadata Metadata(string columnsXml)
		{
			File.WriteAllText(this.Path("meta.xml"), $"<Table>{columnsXml}</Table>");
			return TableMetadata.ReadFromFile(this.Path("meta.xml"), CancellationToken.None);
		}

		private string Write(IDataset dataset, string columnsXml)
		{
			HyperWriter.WriteToFile(this.Path("out.hyper"), dataset, this.Metadata(columnsXml), this._folder, CancellationToken.None);
			return File.ReadAllText(this.Path("out.hyper"));
		}

		[Fact]
		public void ConvertsCellsToColumnTypes()
		{
			IDataset dataset = Dset.Import(Dset.Write(this.Path("in.dset"),
				("Count", new object[] { 2.5m, 3.5m, "x" }, false),
				("Extra", new object[] { 1m, 1m, 1m }, true),
				("Day", new object[] { 45292m, 45293.75m, null }, false),
				("At", new object[] { 45292.5m, 45292.5m, 45292.5m }, true),
				("Label", new object[] { 1.5m, true, new CellError("#N/A") }, false)));

			string output = this.Write(dataset, "<Column><Name>Count</Name><Type>Int</Type></Column><Column><Name>Day</Name><Type>Date</Type></Column>" +
				"<Column><Name>At</Name><Type>Timestamp</Type></Column><Column><Name>Label</Name><Type>Text</Type></Column>");

			// Extra is absent from the metadata and is left out of the table. Int rounds half to
			// even (2.5→2, 3.5→4), and "x" becomes NULL. Day numbers 45292 and 45293.75 become
			// 2024-01-01 and 2024-01-02. Text keeps 1.5, True and the error text #N/A.
			Assert.Equal(
				"CREATE TABLE \"Extract\".\"Extract\" (\"Count\" INTEGER, \"Day\" DATE, \"At\" TIMESTAMP, \"Label\" TEXT)\n" +
				"2\t2024-01-01\t2024-01-01 12:00:00\t1.5\n" +
				"4\t2024-01-02\t2024-01-01 12:00:00\tTrue\n" +
				"NULL\tNULL\t2024-01-01 12:00:00\t#N/A\n", output.Replace(Environment.NewLine, "\n"));
		}

		[Fact]
		public void FailsForNumberOutOfIntRange_AndForMetadataColumnMissingFromDataset()
		{
			IDataset dataset = Dset.Import(Dset.Write(this.Path("in.dset"), ("Count", new object[] { 1m, 1e10m }, false)));

			// 1e10 exceeds the Int32 range, so row 2 fails. The expected message names the column
			// and the one-based row and wraps the OverflowException, and no out.hyper remains.
			var error = Assert.Throws<Exception>(() => this.Write(dataset, "<Column><Name>Count</Name><Type>Int</Type></Column>"));
			Assert.Contains("column [Count] and row #2", error.Message);
			Assert.IsType<OverflowException>(error.InnerException);
			Assert.False(File.Exists(this.Path("out.hyper")));

			// Deleting the log first shows that a metadata column missing from the dataset is
			// rejected before hyperd.log would be written.
			File.Delete(this.Path("hyperd.log"));
			error = Assert.Throws<Exception>(() => this.Write(dataset, "<Column><Name>Count</Name><Type>Int</Type></Column><Column><Name>Gone</Name><Type>Text</Type></Column>"));
			Assert.Contains("[Gone]", error.Message);
			Assert.False(File.Exists(this.Path("out.hyper")));
			Assert.False(File.Exists(this.Path("hyperd.log")));
		}

		[Fact]
		public void Command_ChecksInputOutputAndLogsFolder()
		{
			File.WriteAllText(this.Path("in.dset"), "");
			File.WriteAllText(this.Path("meta.xml"), "");
			DsetToHyperCommandOptions Options(string input, string output, string logs) => new DsetToHyperCommandOptions(new Dictionary<string, string>
			{
				{ "InputFile", input }, { "OutputFile", output }, { "MetadataFile", "meta.xml" }, { "LogsDir", logs },
			}, this._folder);
			void Execute(DsetToHyperCommandOptions options) => DsetToHyperCommand.Execute(options, CancellationToken.None);

			Assert.EndsWith("Input DSET file not exists", Assert.Throws<WrongArgumentsException>(() => Execute(Options("none.dset", "out.hyper", null))).Message);
			// meta.xml already exists, so passing it as the output path triggers the existing-file
			// check.
			Assert.EndsWith("Output Hyper file already exists", Assert.Throws<WrongArgumentsException>(() => Execute(Options("in.dset", "meta.xml", null))).Message);
			Assert.EndsWith("Logs directory not exists", Assert.Throws<WrongArgumentsException>(() => Execute(Options("in.dset", "out.hyper", "none"))).Message);
		}
	}
}
