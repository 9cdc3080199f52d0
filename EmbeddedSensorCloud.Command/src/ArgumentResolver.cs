/*
 * Splits a command line on spaces outside single or double quotes; a quote of one kind inside the
 * other kind stays literal.
 */
using System;

namespace EmbeddedSensorCloud.Command
{
	class ArgumentResolver
	{
		public static string[] SplitArguments(string commandLine)
		{
			char[] parmChars = commandLine.ToCharArray();
			bool inSingleQuote = false;
			bool inDoubleQuote = false;
			for (int index = 0; index < parmChars.Length; index++)
			{
				if (parmChars[index] == '"' && !inSingleQuote)
				{
					inDoubleQuote = !inDoubleQuote;
					parmChars[index] = '\n';
				}
				if (parmChars[index] == '\'' && !inDoubleQuote)
				{
					inSingleQuote = !inSingleQuote;
					parmChars[index] = '\n';
				}
				if (!inSingleQuote && !inDoubleQuote && parmChars[index] == ' ')
					parmChars[index] = '\n';
			}
			// Quotes and unquoted spaces became newlines, so "go 'a b' c" splits into go, a b, c.
			return (new string(parmChars)).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
