/*
 * Splits command-line arguments into a command name and a case-insensitive option map. The first
 * argument is the command; each following argument must be a slash-prefixed option name,
 * optionally followed by one value.
 */
using System;
using System.Collections.Generic;

namespace TableauHyper
{
	public class ParametersParser
	{
		public static (string command, Dictionary<string, string> options) Parse(string[] args)
		{
			string getOptionName(int argIdx)
			{
				if (argIdx >= args.Length)
					return null;
				if (args[argIdx].StartsWith("/"))
					return args[argIdx].Substring(1);
				else
					throw new WrongArgumentsException($"Unexpected argument found: {args[argIdx]}. Option names should be prepended with a slash.");
			}

			string getOptionValue(int argIdx)
			{
				if (argIdx >= args.Length)
					return null;
				// An argument starting with a slash is taken as the next option, so the option
				// before it gets a null value.
				if (!args[argIdx].StartsWith("/"))
					return args[argIdx];
				else
					return null;
			}

			if (args.Length == 0)
			{
				throw new WrongArgumentsException("Command name wasn't provided");
			}

			string command = args[0];
			var options = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			int i = 1;
			while (i < args.Length)
			{
				string optionName = getOptionName(i);
				if (optionName == null)
					break;
				i++;
				// For DsetToHyper /InputFile a.dset /Force, InputFile maps to "a.dset" and Force
				// to null.
				string optionValue = getOptionValue(i);
				if (optionValue != null)
					i++;
				// Names compare ignoring case, so /InputFile and /inputfile together count as a
				// duplicate.
				if(options.ContainsKey(optionName))
					throw new WrongArgumentsException("Duplicating option " + optionName);
				options[optionName] = optionValue;
			}

			return (command, options);
		}
	}
}
