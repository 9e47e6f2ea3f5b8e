/*
 * Gathers key/value debug details during an operation and attaches them to an exception's Data
 * when it fails. Log text is kept under the "Log" key only between StartTrace and StopTrace.
 * SetDebugInfo moves everything onto the exception and then empties the collector for the next
 * operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.ErrorListeners
{
	public class AdditionalDataCollector : BaseErrorListener
	{
		#region Constructors (1)

		private const string S_LOG_KEY = "Log";

		private bool _Activated;
		private bool _WriteLog;

		private Dictionary<string, string> _AdditionalData;

		public AdditionalDataCollector()
		{
			this._Activated = true;
			this._WriteLog = false;
			this._AdditionalData = new Dictionary<string, string>();
		}

		#endregion Constructors

		#region Methods (8)

		// Public Methods (8) 

		public void StartTrace()
		{
			this._WriteLog = true;
		}

		public void StopTrace()
		{
			this._WriteLog = false;
		}

		public override void OnAddError(ErrorSeverityType severity, string text)
		{
			// note: this listener doesn't use this method
		}

		public override void Log(string text)
		{
			if (!_Activated || !_WriteLog)
			{
				return;
			}

			this.AddOrAppendValue(S_LOG_KEY, text);
		}

		public void Clear()
		{
			this._WriteLog = false;
			this._AdditionalData.Clear();
		}

		public void AddSingleValue(string key, string value)
		{
			if (!_Activated)
			{
				return;
			}
			if (!this._AdditionalData.ContainsKey(key))
			{
				this._AdditionalData.Add(key, value);
				return;
			}
			// An existing value is overwritten here, unlike in AddOrAppendValue.
			this._AdditionalData[key] = value;
		}

		public void AddOrAppendValue(string key, string value)
		{
			if (!_Activated)
			{
				return;
			}

			if (!this._AdditionalData.ContainsKey(key))
			{
				this._AdditionalData.Add(key, value);
				return;
			}
			// Appends to any earlier value, so "a" then "b" gives "a | b".
			this._AdditionalData[key] = this._AdditionalData[key] + " | " + value;
		}

		public void SetDebugInfo(Exception ex)
		{
			StopTrace();
			foreach (KeyValuePair<string, string> kvPair in this._AdditionalData)
			{
				if (ex.Data.Contains(kvPair.Key))
				{
					// Keys already present in ex.Data keep their value, with ours appended after "
					// | " instead of replacing it.
					ex.Data[kvPair.Key] = ex.Data[kvPair.Key] + " | " + kvPair.Value;
				}
				else
				{
					ex.Data.Add(kvPair.Key, kvPair.Value);
				}
			}
			// Clear stops tracing and empties the dictionary, so the same data is not attached
			// again by a later call.
			Clear();
		}

		#endregion Methods
	}
}
