/*
 * Runs the DSET-to-Hyper conversion. DsetToHyperCommandOptions reads four paths and resolves
 * relative ones against the base path. Before any reading starts, Execute checks that the input,
 * metadata file and log directory exist and that the output does not. It then reads the table
 * metadata, imports the DSET file through the import driver and hands the dataset to HyperWriter,
 * passing the same cancellation token to each stage.
 */
using TordaNix.Data;
using TordaNix.Drivers;
using System.IO;
using System.Threading;

namespace TableauHyper
{
	public class DsetToHyperCommandOptions : CommandOptionsBase
	{
		public readonly string InputFile;
		public readonly string OutputFile;
		public readonly string MetadataFile;
		public readonly string LogsDir;

		public DsetToHyperCommandOptions(System.Collections.Generic.Dictionary<string, string> options, string basePath) : base(options)
		{
			this.InputFile = GetPathOption(options, "InputFile", basePath, isRequired: true);
			this.OutputFile = GetPathOption(options, "OutputFile", basePath, isRequired: true);
			this.MetadataFile = GetPathOption(options, "MetadataFile", basePath, isRequired: true);
			// LogsDir is optional and stays null when absent, which HyperWriter takes to mean the
			// running assembly's own directory.
			this.LogsDir = GetPathOption(options, "LogsDir", basePath, isRequired: false);
		}
	}

	public static class DsetToHyperCommand
	{
		public static void Execute(DsetToHyperCommandOptions options, CancellationToken cancellationToken)
		{
			// Check the files access
			if (!File.Exists(options.InputFile))
			{
				throw new WrongArgumentsException("Input DSET file not exists");
			}

			// Refusing an existing output keeps it from being overwritten; HyperWriter repeats
			// this check.
			if (File.Exists(options.OutputFile))
			{
				throw new WrongArgumentsException("Output Hyper file already exists");
			}

			if (!File.Exists(options.MetadataFile))
			{
				throw new WrongArgumentsException("Metadata file not exists");
			}

			if (options.LogsDir != null && !Directory.Exists(options.LogsDir))
			{
				throw new WrongArgumentsException("Logs directory not exists");
			}

			// Reading
			TableMetadata metadata = TableMetadata.ReadFromFile(options.MetadataFile, cancellationToken);

			// Only the first dataset the import returns is written; any further ones are ignored.
			IDataset[] datasets = _ReadDsetFile(options.InputFile, cancellationToken);

			// Writing
			HyperWriter.WriteToFile(options.OutputFile, datasets[0], metadata, options.LogsDir, cancellationToken);
		}

		private static IDataset[] _ReadDsetFile (string filePath, CancellationToken cancellationToken)
		{
			// Read DSET file
			ImportConfig importConfig = new ImportConfig (filePath, cancellationToken);
			// Blocks until the import finishes; a failure, a cancellation among them, surfaces
			// unwrapped, not in an AggregateException.
			return DriverFactory.GetImportDriver ().ImportAsync (importConfig).GetAwaiter ().GetResult ();
		}
	}
}
