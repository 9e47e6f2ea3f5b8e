/*
 * Turns an exception into a message for the user plus a flag saying whether an error report should
 * be sent. GetFriendlyMessage dispatches on the exception type. SQL exceptions are matched by
 * error number either to fixed texts or to the server's own messages. Wrapped invocation
 * exceptions are unwrapped and classified again. I/O, security and access exceptions are
 * classified by the low 16 bits of their HRESULT, and KnownException messages pass through with no
 * report. Unmatched cases, and any failure during classification, fall back to the raw message
 * with a report requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Reflection;
using TalreRix.RepositoryBLL.Crypting;
using System.IO;
using System.Security;
using System.Runtime.InteropServices;

namespace TalreRix.RepositoryBLL.Utils
{
	public class ExceptionProcessing
	{
		const long ERROR_FILE_NOT_FOUND = 2L;
		const long ERROR_PATH_NOT_FOUND = 3L;
		const long ERROR_ACCESS_DENIED = 5L;
		const long ERROR_INVALID_DRIVE = 15L;
		const long ERROR_HANDLE_DISK_FULL = 39L;
		const long ERROR_DISK_FULL = 112L;
		const long ERROR_NETWORK_ACCESS_DENIED = 65L;
		const long ERROR_BAD_NET_NAME = 67L;

		/// <summary>
		/// Numbers for which no report is requested when the server's messages are joined at the
		/// end; it is filled once in the static constructor and only read afterwards.
		/// </summary>
		static readonly List<int> _SQL_ErrorCodes;

		static ExceptionProcessing()
		{
			_SQL_ErrorCodes = new List<int>();
			_SQL_ErrorCodes.AddRange(new int[] { -2, -1, 0, 5, 11, 17, 229, 297, 
				3024, 3035, 3036, 3039, 3045, 3101, 3108, 3109, 3110, 3112, 3115, 
				3117, 3118, 3120, 3125, 3127, 3135, 3136, 3141, 3142, 3145, 3147, 
				3154, 3155, 3156, 3161, 3163, 3169, 3179, 3201, 3204 
			});
		}

		public static ExceptionResult GetFriendlyMessage(Exception exception)
		{
			try
			{
				if (exception is SqlException)
				{
					string msg = string.Empty;

					SqlException sqlException = exception as SqlException;
					// This two-error combination is tested first, because the single-error checks
					// below require exactly one error and would never match it.
					if (sqlException.Errors.Count == 2 && sqlException.Errors[0].Number == 4060 && sqlException.Errors[1].Number == 18456)
					{
						msg = "The database is not available at this time.";
					}
					else
					{
						if (sqlException.Errors.Count == 1)
							if (sqlException.Errors[0].Number == 233 || sqlException.Errors[0].Number == 18456)
							{
								msg = "Unable connect to server. " + exception.Message + " Please ensure that you have a valid login and password.";
								// The goto skips the remaining number checks and jumps to the
								// return of the non-empty message.
								goto __GetMessage;
							}

						if (sqlException.Errors.Count == 1)
							if (sqlException.Errors[0].Number == 121 || sqlException.Errors[0].Number == 2 /* Такая ошибка бывает при обрыве соединения (тестировалась на шлюзе 3G HUAWEI) */)
							{
								msg = string.Format("{0}\n{1}", "The database connection failed. Unable to continue.", exception.Message);
								goto __GetMessage;
							}

						// From here on, only the first error's number or the exception's own
						// Number decides the branch; every branch that sets a message returns it
						// without a report.
						if (sqlException.Errors[0].Number == 17142)
						{
							// The service has been paused. No new logins are allowed
							msg = sqlException.Errors[0].Message;
						}
						else if (sqlException.Errors[0].Number == 53)
						{
							// TCP Provider: The semaphore timeout period has expired
							msg = sqlException.Errors[0].Message;
						}
						else if (sqlException.Errors[0].Number == 916 || sqlException.Errors[0].Number == 3265 || sqlException.Errors[0].Number == 262 || sqlException.Errors[0].Number == 18452 || 
							sqlException.Errors[0].Number == 15025 || sqlException.Errors[0].Number == 15116 || sqlException.Errors[0].Number == 15247 || 
							sqlException.Errors[0].Number == 3013 || sqlException.Errors[0].Number == 942 || sqlException.Errors[0].Number == 3117)
						{
							// нет прав для бэкапа или неверный пароль
							msg = sqlException.Errors[0].Message;
						}
						else if (sqlException.Errors[0].Number == 3201)
						{
							// tape backup error
							msg = sqlException.Errors[0].Message;
						}
						else if (sqlException.Number == 15116)
						{
							msg = "An error occurred when attempting to create new SQL Server login:\r\n" + sqlException.Message;
						}
						else if (sqlException.Errors[0].Number == 3241 || sqlException.Errors[0].Number == 3159 || sqlException.Errors[0].Number == 3142)
						{
							// The media header is not valid. VERIFYONLY - FILE=1
							msg = sqlException.Errors[0].Message;
						}
						else if (sqlException.Number == 1834)
						{
							// 1834 FileStream already used
							foreach (SqlError err in sqlException.Errors)
							{
								// Only errors with this number are collected, each followed by
								// CRLF, so the message keeps a trailing line break.
								if (err.Number == 1834)
									msg += err.Message + "\r\n";
							}
						}
						else
						{
							if (sqlException.Number == 4208)
							{
								// "The statement BACKUP LOG is not allowed while the recovery model is SIMPLE";
								msg = "Transaction log backup is not allowed while the recovery model is Simple.";
							}
							else if (sqlException.Number == 4214)
							{
								msg = "Transaction log backup cannot be performed because there is no current database backup.";
							}
							else
								msg = string.Empty;
						}
					}
				// Any message chosen above is returned with no report; an empty one falls through
				// to the generic join below.
				__GetMessage:
					if (!String.IsNullOrEmpty(msg))
						return new ExceptionResult(msg, false);

					// Every server message is joined with CRLF and the last CRLF is removed, e.g.
					// errors "A" and "B" become "A\r\nB".
					if (sqlException.Errors.Count > 0)
					{
						foreach (SqlError err in sqlException.Errors)
						{
							msg += err.Message + "\r\n";
						}
						msg = msg.Remove(msg.Length - 2, 2);
					}

					// A report is requested only when the exception's Number is absent from the
					// list, e.g. a Number of 11 gives no report.
					bool needSendReport = _SQL_ErrorCodes.Contains(sqlException.Number) == false;
					return new ExceptionResult(msg, needSendReport);
				}
				else if (exception is TargetInvocationException && exception.InnerException != null)
				{
					// An inner exception whose Source starts with this prefix is shown as is with
					// no report; any other inner exception goes through GetFriendlyMessage again.
					if (exception.InnerException.Source.StartsWith("TalreRix.VirtualDeviceInterface", StringComparison.InvariantCultureIgnoreCase))
						return new ExceptionResult(exception.InnerException.Message, false /* no need send report, it is error of the user (network errors)*/);
					else
						return GetFriendlyMessage(exception.InnerException);
				}
				else if (exception is UnauthorizedAccessException || exception is System.Security.SecurityException || exception is System.IO.IOException)
				{
					int hcode = Marshal.GetHRForException(exception);
					// The HRESULT is added to Data only when the key is missing, so classifying
					// the same exception twice does not add a duplicate key.
					if (!exception.Data.Contains("HRESULT"))
						exception.Data.Add("HRESULT", hcode.ToString());

					// The low 16 bits hold the Win32 error code, e.g. 0x80070005 & 0xFFFF = 5,
					// which matches ERROR_ACCESS_DENIED and so sends no report.
					long code = hcode & 0xFFFF;
					bool needSendReport = false;
					switch (code)
					{
						case ERROR_ACCESS_DENIED:
						case ERROR_FILE_NOT_FOUND:
						case ERROR_PATH_NOT_FOUND:
						case ERROR_INVALID_DRIVE:

						case ERROR_HANDLE_DISK_FULL:
						case ERROR_DISK_FULL:

						case ERROR_NETWORK_ACCESS_DENIED:
						case ERROR_BAD_NET_NAME:
							needSendReport = false;
							break;
						// Any code outside the listed file, disk and network cases requests a
						// report.
						default:
							needSendReport = true;
							break;
					}

					return new ExceptionResult(exception.Message, needSendReport);
				}
				else if (exception is KnownException)
				{
					// The one-argument constructor sets no report.
					return new ExceptionResult(exception.Message);
				}
				else if (exception is CryptoAPIException)
				{
					var castedException = (CryptoAPIException)exception;
					// Only this error code gets a custom text; any other CryptoAPIException code
					// falls through to the generic result below.
					if (castedException.ErrorCode == 0x80090005)	// bad data
						return new ExceptionResult("Incorrect passphrase specified.");
				}
			}
			catch
			{
			}

			// Reached for unmatched exception types, for unmatched crypto codes, and whenever
			// classification throws, because the empty catch swallows the failure.
			return new ExceptionResult(exception.Message, true);
		}
	}

	/// <summary>
	/// Immutable pair of the text to show and whether a report should be sent.
	/// </summary>
	public class ExceptionResult
	{
		public readonly string Message;
		public readonly bool NeedSendReport;

		public ExceptionResult(string message)
			: this(message, false)
		{
		}

		public ExceptionResult(string message, bool needSendReport)
		{
			NeedSendReport = needSendReport;
			Message = message;
		}


	}

	/// <summary>
	/// Its message is meant for display; subclasses can override GetMessageForSystemLog to log a
	/// different text, while the base returns Message unchanged.
	/// </summary>
	public class KnownException : Exception
	{
		public KnownException(string message)
			: base(message)
		{

		}

		public virtual string GetMessageForSystemLog()
		{
			return this.Message;
		}
	}

	/// <summary>
	/// Исключение - то что творится с правами на доступ к Sdf - БД для сервиса
	/// </summary>
	public class SdfAccessDeniedException : KnownException
	{
		/// <summary>
		/// The file name is kept so the log variant of the message can be built later, because the
		/// base message omits it.
		/// </summary>
		public readonly string Filename;

		public SdfAccessDeniedException(string filename)
			: base(GetMsg(filename, false))
		{
			Filename = filename;
		}

		public override string GetMessageForSystemLog()
		{
			return GetMsg(Filename, true);
		}

		/// <summary>
		/// With forAppLog false, the service name is inserted into the sentence and the file name
		/// is left out; with true, the name is dropped and the file path is appended on a new line.
		/// </summary>
		private static string GetMsg(string filename, bool forAppLog)
		{
			var msg = String.Format("The {0}service has insufficient rights to access the configuration database file.",
							forAppLog ? "" :
							"GalviRen Backup Agent ");
			if (forAppLog)
				msg += Environment.NewLine + filename;
			return msg;

		}

	}

}
