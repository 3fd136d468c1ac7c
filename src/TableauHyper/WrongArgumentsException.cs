/*
 * Signals bad input; its message always starts with "Wrong arguments. ".
 */
using System;

namespace TableauHyper
{
	public class WrongArgumentsException : Exception
	{
		public WrongArgumentsException(string message) : base("Wrong arguments. " + message)
		{
		}
	}
}
