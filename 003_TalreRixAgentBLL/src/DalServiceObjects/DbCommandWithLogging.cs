/*
 * Wraps an IDbCommand and its data readers so that each execution can be written to two optional
 * static loggers. Every IDbCommand member is passed straight to the inner command. ExecuteNonQuery
 * and ExecuteScalar time the call itself, while ExecuteReader returns a DataReaderWithLogging that
 * times the span from the moment the reader is handed out until it is disposed. LogTiming writes
 * the command text with its parameters to LoggerTexts, and a short timing line to LoggerTimes.
 */
using System;
using System.Text;
using System.Data;

using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL.DalServiceObjects
{
	/// <summary>
	/// Plain decorator: it keeps no state of its own apart from the wrapped command, and disposing
	/// it disposes the inner command.
	/// </summary>
	public class DbCommandWithLogging : IDbCommand
	{
		private readonly IDbCommand _BaseCommand;
		public DbCommandWithLogging(IDbCommand baseCommand)
		{
			_BaseCommand = baseCommand;
		}

        /// <summary>
        /// Receives one line per execution: id, hash of the command text, UTC start time and
        /// duration. Null turns this log off.
        /// </summary>
        public static IErrorManager LoggerTimes = null;
        /// <summary>
        /// Receives the full command text and the parameter values. It is also what advances
        /// Counter, so when only LoggerTimes is set, every timing line shows the same id.
        /// </summary>
        public static IErrorManager LoggerTexts = null;
        /// <summary>
        /// Shared by all instances. It is raised before each text log entry, so with LoggerTexts
        /// set the first id written is 2.
        /// </summary>
        public static volatile int Counter = 1;
        
        #region IDbCommand

        public void Cancel()
		{
			_BaseCommand.Cancel(); 
		}

		public string CommandText
		{
			get { return _BaseCommand.CommandText; }
			set { _BaseCommand.CommandText = value; }
		}

		public int CommandTimeout
		{
			get { return _BaseCommand.CommandTimeout; }
			set { _BaseCommand.CommandTimeout = value; }
		}

		public CommandType CommandType
		{
			get { return _BaseCommand.CommandType; }
			set { _BaseCommand.CommandType = value; }
		}

		public IDbConnection Connection
		{
			get { return _BaseCommand.Connection; }
			set { _BaseCommand.Connection = value; }
		}

		public IDbDataParameter CreateParameter()
		{
			return _BaseCommand.CreateParameter(); 
		}

		/// <summary>
		/// Logging comes after a successful return. If the inner call throws, nothing is logged and
		/// the exception is passed on unchanged.
		/// </summary>
		public int ExecuteNonQuery()
		{
			DateTime start = DateTime.UtcNow;
			string commandText = _BaseCommand.CommandText;
			int result = _BaseCommand.ExecuteNonQuery();
			LogTiming(_BaseCommand, start, DateTime.UtcNow); 
			return result;
		}

		/// <summary>
		/// The reader's timing starts when the wrapper is built, after the inner ExecuteReader has
		/// returned. The logged duration therefore covers reading the rows, not running the query.
		/// </summary>
		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new DataReaderWithLogging(_BaseCommand, _BaseCommand.ExecuteReader(behavior));
		}

		public IDataReader ExecuteReader()
		{
			return new DataReaderWithLogging(_BaseCommand, _BaseCommand.ExecuteReader());
		}

		public object ExecuteScalar()
		{
			DateTime start = DateTime.UtcNow;
			string commandText = _BaseCommand.CommandText;
			object result = _BaseCommand.ExecuteScalar();
			LogTiming(_BaseCommand, start, DateTime.UtcNow);
			return result;
		}

		public IDataParameterCollection Parameters
		{
			get { return _BaseCommand.Parameters; }
		}

		public void Prepare()
		{
			_BaseCommand.Prepare();
		}

		public IDbTransaction Transaction
		{
			get { return _BaseCommand.Transaction; }
			set { _BaseCommand.Transaction = value; }
		}

		public UpdateRowSource UpdatedRowSource
		{
			get { return _BaseCommand.UpdatedRowSource; }
			set { _BaseCommand.UpdatedRowSource = value; }
		}
		#endregion

		#region IDisposable

		public void Dispose()
		{
			 _BaseCommand.Dispose(); 
		}
		#endregion

		/// <summary>
		/// The parameters are read after execution, so output parameters appear with their returned
		/// values. The times are UTC, as both callers pass DateTime.UtcNow.
		/// </summary>
		public static void LogTiming(IDbCommand command, DateTime start, DateTime end)
		{
            if (LoggerTexts != null)
            {
                Counter++;

				string logMessage  = string.Format("id:{0};start:{1}\r\nCommandText:\r\n{2}\r\n", Counter, start, command.CommandText);
                if (command.Parameters != null && command.Parameters.Count > 0) 
                {
                    foreach (IDataParameter sqlParam in command.Parameters)
                    {
                        logMessage += string.Format("  {0} = {1}\r\n", sqlParam.ParameterName, sqlParam.Value);
                    }
                }
                LoggerTexts.Log(logMessage);
            }
            if (LoggerTimes != null)
            {
                // The hash of the text stands in for the text itself, which keeps the timing line
                // short and still lets entries for the same statement be grouped within a run.
                LoggerTimes.Log("{0};{1};{2};{3}", Counter, command.CommandText.GetHashCode(), start, end - start);
            }
		}
	}


    /// <summary>
    /// Reader decorator that forwards every IDataReader and IDataRecord member and adds one log
    /// entry when it is disposed.
    /// </summary>
    class DataReaderWithLogging : IDataReader
    {
        private readonly IDbCommand _Command;
        private readonly IDataReader _BaseReader;
        /// <summary>
        /// Set in the constructor. It marks when the caller received the reader, which is used as
        /// the start of the logged span.
        /// </summary>
        private readonly DateTime StartTime;

        public DataReaderWithLogging(IDbCommand command, IDataReader baseReader)
        {
            _BaseReader = baseReader;
            StartTime = DateTime.UtcNow;
            _Command = command;
        }

        #region IDataReader Members
        /// <summary>
        /// Closing does not log. Only Dispose writes the timing, so a reader that is closed but
        /// never disposed leaves no entry.
        /// </summary>
        public void Close()
        {
            _BaseReader.Close();
        }

        public int Depth
        {
            get { return _BaseReader.Depth; }
        }

        public DataTable GetSchemaTable()
        {
            return _BaseReader.GetSchemaTable();
        }

        public bool IsClosed
        {
            get { return _BaseReader.IsClosed; }
        }

        public bool NextResult()
        {
            return _BaseReader.NextResult();
        }

        public bool Read()
        {
            return _BaseReader.Read();
        }

        public int RecordsAffected
        {
            get { return _BaseReader.RecordsAffected; }
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            _BaseReader.Dispose();
            // Logs against the inner command, which the wrapper received from
            // DbCommandWithLogging, after the inner reader has been disposed.
            DbCommandWithLogging.LogTiming(_Command, StartTime, DateTime.UtcNow);
        }
        #endregion

        #region IDataRecord Members

        public int FieldCount
        {
            get { return _BaseReader.FieldCount; }
        }

        public bool GetBoolean(int i)
        {
            return _BaseReader.GetBoolean(i);
        }

        public byte GetByte(int i)
        {
            return _BaseReader.GetByte(i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return _BaseReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public char GetChar(int i)
        {
            return _BaseReader.GetChar(i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return _BaseReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public IDataReader GetData(int i)
        {
            return _BaseReader.GetData(i);
        }

        public string GetDataTypeName(int i)
        {
            return _BaseReader.GetDataTypeName(i);
        }

        public DateTime GetDateTime(int i)
        {
            return _BaseReader.GetDateTime(i);
        }

        public decimal GetDecimal(int i)
        {
            return _BaseReader.GetDecimal(i);
        }

        public double GetDouble(int i)
        {
            return _BaseReader.GetDouble(i);
        }

        public Type GetFieldType(int i)
        {
            return _BaseReader.GetFieldType(i);
        }

        public float GetFloat(int i)
        {
            return _BaseReader.GetFloat(i);
        }

        public Guid GetGuid(int i)
        {
            return _BaseReader.GetGuid(i);
        }

        public short GetInt16(int i)
        {
            return _BaseReader.GetInt16(i);
        }

        public int GetInt32(int i)
        {
            return _BaseReader.GetInt32(i);
        }

        public long GetInt64(int i)
        {
            return _BaseReader.GetInt64(i);
        }

        public string GetName(int i)
        {
            return _BaseReader.GetName(i);
        }

        public int GetOrdinal(string name)
        {
            return _BaseReader.GetOrdinal(name);
        }

        public string GetString(int i)
        {
            return _BaseReader.GetString(i);
        }

        public object GetValue(int i)
        {
            return _BaseReader.GetValue(i);
        }

        public int GetValues(object[] values)
        {
            return _BaseReader.GetValues(values);
        }

        public bool IsDBNull(int i)
        {
            return _BaseReader.IsDBNull(i);
        }

        public object this[string name]
        {
            get { return _BaseReader[name]; }
        }

        public object this[int i]
        {
            get { return _BaseReader[i]; }
        }

        #endregion
    }
}
