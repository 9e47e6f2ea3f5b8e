/*
 * Records log text in an in-memory buffer and collects reported exceptions in the public
 * Exceptions list. Each log call can be skipped by prefix, stamped with the local time and
 * announced through LogChanged. Exceptions are sorted by exact type: ignored ones are dropped,
 * normal ones are logged by message only, and the rest are stored and logged in full. Reset
 * empties only the log buffer and Clear empties only the exception list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.ErrorListeners
{
	public class FlatSpyListener : BaseErrorListener
	{
		#region Fields (7)
		public event EventHandler LogChanged;

		private readonly StringBuilder SbLog;
		public readonly bool IncludeDate;
		public readonly List<Exception> Exceptions;

		private readonly string IgnoringTemplate;
		private List<Type> IgnoredExceptions;
		private List<Type> NormalExceptions;

		#endregion Fields

		#region Constructors (2)

		public FlatSpyListener(bool includeDate, string ignoringTemplate)
		{
			this.IncludeDate = includeDate;
			this.IgnoringTemplate = ignoringTemplate;
			Exceptions = new List<Exception>();
			SbLog = new StringBuilder();
		}

		public FlatSpyListener()
			: this(true, string.Empty) { }

		#endregion Constructors

		#region Methods (11)

		// Public Methods (11) 

		public void AddIgnoredExceptionType(Type type)
		{
			if (this.IgnoredExceptions == null)
			{
				IgnoredExceptions = new List<Type>();
			}
			IgnoredExceptions.Add(type);
		}

		public void AddNormalExceptionType(Type type)
		{
			if (this.NormalExceptions == null)
			{
				NormalExceptions = new List<Type>();
			}
			NormalExceptions.Add(type);
		}

		public void Clear()
		{
			Exceptions.Clear();
		}

		public bool EndsWith(string test)
		{
			// Pairs with GoBack to remove a known ending from the log. A test string longer than
			// the log cannot match.
			if (SbLog.Length < test.Length)
			{
				return false;
			}
			string s = this.SbLog.ToString(SbLog.Length - test.Length, test.Length);
			return s.Equals(test);
		}

		public void GoBack(int length)
		{
			// Shortening by more than the current length throws, because StringBuilder.Length
			// cannot go negative.
			SbLog.Length -= length;
		}

		public string GetLog()
		{
			return SbLog.ToString();
		}

		public override void Log(string text)
		{
			LogWithNoReturn(text + Environment.NewLine);
		}

		public void LogWithNoReturn(string text)
		{
			// Only the start of the text is compared, and an empty template turns filtering off.
			if (!string.IsNullOrEmpty(IgnoringTemplate)
				&& text.StartsWith(IgnoringTemplate))
			{
				return;
			}
			if (IncludeDate)
			{
				// The stamp is added once per call, so lines inside a multi-line text get no stamp
				// of their own.
				SbLog.AppendFormat("{0}: {1}", DateTime.Now.ToString(@"yyyy\/MM\/dd HH:mm"), text);
			}
			else
			{
				SbLog.Append(text);
			}
			if (LogChanged != null)
			{
				LogChanged(this, EventArgs.Empty);
			}

		}

		public override void OnAddError(ErrorSeverityType severity, Exception exception)
		{
			if (IgnoredExceptions != null)
			{
				foreach (var t in IgnoredExceptions)
				{
					// Types match only exactly, so subclasses of a listed type are not ignored.
					if (t == exception.GetType())
					{
						return;
					}
				}
			}
			if (this.NormalExceptions != null)
			{
				foreach (var t in NormalExceptions)
				{
					if (t == exception.GetType())
					{
						this.Log(exception.Message);
						return;
					}
				}
			}
			// The inner exception is stored, but the logged text is still built from the outer
			// exception.
			if (exception is System.Reflection.TargetInvocationException
				&& exception.InnerException != null)
			{
				this.Exceptions.Add(exception.InnerException);
			}
			else
			{
				this.Exceptions.Add(exception);
			}
			string text = ErrorManager.PrepareErrorText(exception, string.Empty);
			this.Log(text);
		}

		public override void OnAddError(ErrorSeverityType severity, string text)
		{
			// Plain error text is wrapped in an exception so that text errors also appear in
			// Exceptions.
			this.Exceptions.Add(new TalreRixInternalException(text));
			this.Log(text);
		}

		public void Reset()
		{
			SbLog.Length = 0;
		}
		#endregion Methods
	}
}
