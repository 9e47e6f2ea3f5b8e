/*
 * Computes a checksum over log data, fed either by Write or by Read, which pulls from a wrapped
 * stream until it returns zero bytes; GetCheckSum returns the result. BeforeRead and Read use the
 * wrapped stream, so they need the two-argument constructor with a non-null stream.
 */
namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
	using RepositoryBLL;
	public class TransactionLogCheckSumStream : BaseStream
	{
		private ICheckSumCalculator _Calculator;
		private BaseStream _BaseStream;
		private byte[] _Buffer;
		public TransactionLogCheckSumStream(LogStreamChainState state) : this(state,null)
		{
			
		}
		public TransactionLogCheckSumStream(LogStreamChainState state,BaseStream baseStream) : base(state)
		{
			this._Calculator = CheckSumCalculatorFactory.GetCalculator();
			this._BaseStream = baseStream;
			// A single 65536-byte buffer is reused for every chunk read.
			this._Buffer = new byte[65536];
		}
		public override void Write(byte[] buffer,int offset,int count)
		{
			this._Calculator.AddData(buffer,offset,count);
		}
		public override void BeforeRead()
		{
			this._BaseStream.BeforeRead();
		}
		/// <summary>
		/// Does nothing, so the wrapped stream stays open.
		/// </summary>
		public override void Dispose()
		{
		}
		public byte[] GetCheckSum()
		{
			return this._Calculator.GetResult();
		}
		public void Read()
		{
			while(true)
			{
				int aRead = this._BaseStream.Read(this._Buffer,0,this._Buffer.Length);
				if(aRead == 0)
				{
					return;
				}
				// Only the first aRead bytes of the buffer are valid.
				this._Calculator.AddData(this._Buffer,0,aRead);
			}
		}
	}
}
