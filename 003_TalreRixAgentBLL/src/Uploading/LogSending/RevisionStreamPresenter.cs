/*
 * Feeds a revision's log-and-metadata stream to the uploader in fixed-size chunks and can encrypt
 * them. The reader fills _InBuffer. Without encryption, _OutBuffer is that same array; with
 * encryption, each chunk goes through a CryptingStream into a pseudo-stream over a double-size
 * _OutBuffer. GetNextChunk sets DataLength and NeedFix and returns the shared output array.
 * SavePoint and RestorePoint remember and restore the reader position, and Init skips data already
 * uploaded when an upload resumes.
 */
using System;
using TalreRix.SharedLocalBLL.BackupDB.Streams;
using TalreRix.AgentBLL.Uploading.DataSending;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.AgentBLL.Uploading.LogSending
{
	public class RevisionStreamPresenter: IDataForSendingPresenter, IDisposable
	{
		private StreamReadingStreamOld _LogReadingStream;
		private LogPsevdoStream2 _DataStream;
		private CryptingStream _CryptoStream;
		private byte[] _InBuffer;
		private byte[] _OutBuffer;
		
		private long LastFixedPosition;

        private IErrorManager _ErrorManager;

		public BackupSectionType NextSection
		{
			get { return BackupSectionType.LogAndMetadata; }
		}

        public TransmittedSectionType NextTransSection
        {
            get { return TransmittedSectionType.BackupLogAndMetadata; }
        }

		public int DataLength
		{
			get; protected set;
		}

		/// <summary>
		/// True when the last chunk produced zero bytes.
		/// </summary>
		public bool NeedFix { get; protected set; }

		public int BlockId
		{
			get { return 1; }
		}
		public int FragmentId
		{
			get { return 1; }
		}

        /// <summary>
        /// A null or empty passphrase throws only when encrypt is true. LastFixedPosition starts at
        /// the reader's initial position, so an early RestorePoint returns there.
        /// </summary>
        public RevisionStreamPresenter(string storageFile, int revisionId, RevBackupType revBackupType, bool encrypt, string passphrase, int bufferSize, IErrorManager errorManager)
		{
            _ErrorManager = errorManager;
            _LogReadingStream = new StreamReadingStreamOld(new LogStreamChainState(), storageFile, revisionId, false, errorManager, revBackupType);
            
            _InBuffer = new byte[bufferSize];
			if (!encrypt)
			{
				_OutBuffer = _InBuffer;
			}
			else
			{
				//степень хранения данных с запасом - может и не потребоваться.
                _OutBuffer = new byte[2* bufferSize];

				
				_DataStream = new LogPsevdoStream2(_OutBuffer);
				if (string.IsNullOrEmpty(passphrase))
				{
					throw new ArgumentException("Empty passphrase.");
				}

				var cryptoKey = SharedLocalBLL.Crypting.CryptoParamsLoader.GetDefaultCryptoParams(passphrase);

                _CryptoStream = new CryptingStream(_DataStream, cryptoKey, System.Security.Cryptography.CryptoStreamMode.Write,
                    new LogStreamChainState());
				
			}

            LastFixedPosition = _LogReadingStream.Position;

		}

        /// <summary>
        /// Returns the same array on every call; only the first DataLength bytes are valid, and the
        /// next call overwrites them.
        /// </summary>
        public byte[] GetNextChunk()
        {
            DataLength = GetNextChunk_Body();
            NeedFix = DataLength == 0;
            return _OutBuffer;
        }

		private int GetNextChunk_Body()
		{
		    int length = _LogReadingStream.Read(_InBuffer, 0, _InBuffer.Length);
		    
			if (_CryptoStream == null || length == 0) return length;

            // Passes the reader's last-block flag on, so the crypting stream treats this write as
            // its final block.
            if (_LogReadingStream.State.FinalBlock)
            {
                _CryptoStream.State.FinalBlock = true;
            }

            _CryptoStream.Write(_InBuffer, 0, length);

		    _DataStream.Reset = true;
		    // The returned length is what the crypting stream put into _OutBuffer, which need not
		    // equal the number of bytes read.
		    return _DataStream.DataLength;
		}

		public void SavePoint()
		{
			LastFixedPosition = _LogReadingStream.Position;
            _ErrorManager.Log("SavePoint Position: {0};", LastFixedPosition);
		}

		public void RestorePoint()
		{
			_LogReadingStream.Position = LastFixedPosition;
            _ErrorManager.Log("RestorePoint Position: {0};", LastFixedPosition);
		}

		
		#region IDisposable Members

		public void Dispose()
		{
            MemoryWorker.Dispose(ref _LogReadingStream);
		}

		#endregion

        #region RESUME UPLOAD
		/// <summary>
		/// Resumes after offset bytes already sent, clamped to EndDataPosition: reader at 0, offset
		/// 393216 and end 300000 give beginPos 300000. A negative offset throws; zero leaves both
		/// the position and the saved point unchanged.
		/// </summary>
		internal void Init(long offset)
		{
            _ErrorManager.Log("Reader Position: {0}; Resume Offset: {1}; EndDataPosition: {2}", _LogReadingStream.Position, offset, _LogReadingStream.EndDataPosition);
			if (offset < 0) throw new ArgumentOutOfRangeException(string.Format("offset: {0}", offset));
			if (offset == 0) return;
			var beginPos = Math.Min(_LogReadingStream.Position + offset, _LogReadingStream.EndDataPosition);
			if (_CryptoStream == null)
			{
				_LogReadingStream.Position = beginPos;
			}
			else
			{
			    // When clamped to the end, the reader jumps straight there. Otherwise encrypted
			    // chunks are replayed through GetNextChunk until the reader reaches beginPos, so
			    // the crypting stream has processed every earlier byte.
			    if (beginPos == _LogReadingStream.EndDataPosition)
			    {
			        _LogReadingStream.Position = beginPos;
                    _ErrorManager.Log("Resume upload. WARNING: position:{0}; offset: {1}; enddataposition:{2}", _LogReadingStream.Position, offset, _LogReadingStream.EndDataPosition);
			    }
			    else
			    while (_LogReadingStream.Position < beginPos)
				{
					GetNextChunk();
				}
			}
			// Records the resumed position so that a later RestorePoint does not go back to the
			// start.
			SavePoint();
		}

        #endregion
	}
}
