/*
 * Collects errors and log messages, with or without an ErrorSeverityType, and hands them on to
 * registered IErrorListener objects. HasErrors reports whether any errors are held, and Clear
 * empties them. Sleep pauses for a given span. DataCollector gives access to an
 * AdditionalDataCollector.
 */
using System;

using TalreRix.RepositoryBLL.ErrorListeners;

namespace TalreRix.RepositoryBLL.Interfaces
{
	public interface IErrorManager
	{
		AdditionalDataCollector DataCollector
		{ get; }

		bool HasErrors
		{ get; }

		void AddError(ErrorSeverityType severity, Exception exception);
		void AddError(Exception exception);
		void AddError(Exception exception, string additionalInfo);
		void AddError(ErrorSeverityType severity, string format, params object[] args);
		void AddError(string format, params object[] args);
		void Log(string format, params object[] args);

		void Clear();

		void Sleep(TimeSpan timeSpan);

		void AddListener(IErrorListener listener);
		void RemoveListener(IErrorListener listener);
	}
}
