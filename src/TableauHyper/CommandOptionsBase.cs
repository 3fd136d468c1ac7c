/*
 * Turns parsed command-line options into typed option objects. ResolveCommandOptions picks the
 * options class from the command name, and that class's constructor chains to this base one, which
 * reads the general options before the command's own. GetStringOption and GetPathOption are the
 * shared readers: they apply the required-or-default rule and resolve relative paths against a
 * base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TableauHyper
{
	public abstract class CommandOptionsBase
	{
		// General options
		public int ParentProcessId { get; private set; }
		public string CancellationEventName { get; private set; }

		/// <summary>
		/// Only "dsettohyper" is accepted, in any letter case; any other command throws
		/// WrongArgumentsException.
		/// </summary>
		public static CommandOptionsBase ResolveCommandOptions(string command, Dictionary<string, string> options, string basePath)
		{
			if (command.ToLower() == "dsettohyper")
				return new DsetToHyperCommandOptions(options, basePath);
			else
				throw new WrongArgumentsException("Command \"" + command + "\" is not supported.");
		}

		public CommandOptionsBase(Dictionary<string, string> options)
		{
			if (options.ContainsKey("ParentProcessId"))
			{
				// An option given with no value arrives as null, fails TryParse and lands in the
				// error branch; zero and negative numbers are rejected below.
				if (int.TryParse(options["ParentProcessId"], out var processId))
				{
					if (processId < 1)
						throw new WrongArgumentsException("/ParentProcessId should be a positive number");
					if (processId > int.MaxValue)
						throw new WrongArgumentsException("/ParentProcessId value is too big");
					ParentProcessId = processId;
				}
				else
				{
					throw new WrongArgumentsException("/ParentProcessId value is not a proper process number: " + options["ParentProcessId"]);
				}
			}

			if (options.ContainsKey("CancellationEventName"))
			{
				// A present but null or whitespace value is an error here, unlike GetStringOption,
				// where an optional option falls back to its default.
				if (string.IsNullOrWhiteSpace(options["CancellationEventName"]))
					throw new WrongArgumentsException("/CancellationEventName option value is wrong or missing");
				CancellationEventName = options["CancellationEventName"];
			}
		}

		public static string GetStringOption(Dictionary<string, string> options, string optionName, bool isRequired, string defaultValue = null)
		{
			if (!options.ContainsKey(optionName))
			{
				if (!isRequired)
					return defaultValue;
				else throw new WrongArgumentsException("/" + optionName + " option is missing");
			}

			string value = options[optionName];

			// Present but blank counts the same as absent: an optional option returns
			// defaultValue, a required one throws.
			if (string.IsNullOrWhiteSpace(value))
			{
				if (!isRequired)
					return defaultValue;
				else
					throw new WrongArgumentsException("/" + optionName + " option value is missing");
			}

			return value;
		}

		public static string GetPathOption(Dictionary<string, string> options, string optionName, string basePath, bool isRequired, string defaultValue = null)
		{
			string rawValue = GetStringOption(options, optionName, isRequired, defaultValue);
			// Rooted paths and null pass through unchanged; a relative one is joined to basePath,
			// so "out.hyper" with basePath "C:\work" becomes "C:\work\out.hyper".
			if (rawValue != null && !Path.IsPathRooted(rawValue))
			{
				return Path.Combine(basePath, rawValue);
			}
			return rawValue;
		}
	}
}
