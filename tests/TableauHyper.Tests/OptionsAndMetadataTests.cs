/*
 * Tests the command-line layer: ParametersParser.Parse, CommandOptionsBase.ResolveCommandOptions,
 * ColumnMetadata.Parse and TableMetadata.ReadFromFile. Each test feeds in a small argument array,
 * option dictionary or XML fragment. It then checks the parsed values, or the exception type and
 * message text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace TableauHyper.Tests
{
	public class OptionsAndMetadataTests
	{
		[Fact]
		public void ParametersParser_ReadsOptions_AndRejectsDuplicatesAndBareArguments()
		{
			// An option followed directly by another option gets a null value. Option names are
			// looked up without regard to case, so options["b"] finds /B.
			var (command, options) = ParametersParser.Parse(new[] { "DsetToHyper", "/A", "/B", "x" });
			Assert.Equal("DsetToHyper", command);
			Assert.Null(options["A"]);
			Assert.Equal("x", options["b"]);

			// /a repeats /A in a different case and still counts as a duplicate. A bare word after
			// an option that already has a value is rejected.
			Assert.Contains("Duplicating option", Assert.Throws<WrongArgumentsException>(() => ParametersParser.Parse(new[] { "C", "/A", "1", "/a" })).Message);
			Assert.Contains("Unexpected argument found: x", Assert.Throws<WrongArgumentsException>(() => ParametersParser.Parse(new[] { "C", "/A", "1", "x" })).Message);
		}

		private static CommandOptionsBase Resolve(params (string Name, string Value)[] extra)
		{
			// Starts from the three required options and lets the extra entries override or add to
			// them, with names matched regardless of case.
			var options = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
			{
				{ "InputFile", "in.dset" }, { "OutputFile", "/abs/out.hyper" }, { "MetadataFile", "meta.xml" },
			};
			foreach (var (name, value) in extra)
				options[name] = value;
			return CommandOptionsBase.ResolveCommandOptions("DsetToHyper", options, "base");
		}

		[Fact]
		public void CommandOptions_RequireOptions_JoinRelativePaths_AndCheckParentProcessId()
		{
			var options = (DsetToHyperCommandOptions)Resolve();
			// A relative path is joined to the base folder, while a rooted one such as
			// /abs/out.hyper is kept. LogsDir and ParentProcessId default to null and 0.
			Assert.Equal(Path.Combine("base", "in.dset"), options.InputFile);
			Assert.Equal("/abs/out.hyper", options.OutputFile);
			Assert.Null(options.LogsDir);
			Assert.Equal(0, options.ParentProcessId);

			Assert.EndsWith("/MetadataFile option value is missing", Assert.Throws<WrongArgumentsException>(() => Resolve(("MetadataFile", " "))).Message);
			var missing = new Dictionary<string, string> { { "InputFile", "a" }, { "OutputFile", "b" } };
			// The command name also matches regardless of case. A blank value and an absent option
			// give different messages.
			Assert.EndsWith("/MetadataFile option is missing", Assert.Throws<WrongArgumentsException>(() => CommandOptionsBase.ResolveCommandOptions("dsettohyper", missing, "base")).Message);
			Assert.Contains("not a proper process number: abc", Assert.Throws<WrongArgumentsException>(() => Resolve(("ParentProcessId", "abc"))).Message);
			Assert.Contains("should be a positive number", Assert.Throws<WrongArgumentsException>(() => Resolve(("ParentProcessId", "0"))).Message);
		}

		private static ColumnMetadata Column(string type, string precision = null, string scale = null) => ColumnMetadata.Parse(XElement.Parse(
			$"<Column><Name>C</Name><Type>{type}</Type><Precision>{precision}</Precision><Scale>{scale}</Scale></Column>"));

		[Fact]
		public void ColumnMetadata_ChecksTypePrecisionAndScale()
		{
			var numeric = Column("Numeric", "18", "17");
			Assert.Equal((18u, 17u), (numeric.Precision, numeric.Scale));

			// Rejected: precision 19 where 18 passes, scale equal to precision, and Numeric with
			// no precision or scale.
			Assert.Throws<ArgumentException>(() => Column("Numeric", "19", "0"));
			Assert.Throws<ArgumentException>(() => Column("Numeric", "10", "10"));
			Assert.Throws<ArgumentException>(() => Column("Numeric"));
			Assert.Contains("non-Numeric column C", Assert.Throws<ArgumentException>(() => Column("Text", "10")).Message);
			Assert.Contains("Unsupported column type Bool", Assert.Throws<Exception>(() => Column("Bool")).Message);
			// Type names are case-sensitive: int is rejected although Int is valid.
			Assert.Contains("Unsupported column type int", Assert.Throws<Exception>(() => Column("int")).Message);
		}

		[Fact]
		public void TableMetadata_DefaultsSchemaAndName_AndRejectsRepeatedColumn()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "<Table><Column><Name>A</Name><Type>Int</Type></Column></Table>");
			TableMetadata metadata = TableMetadata.ReadFromFile(path, CancellationToken.None);
			// Without Schema and Name attributes, both default to Extract. Columns are found by
			// name through the metadata indexer.
			Assert.Equal(("Extract", "Extract"), (metadata.Schema, metadata.Name));
			Assert.Equal(Tableau.HyperAPI.TypeTag.Int, metadata["A"].Type);

			File.WriteAllText(path, "<Table><Column><Name>A</Name><Type>Int</Type></Column><Column><Name>A</Name><Type>Text</Type></Column></Table>");
			Assert.StartsWith("Can't read metadata from file.", Assert.Throws<Exception>(() => TableMetadata.ReadFromFile(path, CancellationToken.None)).Message);
		}
	}
}
