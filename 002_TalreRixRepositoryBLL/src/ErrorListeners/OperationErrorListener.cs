/*
 * Accumulates error messages one per line, drops any message equal (ignoring case) to the one
 * recorded just before it, and discards Log output.
 */
using System;
using System.Text;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.ErrorListeners
{
	public class OperationErrorListener : BaseErrorListener
	{
		#region Fields (2)

		private StringBuilder _Builder;
		private string _LastError;

		#endregion Fields

		#region Constructors (1)

		public OperationErrorListener()
		{
			this._Builder = new StringBuilder();
		}

		#endregion Constructors

		#region Properties (2)

		public bool HasErrors
		{
			get { return this._Builder.Length > 0; }
		}

		public string Error
		{
			get { return this._Builder.ToString(); }
		}

		#endregion Properties

		#region Methods (4)

		// Public Methods (4) 

		public void Clear()
		{
			this._Builder.Length = 0;
			this._LastError = string.Empty;
		}
		public override void OnAddError(ErrorSeverityType severity, string text)
		{
			// Only the previous message is compared, so A, B, A records three lines while A, a
			// records one.
			if (string.Compare(text, this._LastError, true) == 0)
			{
				return;
			}
			this._LastError = text;
			this._Builder.AppendLine(text);
		}

		public override void OnAddError(ErrorSeverityType severity, Exception exception)
		{
			// An exception with an empty message is recorded by its type name instead.
			string message = !string.IsNullOrEmpty(exception.Message)
				? exception.Message
				: exception.GetType().ToString();

			if (string.Compare(message, this._LastError, true) == 0)
			{
				return;
			}
			this._LastError = message;
			this._Builder.AppendLine(message);
		}

		public override void Log(string text) { }

		#endregion Methods
	}
}
