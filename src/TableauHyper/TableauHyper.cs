/*
 * Reads a column layout from an XML file into validated metadata, and runs a command-line entry
 * point that hands parsed options to a handler under a cancellation token.
 * TableMetadata.ReadFromFile loads the document, takes the schema and table names from root
 * attributes, and passes each Column element to ColumnMetadata.Parse. Parse checks the type
 * against a fixed set and passes the parsed numbers to the constructor's range checks. Main
 * resolves the options and lets RunWithCancellation tie a parent-process exit and a named event to
 * one token source. It then maps cancellation, argument errors and other failures to exit codes
 * 10, 1 and 2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using TordaNix.Data;
using TordaNix.Drivers;

namespace TableauHyper
{
    public class ColumnMetadata
    {
        /// <summary>
        /// Parse matches against these names with the set's default case-sensitive comparer, so
        /// "int" is rejected here even though the later Enum.Parse ignores case.
        /// </summary>
        private static readonly HashSet<string> _AllowedTypes = new HashSet<string> { "Int", "Numeric", "Double", "Date", "Timestamp", "Text" };

        public readonly string Name;
        public readonly Tableau.HyperAPI.TypeTag Type;
        public readonly uint Precision;
        public readonly uint Scale;

        /// <summary>
        /// Numeric needs both precision and scale; every other type must have neither. For example,
        /// precision 10 with scale 2 passes, while precision 5 with scale 5 fails. A precision of 0
        /// passes the first check but fails the scale check, because no unsigned scale is below 0.
        /// </summary>
        public ColumnMetadata(string name, Tableau.HyperAPI.TypeTag type, uint? precision, uint? scale)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Column name can't be empty", nameof(name));
            }

            if (type == Tableau.HyperAPI.TypeTag.Numeric)
            {
                if (precision is null || precision > 18)
                {
                    throw new ArgumentException($"Wrong precision specified for the {name} column: {precision}. Allowed values: from 1 to 18.", nameof(precision));
                }

                if (scale is null || scale >= precision)
                {
                    throw new ArgumentException($"Wrong scale specified for the {name} column: {scale}. Allowed values: from 0 to precision-1", nameof(scale));
                }
            }
            else
            {
                if (precision != null || scale != null)
                {
                    throw new ArgumentException("Precision or\\and scale specified for a non-Numeric column " + name);
                }
            }

            Name = name;
            Type = type;
            // For non-Numeric columns both values are null here, so the fields store 0.
            Precision = precision.GetValueOrDefault();
            Scale = scale.GetValueOrDefault();
        }

        public static ColumnMetadata Parse(XElement element)
        {
            // A missing Name element gives a null name, which the constructor rejects once the
            // type check has passed.
            var name = element.Element("Name")?.Value;

            var typeString = element.Element("Type")?.Value;

            // A missing Type element yields null, which the set does not contain, so it lands in
            // this error.
            if (!_AllowedTypes.Contains(typeString))
            {
                var allowedValuesStr = string.Join(", ", _AllowedTypes);
                throw new Exception("Unsupported column type " + typeString + " was specified for the [" + name + "] column. Allowed column types: " + allowedValuesStr);
            }

            var type = (Tableau.HyperAPI.TypeTag)Enum.Parse(typeof(Tableau.HyperAPI.TypeTag), typeString, true);

            var precisionString = element.Element("Precision")?.Value;
            uint? precision = null;
            // A missing or empty Precision element leaves the value null, meaning not given. Text
            // such as "-1" or "abc" fails the unsigned parse and throws.
            if (!string.IsNullOrEmpty(precisionString))
            {
                if (uint.TryParse(precisionString, out var res))
                {
                    precision = res;
                }
                else
                {
                    throw new Exception("Wrong precision value specified for the " + name + " column: " + precisionString);
                }
            }

            var scaleString = element.Element("Scale")?.Value;
            uint? scale = null;
            if (!string.IsNullOrEmpty(scaleString))
            {
                if (uint.TryParse(scaleString, out var res))
                {
                    scale = res;
                }
                else
                {
                    throw new Exception("Wrong scale value specified for the " + name + " column: " + scaleString);
                }
            }

            return new ColumnMetadata(name, type, precision, scale);
        }
    }

    /// <summary>
    /// Keys are column names compared case-sensitively. A repeated name makes Add throw, and
    /// ReadFromFile wraps that error.
    /// </summary>
    public class TableMetadata : Dictionary<string, ColumnMetadata>
    {
        private const string DEFAULT_SCHEMA_NAME = "Extract";
        private const string DEFAULT_TABLE_NAME = "Extract";

        public string Schema { get; private set; }

        public string Name { get; private set; }

        public static TableMetadata ReadFromFile(string xmlFilePath, CancellationToken cancellationToken)
        {
            try
            {
                XDocument document = XDocument.Load(xmlFilePath);
                var result = new TableMetadata();
                // When the root lacks a Schema or Name attribute, the matching default constant is
                // used instead.
                result.Schema = document.Root.Attribute("Schema")?.Value ?? DEFAULT_SCHEMA_NAME;
                result.Name = document.Root.Attribute("Name")?.Value ?? DEFAULT_TABLE_NAME;
                // Descendants finds Column elements at any depth in document order, not only
                // direct children of the root.
                foreach (var columnElement in document.Descendants("Column"))
                {
                    // Checked before each column, so a cancel request stops parsing between
                    // columns.
                    cancellationToken.ThrowIfCancellationRequested();
                    var columnMetadata = ColumnMetadata.Parse(columnElement);
                    result.Add(columnMetadata.Name, columnMetadata);
                }
                return result;
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Only the message is kept, so the inner exception and its stack are lost; a
                // cancellation passes through unwrapped.
                throw new Exception("Can't read metadata from file. " + ex.Message);
            }
        }
    }

    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                var appPath = AppDomain.CurrentDomain.BaseDirectory;
                var (command, parameters) = ParametersParser.Parse(args);
                var commandOptions = CommandOptionsBase.ResolveCommandOptions(command, parameters, appPath);
                // The handler runs synchronously inside RunWithCancellation, so any exception it
                // throws reaches the catch blocks below.
                RunWithCancellation(commandOptions.CancellationEventName, commandOptions.ParentProcessId, cancellationToken =>
                {
                    switch (commandOptions)
                    {
                        case DsetToHyperCommandOptions o:
                            DsetToHyperCommand.Execute(o, cancellationToken);
                            break;

                        default:
                            throw new InvalidOperationException("Can't find handler for " + commandOptions.GetType().FullName);
                    }
                });
                return 0;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation ends with code 10, argument errors with the default code 1, and all
                // other failures with code 2.
                return ExitWithError(ex, 10);
            }
            catch (WrongArgumentsException ex)
            {
                return ExitWithError(ex);
            }
            catch (Exception ex)
            {
                return ExitWithError(ex, 2);
            }
        }

        /// <summary>
        /// Builds one token source that is cancelled either when the given parent process exits or
        /// when the named event is signalled. A parent id of 0 or below skips the process watch,
        /// and a null name skips the event.
        /// </summary>
        public static void RunWithCancellation(string cancellationEventName, int parentProcessId, Action<CancellationToken> action)
        {
            using (var cts = new CancellationTokenSource())
            {
                if (parentProcessId > 0)
                {
                    var process = Process.GetProcessById(parentProcessId);
                    process.EnableRaisingEvents = true;
                    process.Exited += (s, a) => cts.Cancel();
                }

                if (cancellationEventName != null)
                {
                    if (!EventWaitHandle.TryOpenExisting(cancellationEventName, out var handle))
                    {
                        throw new WrongArgumentsException("Can't open EventWaitHandle with name: " + cancellationEventName);
                    }

                    // The token passed here only stops the task from starting if it is already
                    // cancelled; it does not interrupt WaitOne.
                    Task.Run(() =>
                    {
                        handle.WaitOne();
                        cts.Cancel();
                    }, cts.Token);
                }

                action(cts.Token);
            }
        }

        public static int ExitWithError(string errorMessage, int exitCode = 1)
        {
            Console.Error.WriteLine(errorMessage);
            return exitCode;
        }

        /// <summary>
        /// Writes the message of each exception in the inner chain, outermost first. An error
        /// rethrown by ReadFromFile prints a single line because it carries no inner exception.
        /// </summary>
        public static int ExitWithError(Exception ex, int exitCode = 1)
        {
            while (ex != null)
            {
                Console.Error.WriteLine(ex.Message);
                ex = ex.InnerException;
            }
            return exitCode;
        }
    }
}
