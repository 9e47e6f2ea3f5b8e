/*
 * Text log for the repository code, used as the process-wide Inst, as separate instances, or as an
 * error listener. SetLog opens or reopens an appending StreamWriter on a file derived from a given
 * name. Each Log overload writes only while LogOn is set and a writer exists, and flushes after
 * every entry. Entries whose verbosity is below CurrentVerbosity are skipped. Dispose turns
 * logging off and closes the file, writing an end marker when work intervals are registered.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix
{
    public class TextLogWriter : BaseErrorListener, IDisposable
	{
		#region nested

		public enum Verbosity
		{
			Low = 0,
			Medium,
			High
		}

		#endregion

        #region static fields

        static TextLogWriter Self;

        /// <summary>
        /// The shared instance is built with the private constructor and logs nothing until SetLog
        /// succeeds on it.
        /// </summary>
        public static TextLogWriter Inst
        {
            get
            {
                if (Self == null)
                    Self = new TextLogWriter();
                return Self;
            }
        }

        #endregion

		#region fields

		private StreamWriter _Writer;
		private string _LogFileName;
        bool RegisterWorkInterval;
		#endregion

		#region properties
        public bool LogOn { get; private set; }
        /// <summary>
        /// Defaults to Medium, so Low entries are dropped while Medium and High entries are
        /// written.
        /// </summary>
        public Verbosity CurrentVerbosity = Verbosity.Medium;
		#endregion

		#region constructors

        private TextLogWriter()
        {
        }

		public TextLogWriter(string fileName, bool registerWorkInterval)
		{
			SetLog(fileName, registerWorkInterval);
		}

		

		#endregion

		#region public methods

		/// <summary>
		/// The log file sits in the same directory and is named after the given file without its
		/// extension plus _log.log, so backup.txt becomes backup_log.log. A name with no file part,
		/// such as one ending in a separator, throws ArgumentException. If the log file is the one
		/// already open, compared ignoring case, the current writer is disposed first so the file
		/// can be reopened for appending. A failure while creating the directory or opening the
		/// file leaves the writer null. The return value is always null.
		/// </summary>
		public string SetLog(string filename, bool registerWorkInterval)
		{
            RegisterWorkInterval = registerWorkInterval;
			var directory = Path.GetDirectoryName(filename);
            var shortFileName = Path.GetFileName(filename);
            if (string.IsNullOrEmpty(shortFileName))
                throw new ArgumentException("filename");
			try
			{
				if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
                var newFile = Path.Combine(directory, Path.GetFileNameWithoutExtension(filename) + "_log") + ".log";
                if (string.Compare(newFile, _LogFileName, true) == 0)
                {
                    Dispose();
                }
				_LogFileName = Path.Combine(directory, Path.GetFileNameWithoutExtension(filename) + "_log");
				_LogFileName += ".log";
				_Writer = new StreamWriter(_LogFileName, true);
                if (RegisterWorkInterval)
                {
                    // When work intervals are registered, each opening writes a separator line and
                    // a start timestamp.
                    _Writer.WriteLine("##############################################################################################");
                    _Writer.WriteLine(string.Format("start on {0}", DateTime.Now.ToString("yyyy\\/MM\\/dd HH:mm")));
                }

                LogOn = true;
			}
			catch (Exception)
			{
				_Writer = null;
			}
			return null;
		}

        public void LogFormat(Verbosity verbosity, string format, params object[] objects)
		{
            Log(verbosity, string.Format(format, objects));
		}

        public void Log(Verbosity verbosity, string text)
        {
            if  (!LogOn || _Writer == null || CurrentVerbosity > verbosity)
                return;
            _Writer.Write(DateTime.Now.ToString("yyyy\\/MM\\/dd HH:mm") + " : ");
			_Writer.WriteLine(text);
			_Writer.Flush();
        }

        public override void Log(string text)
		{
            if  (!LogOn || _Writer == null)
				return;
			_Writer.Write(DateTime.Now.ToString("yyyy\\/MM\\/dd HH:mm") + " : ");
			_Writer.WriteLine(text);
			_Writer.Flush();
		}

		/// <summary>
		/// No timestamp is added, so this overload can continue a line begun by another call.
		/// </summary>
		public void Log(string text, bool newLine)
		{
            if (!LogOn || _Writer == null)
				return;
			if (newLine)
				_Writer.WriteLine(text);
			else 
				_Writer.Write(text);
			_Writer.Flush();
		}

        /// <summary>
        /// Writes a dashed separator, then the message, additional info and trace on separate
        /// lines.
        /// </summary>
        public void Log(Verbosity verbosity, string errorMsg, string errorTrace, string additionalInfo)
        {
            if  (!LogOn || _Writer == null || CurrentVerbosity > verbosity)
                return;
            _Writer.WriteLine("----------------------------------------------------------------------------------------------");
            _Writer.Write(DateTime.Now.ToString("yyyy\\/MM\\/dd HH:mm") + " : ");
            _Writer.WriteLine(string.Format("ErrorMessage = {0}", errorMsg));
            _Writer.WriteLine(string.Format("AdditionalInfo = {0}", additionalInfo));
            _Writer.WriteLine(string.Format("ErrorTrace = {0}", errorTrace));

            _Writer.Flush();
        }

		/// <summary>
		/// Error notifications are logged without verbosity filtering.
		/// </summary>
		public override void OnAddError(ErrorSeverityType severity, string text)
		{
			Log(text);
		}

		public void Dispose()
		{
		    LogOn = false;
			if (_Writer != null)
			{
                if (RegisterWorkInterval)
                {
                    _Writer.WriteLine(string.Format("end on {0}", DateTime.Now.ToString("yyyy\\/MM\\/dd HH:mm")));
                }
				_Writer.Close();
                _Writer = null;
			}
		}

		#endregion
	}

	public class DebugTextLogWriter : TextLogWriter
	{
		public DebugTextLogWriter(string fileName)
			: base(fileName, false)
		{
		}

		/// <summary>
		/// Formats the whole exception through ErrorManager.PrepareErrorText before logging it.
		/// </summary>
		public override void OnAddError(ErrorSeverityType severity, Exception exception)
		{

			string text = ErrorManager.PrepareErrorText(exception, string.Empty);
			Log(text);
		}
	}
}
