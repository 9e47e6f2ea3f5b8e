/*
 * Measures elapsed seconds with the Windows high-resolution counter: Start records a tick count,
 * and Finish reads the counter again and divides the difference by the counter frequency, so Start
 * must be called first.
 */
using System.Runtime.InteropServices;

namespace TalreRix.RepositoryBLL.Utils
{
	/// <summary>
	/// Performance Counter in seconds
	/// </summary>
	public class PerfCounter
	{
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(ref long performanceCount);

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(ref long frequency);

		private long _Start;

		public void Start()
		{
			_Start = 0;
			QueryPerformanceCounter(ref _Start);
		}

		/// <returns>Elapesed time in seconds</returns>
		public float Finish()
		{
			long end = 0;
			QueryPerformanceCounter(ref end);

			long frequency = 0;
			QueryPerformanceFrequency(ref frequency);

			// For example, 30,000,000 ticks at a frequency of 10,000,000 per second gives 3.0
			// seconds.
			return (float)(end - _Start) / (float)frequency;
		}
	}
}
