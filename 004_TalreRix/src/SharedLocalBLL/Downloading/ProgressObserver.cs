/*
 * Turns byte counts reported through Inc into a whole-number percentage and a remaining-time
 * estimate on a DownloadProgressState. Init sets the total and restarts the count. WakeUp moves
 * the reference point that speed samples are measured from.
 */
using System;
using System.Collections.Generic;

namespace TalreRix.SharedLocalBLL.Downloading
{
	public class ProgressObserver
	{
		#region Consts

		//скорость рассчитывается по последним 10 * 5Мб
		private const long SAMPLE_DATA_PORTION_SIZE = 5*1024*1024;
		private const int SAMPLE_SET_SIZE = 10;

		#endregion Consts

		private long TotalSize;
		private long CurrentSize;
		private readonly DownloadProgressState State;

		private readonly Queue<KeyValuePair<long, TimeSpan>> Samples;
		private DateTime LastSampleTimestamp;
		private long LastSampleValue;

		public ProgressObserver(DownloadProgressState state)
		{
			Samples = new Queue<KeyValuePair<long, TimeSpan>>();
			State = state;
		}

		private decimal GetNewPercents()
		{
			if (TotalSize <= 0)
			{
				return 0m;
			}

			// Integer division drops the fraction before the cast, so 1 of 3 bytes gives 33, and
			// the result is capped at 100.
			decimal percents = (decimal)(100 * CurrentSize / TotalSize);
			if (percents > 100m)
			{
				percents = 100m;
			}

			return percents;
		}

		public void Init(long totalSize)
		{
			TotalSize = totalSize;
			CurrentSize = 0;
			LastSampleTimestamp = DateTime.Now;
		}

		public void Inc(long portionSize)
		{
			CurrentSize += portionSize;

			// Each sample holds bytes and time counted from LastSampleValue and
			// LastSampleTimestamp. Inc never moves those; Init resets only the timestamp, and
			// WakeUp resets both.
			if (LastSampleValue + SAMPLE_DATA_PORTION_SIZE < CurrentSize)
			{
				Samples.Enqueue(new KeyValuePair<long, TimeSpan>(CurrentSize - LastSampleValue, DateTime.Now - LastSampleTimestamp));
				// The estimate is updated only once the queue holds more than 10 samples. The
				// oldest samples are then dropped to keep 10.
				if (Samples.Count > SAMPLE_SET_SIZE)
				{
					while (Samples.Count > SAMPLE_SET_SIZE)
						Samples.Dequeue();

					long currentSpeed = GetCurrentSpeed();
					long remainingSize = TotalSize - CurrentSize;
					// Example: 50,000,000 bytes left at 1,000,000 bytes per second gives 50
					// seconds. A speed of zero gives zero, and every estimate is capped at two
					// days.
					long remainSec = currentSpeed > 0 ? remainingSize / currentSpeed : 0;
					var remainingTime = TimeSpan.FromSeconds(remainSec);
					if (remainingTime > TimeSpan.FromDays(2))
					{
						remainingTime = TimeSpan.FromDays(2);
					}
					State.RemainingTime = remainingTime;
				}
			}

			State.Percents = GetNewPercents();
		}

		private long GetCurrentSpeed()
		{
			if (Samples == null)
				return 0;

			long totalBytes = 0;
			var totalTime = new TimeSpan();
			foreach (KeyValuePair<long, TimeSpan> i in Samples)
			{
				totalBytes += i.Key;
				totalTime += i.Value;
			}
			// Speed is total bytes over rounded whole seconds, so sample time under half a second
			// gives a speed of 0.
			long totalSec = Convert.ToInt64(totalTime.TotalSeconds);
			if (totalSec == 0)
				return 0;
			long speed = totalBytes / totalSec;
			return speed;
		}

		public void WakeUp()
		{
			LastSampleTimestamp = DateTime.Now;
			LastSampleValue = CurrentSize;
		}
	}
}
