/*
 * Holds a download's status, percentage and remaining-time estimate. It raises Changed only when
 * status or percentage is set to a different value; setting RemainingTime raises nothing.
 */
using System;

using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.SharedLocalBLL.Downloading
{
	public class DownloadProgressState
	{
		public TimeSpan RemainingTime { get; set; }
		public event EventHandler Changed;

		private UniversalTaskStatus _Status;
		private decimal _Percents;

		public UniversalTaskStatus Status
		{
			set
			{
				if (_Status != value)
				{
					_Status = value;

					if (Changed != null)
						Changed.Invoke(this, EventArgs.Empty);
				}
			}

			get { return _Status; }
		}

		public decimal Percents
		{
			set
			{
				if (_Percents != value)
				{
					_Percents = value;

					if (Changed != null)
						Changed.Invoke(this, EventArgs.Empty);
				}
			}

			get { return _Percents; }
		}

		/// <summary>
		/// True for Cancelled or Failed, the two states that end a download early.
		/// </summary>
		public bool WasInterrupted
		{
			get
			{
				if ((_Status == UniversalTaskStatus.Cancelled) || (_Status == UniversalTaskStatus.Failed))
				{
					return true;
				}
				return false;
			}
		}
	}
}
