/*
 * Routes the plain IErrorListener calls to severity-aware overloads with Unknown severity, and
 * turns exceptions into text for the abstract text overload.
 */
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.Interfaces
{
	public abstract class BaseErrorListener : IErrorListener
	{
		#region IErrorListener Members

		void IErrorListener.OnAddError(System.Exception exception)
		{
			OnAddError(ErrorSeverityType.Unknown, exception);
		}

		void IErrorListener.OnAddError(string text)
		{
			OnAddError(ErrorSeverityType.Unknown, text);
		}

		public virtual void OnAddError(ErrorSeverityType severity, System.Exception exception)
		{

			var result=ExceptionProcessing.GetFriendlyMessage(exception);
			string text;
			// Exceptions flagged as needing a report get the full prepared error text; all others
			// get only the friendly message.
			if(result.NeedSendReport)
			{
				text = ErrorManager.PrepareErrorText(exception, string.Empty);
			}
			else
			{
				text = result.Message;
			}

			OnAddError(severity, text);
		}

		#endregion

		public abstract void OnAddError(ErrorSeverityType severity, string text);
		public abstract void Log(string text);
	}
}
