using System;
using TalreRix.SharedLocalBLL.BackupDB.Streams;

namespace TalreRix.AgentBLL.Uploading.LogSending
{
	/// <summary>
	/// End link of the encrypting chain of RevisionStreamPresenter: it keeps what is written in a
	/// buffer given by the caller, so the encrypted chunk can be sent from there.
	/// </summary>
	public class LogPsevdoStream2 : BaseStream
	{
		private readonly byte[] _Buffer;

		/// <summary>
		/// Count of bytes written since the last reset.
		/// </summary>
		public int DataLength { get; private set; }

		/// <summary>
		/// When set, the next write starts again at the front of the buffer.
		/// </summary>
		public bool Reset { get; set; }

		public LogPsevdoStream2(byte[] buffer)
			: base(new LogStreamChainState())
		{
			_Buffer = buffer;
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (Reset)
			{
				DataLength = 0;
				Reset = false;
			}
			// The buffer is sized with room to spare; running past it means a chunk grew more
			// than encryption can make it grow.
			if (DataLength + count > _Buffer.Length)
			{
				throw new InvalidOperationException(string.Format("Output buffer overflow: {0} + {1} > {2}", DataLength, count, _Buffer.Length));
			}
			Buffer.BlockCopy(buffer, offset, _Buffer, DataLength, count);
			DataLength += count;
		}
	}
}
