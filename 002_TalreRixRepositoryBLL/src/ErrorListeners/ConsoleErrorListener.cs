/*
 * Two listeners that print errors and log text to the console, ignoring severity and treating Log
 * as a trivial error. The first relies on the base class to turn exceptions into text. The second
 * prints a blank line after each message and filters exceptions itself.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.ErrorListeners
{
	public class ConsoleErrorListener : BaseErrorListener
	{
		#region Methods (2)

		// Public Methods (2) 

		public override void OnAddError(ErrorSeverityType severity, string text)
		{
			Console.WriteLine(text);
		}

		public override void Log(string text)
		{
			this.OnAddError(ErrorSeverityType.Trivial, text);
		}

		#endregion Methods
	}

	public class ConsoleErrorListener2 : BaseErrorListener
	{
		#region Methods (3)

		// Public Methods (3) 

		public override void OnAddError(ErrorSeverityType severity, string text)
		{
			#region C#
			Console.WriteLine(text);
			Console.WriteLine();
			#endregion C#
		}

		public override void OnAddError(ErrorSeverityType severity, Exception exception)
		{
			// SQL errors print only their message, and TargetInvocationException prints nothing.
			// Any other exception gets the full text from ErrorManager.PrepareErrorText.
			if (exception is SqlException)
			{
				Console.WriteLine(exception.Message);
				return;
			}
			if (exception is TargetInvocationException)
			{
				return;
			}
			string text = ErrorManager.PrepareErrorText(exception, string.Empty);
			Console.WriteLine(text);
		}

		public override void Log(string text)
		{
			this.OnAddError(ErrorSeverityType.Trivial, text);
		}

		#endregion Methods
	}
}
