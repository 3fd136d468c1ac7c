/*
 * Runs the built TableauHyper.dll as a child process through dotnet and checks its exit code,
 * standard error and output file. Paths are passed relative to AppContext.BaseDirectory, the
 * folder the program is copied to. One test calls Program.RunWithCancellation directly with a real
 * parent process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TableauHyper.Tests
{
	public class ProgramTests
	{
		private readonly string _folder = Directory.CreateTempSubdirectory("tableauhyper").FullName;

		/// <summary>
		/// Runs the built program, copied beside the tests, with paths relative to its folder.
		/// </summary>
		internal static (int ExitCode, string Errors) Run(params string[] args)
		{
			// DOTNET_HOST_PATH names the dotnet executable running the tests when it is set;
			// otherwise dotnet is looked up on the PATH.
			var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardError = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TableauHyper.dll"));
			foreach (string arg in args)
				start.ArgumentList.Add(arg);
			using (Process process = Process.Start(start))
			{
				// Standard error is read to the end before WaitForExit, so a full pipe cannot
				// stall the child while the test waits on it.
				string errors = process.StandardError.ReadToEnd();
				process.WaitForExit();
				return (process.ExitCode, errors);
			}
		}

		private string Relative(string name, string content = null)
		{
			string path = Path.Combine(this._folder, name);
			if (content != null)
				File.WriteAllText(path, content);
			return Path.GetRelativePath(AppContext.BaseDirectory, path);
		}

		private (int ExitCode, string Errors) Convert(string metadataXml) => Run("DsetToHyper",
			"/InputFile", this.Relative("in.dset"), "/OutputFile", this.Relative("out.hyper"), "/MetadataFile", this.Relative("meta.xml", metadataXml),
			"/LogsDir", this.Relative(""));

		private void WriteDset() => Dset.Write(Path.Combine(this._folder, "in.dset"),
			("Name", new object[] { "Alice", "Bob" }, false),
			("Amount", new object[] { 12.5m, 3m }, false));

		[Fact]
		public void ConvertsDsetToHyper_InMetadataSchemaAndColumnOrder()
		{
			this.WriteDset();
			var (exitCode, errors) = this.Convert("<Table Schema=\"Sales\" Name=\"Orders\"><Column><Name>Amount</Name><Type>Double</Type></Column><Column><Name>Name</Name><Type>Text</Type></Column></Table>");

			// The table follows the metadata's schema, name and column order rather than the DSET
			// order. The amounts 12.5 and 3 appear in invariant format.
			Assert.True(exitCode == 0, errors);
			Assert.Equal(new[] { "CREATE TABLE \"Sales\".\"Orders\" (\"Amount\" DOUBLE PRECISION, \"Name\" TEXT)", "12.5\tAlice", "3\tBob" },
				File.ReadAllLines(Path.Combine(this._folder, "out.hyper")));
		}

		[Fact]
		public void ExitsWith1ForWrongArgument_And2ForTypeNotAllowed()
		{
			var (exitCode, errors) = Run("DsetToHyper", "InputFile");
			Assert.Equal(1, exitCode);
			Assert.StartsWith("Wrong arguments.", errors);

			this.WriteDset();
			(exitCode, errors) = this.Convert("<Table><Column><Name>Name</Name><Type>Varchar</Type></Column></Table>");
			// Exit code 2 marks the unsupported type found in the metadata, and 1 marks the
			// malformed command line. The type error leaves no out.hyper behind.
			Assert.Equal(2, exitCode);
			Assert.Contains("Unsupported column type Varchar", errors);
			Assert.False(File.Exists(Path.Combine(this._folder, "out.hyper")));
		}

		[Fact]
		public void RunWithCancellation_CancelsWhenParentProcessEnds()
		{
			using (Process parent = Process.Start("sleep", "60"))
			{
				bool cancelled = false;
				// The callback kills the parent process and then waits up to ten seconds for the
				// token's handle to be signalled. cancelled stays false if no cancellation arrives
				// in time.
				Program.RunWithCancellation(null, parent.Id, token =>
				{
					parent.Kill();
					cancelled = token.WaitHandle.WaitOne(TimeSpan.FromSeconds(10));
				});
				Assert.True(cancelled);
			}
		}
	}
}
