/*
 * CanExecute accepts a line whose first split token equals Name ignoring case and which fully
 * matches Name plus RequiredArgumentRegex; Execute then drops that token and passes the rest to
 * the subclass's execute. Logged is static, so its handlers hear every command.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace EmbeddedSensorCloud.Command
{
	public abstract class CommandBase
	{
		#region Events
		public delegate void LogEventHandler(string message);

		public static event LogEventHandler Logged;
		#endregion

		#region Properties

		public abstract string Description { get; }

		public abstract string Name { get; }

		public abstract string Syntax { get; }

		public abstract string RequiredArgumentRegex { get; }
		#endregion

		#region Protected Methods

		protected abstract void execute(string[] param);

		protected void RaiseLogged(string message)
		{
			if (Logged != null)
			{
				Logged(message);
			}
		}
		#endregion

		#region Public Methods

		public void Execute(string param)
		{
			string[] args = ArgumentResolver.SplitArguments(param);
			// Needs at least one token, which CanExecute guarantees; the name token is skipped.
			string[] restOfArgs = new string[args.Length - 1];
			for (int index = 1; index < args.Length; index++)
			{
				restOfArgs[index - 1] = args[index];
			}
			execute(restOfArgs);
		}

		public bool CanExecute(string param)
		{
			if (string.IsNullOrWhiteSpace(param))
			{
				return false;
			}

			string[] args = ArgumentResolver.SplitArguments(param);
			if (!args.Any() || !args[0].Equals(Name, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			string regexSpace = string.IsNullOrWhiteSpace(RequiredArgumentRegex) ? "" : " ";
			// Name "get" with "\d+" gives ^get \d+$, matched against the raw line, so "GET 5"
			// passes but "get  5" fails.
			string regex = string.Format("^{0}{1}{2}$", Name, regexSpace, RequiredArgumentRegex);
			var match = Regex.Match(param, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			return match.Success;
		}
		#endregion

		#region Overrides

		public override string ToString()
		{
			return String.Format("   {0}  {1}", Syntax, Description);
		}
		#endregion
	}
}
