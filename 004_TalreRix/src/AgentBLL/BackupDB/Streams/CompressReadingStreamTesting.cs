/*
 * Wraps a CompressReadingStream so that construction, each fragment read and disposal run between
 * the base class timing calls, passing results and state through unchanged; Dispose then writes
 * the log under the label Compressing.
 */
using System;
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.BackupDB.Streams
{
	public class CompressReadingStreamTesting : ChainNodeTesting, IReadableStream
	{
		private CompressReadingStream compressingStream;

		public byte[] GetBuffer()
		{
			return this.compressingStream.GetBuffer();
		}

		public CompressReadingStreamTesting(IReadableStream stream, StreamChainState state)
		{
            base.start();
			this.compressingStream = new CompressReadingStream(stream, state);
            // Sets totalTime directly from startTime instead of calling end().
            base.totalTime = DateTime.Now - base.startTime;
		}

		public StreamChainState State
		{
			get
			{
				return compressingStream.State;
			}
		}

		public FragmentData ReadFragment()
		{
            base.start();
			var result = this.compressingStream.ReadFragment();
            base.end();
            return result;
		}

        public void Dispose()
		{
            base.start();
			this.compressingStream.Dispose();
            base.end();
            // Called after end(), so the log comes after the last timed call.
            base.log("Compressing");
		}
	}
}
