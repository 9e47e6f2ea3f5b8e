/*
 * Writes log and differential backup data through a chain of streams built bottom-up from the
 * requested nodes. The repository log stream handles Save, an encrypting stream sits over it, and
 * a compressing stream goes on top, with a placeholder root when Save is absent. One
 * LogStreamChainState is shared by the nodes and carries the current section and the final-block
 * flag. ProcessData signals section boundaries to the top node and adds every byte to a checksum,
 * which EndProcess stores with the total size after flushing the chain.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.BackupDB.Streams;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.RepositoryBLL.Utils;

using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.BackupDB
{
	public class BackupLogWriter : IBackupDataHandler, ITransferDatabaseInfo
	{
		private BaseStream _TopChainNode;
		private ITransferDatabaseInfo _TransferInfo;
		
		private LogStreamChainState _ChainState;
		private RepositoryBLL.BackupSectionType _PreviousSection;
		private readonly string _StoragePath;
	
		private LogWritingStream _LogWritingStream;
		private long _TotalSize;
		private IErrorManager _ErrorManager;
		private ICheckSumCalculator _CheckSumCalculator;

		public BackupLogWriter(string storagePath, IErrorManager errorManager, 
			string virtualDeviceName,
			Guid revisionGuid)
			: this(storagePath, errorManager, virtualDeviceName, null, ChainNode.Compress | ChainNode.Encrypt | ChainNode.Save, revisionGuid)
		{

		}


		public BackupLogWriter(string storagePath, IErrorManager errorManager,
			string virtualDeviceName,
			string PassPhrase, ChainNode chainNodes,
			Guid revisionGuid)
		{
			_ErrorManager = errorManager;
			_StoragePath = storagePath;

			_ChainState = new LogStreamChainState(); // all convertors need it

			_CheckSumCalculator = CheckSumCalculatorFactory.GetCalculator();


			// Top node priority is Compress, then Encrypt, then Save; unless compression is on
			// top, the shared state starts in the Metadata section.
			ChainNode topChainNodeType = DetectTopNodeType(chainNodes);
			if (topChainNodeType != ChainNode.Compress)
			{
				_ChainState.CurrentSection = RepositoryBLL.BackupSectionType.Metadata;
			}

			// Order matters: each creator wraps the current _TopChainNode, so the file stream must
			// exist before encryption, and encryption before compression.
			CreateFileStream(topChainNodeType, chainNodes, _ChainState, virtualDeviceName, revisionGuid);

			CreateEncryptStream(topChainNodeType, chainNodes, _ChainState, PassPhrase);

			CreateCompressStream(chainNodes);

			if (_TopChainNode == null)
			{
				
				   _TopChainNode = new LogPsevdoStream();
			}
		}

		private ChainNode DetectTopNodeType(ChainNode chainNodes)
		{
			ChainNode toptype = ChainNode.Save;
			if ((chainNodes & ChainNode.Compress) == ChainNode.Compress)
				toptype = ChainNode.Compress;
			else if ((chainNodes & ChainNode.Encrypt) == ChainNode.Encrypt)
				toptype = ChainNode.Encrypt;
			return toptype;
		}

		private void CreateCompressStream(ChainNode chainNodes)
		{
			if ((chainNodes & ChainNode.Compress) == ChainNode.Compress)
			{
				// Compression needs a node below it, so a placeholder root is used when neither
				// save nor encrypt made one.
				if (_TopChainNode == null)
					_TopChainNode = new LogPsevdoStream(); // root
				_TopChainNode = CompressingStreamFactory.CreateWritingStream(_TopChainNode, _ChainState);			
			}
		}

		private void CreateEncryptStream(ChainNode topChainNodeType, ChainNode chainNodes, LogStreamChainState chainStateViewer, string passPhrase)
		{
			if ((chainNodes & ChainNode.Encrypt) == ChainNode.Encrypt)
			{
				// Requesting encryption without a pass phrase makes the constructor throw.
				if (string.IsNullOrEmpty(passPhrase))
				{
					throw new ArgumentException("Empty passphrase.");
				}
				CryptoKey cp = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
				BaseStream cstream = null;
				if (topChainNodeType == ChainNode.Encrypt)
					cstream = new CryptingStream(_TopChainNode, cp, CryptoStreamMode.Write, _ChainState);
				else
					cstream = new CryptingStream(_TopChainNode, cp, CryptoStreamMode.Write, chainStateViewer);
				_TopChainNode = cstream;
			
			}
		}

		private void CreateFileStream(ChainNode topChainNodeType, ChainNode chainNodes, LogStreamChainState chainStateViewer,
			string virtualDeviceName, Guid revisionGuid)
		{
			if ((chainNodes & ChainNode.Save) == ChainNode.Save)
			{
				_LogWritingStream = new LogWritingStream(chainStateViewer, _StoragePath, virtualDeviceName, _ErrorManager, revisionGuid);
				_TransferInfo = _LogWritingStream;
				_TopChainNode = _LogWritingStream;
			}
		}

		

		public int ProcessData(byte[] data, int size, RepositoryBLL.BackupSectionType blockType)
		{
			if (_ErrorManager.HasErrors) return 0;

			_TotalSize += size;
			_CheckSumCalculator.AddData(data, 0, size);
			try
			{
				// The section held in the shared state before this write is compared with the
				// incoming one.
				_PreviousSection = _ChainState.CurrentSection;
				if (_PreviousSection != blockType ||
					blockType == RepositoryBLL.BackupSectionType.Data ||
					blockType == RepositoryBLL.BackupSectionType.Filesream) // for BulkInsert and content data need always Begin Section
				{
					_TopChainNode.BeforeWrite(blockType);
				}
				_TopChainNode.Write(data, 0, size);
				_TopChainNode.AfterWrite(blockType);
			}
			catch
			{
				try
				{
					RollBackLastRevision();
					Dispose();
				}
				catch{}
				
				throw;
			}
			return size;
		}

		public void EndProcess()
		{
			if (_ErrorManager.HasErrors) return;
			try
			{
				// FinalBlock is set in the shared state before the flush, so the nodes see it
				// while writing out what they hold. Totals and checksum are stored only after the
				// flush, and then the chain is closed.
				_ChainState.FinalBlock = true;
				_TopChainNode.FlushData();
		
				if (_LogWritingStream != null)
				{
					_LogWritingStream.EndProcess(_TotalSize, _CheckSumCalculator.GetResult());
				}
				_TopChainNode.Close();						
			}
			catch
			{
				// A failure at the end disposes the chain without a rollback.
				MemoryWorker.Dispose(ref _TopChainNode);
				throw;
			}
		}

		public void StartProcess()
		{
			if (_ErrorManager.HasErrors) return;
			try
			{
				_TopChainNode.StartProccess();
			}
			catch (Exception e)
			{
				_ErrorManager.AddError(e);
				Dispose();
			}
		}

		public void RollBackLastRevision()
		{
			if (_LogWritingStream != null)
			{
				_LogWritingStream.RollBackRevision();
			}
		}

		public void TransmitInfo(StorageInfo info, RevHeader revHeader)
		{
			// Info is forwarded only when the chain has a Save node.
			if (_TransferInfo == null) return;
			try
			{
				_TransferInfo.TransmitInfo(info, revHeader);
			}
			catch
			{ 	throw;
			}
		}

		public void Dispose()
		{
			MemoryWorker.Dispose(ref _TopChainNode);
		}

	}
}
