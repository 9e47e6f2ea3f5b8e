/*
 * Retry policy whose wait grows exponentially with each attempt, capped at a maximum; it counts
 * attempts until Reset sets the count back to zero.
 */
using System;

namespace TalreRix.RepositoryBLL.Utils
{
	public class ExponentialRetryPolicy : IRetryPolicy
	{
		private readonly int RetryCount;
		// max interval in minutes
		private int MaxInterval;
		// min interval in minutes
		private int MinInterval;
		// delta add to minInterval on each interval of exponential array
		private readonly int Delta;

		private int CurrentRetryCount;

		public ExponentialRetryPolicy(int retryCount, int minBackoff, int maxBackoff, int deltaBackoff)
		{
			RetryCount = retryCount;
			Delta = deltaBackoff;
			MinInterval = minBackoff;
			MaxInterval = maxBackoff;
		}

		#region IRetryPolicy Members

		/// <summary>
		/// The wait is MinInterval + (2^n − 1)·Delta minutes, where n is the number of attempts so
		/// far, capped at MaxInterval; e.g. min 1, delta 2 and max 10 give 1, 3, 7, 10, 10. A
		/// RetryCount of zero or less keeps returning true.
		/// </summary>
		public bool ShouldRetry(out TimeSpan retryInterval)
		{
			if (RetryCount <= 0 || CurrentRetryCount < RetryCount)
			{
				double expValue = (Math.Pow(2, CurrentRetryCount) - 1) * Delta;
				double seconds = Math.Min(MinInterval + expValue, MaxInterval);
				retryInterval = TimeSpan.FromMinutes(seconds);
				CurrentRetryCount++;
				return true;
			}
			retryInterval = TimeSpan.Zero;
			return false;
		}

		public void Reset()
		{ CurrentRetryCount = 0; }

		#endregion
	}
}
