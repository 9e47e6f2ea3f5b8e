/*
 * Streams one section of data to the repository service in packets and commits each packet set
 * with a checksum before reading further. UploadData pulls chunks from the presenter, passes
 * non-empty ones through the optional transformer, and hands them to PacketSetCreator. Whenever
 * the creator or the presenter reports that a fix is due, the buffered packets are sent through
 * WriteData and confirmed with FixFragmentSet. A confirmed set saves the presenter's resume point
 * and flushes the accumulator; an unconfirmed one repeats the send-and-commit round up to a limit.
 * Break only sets a flag, which the loop reads at the start of each pass.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.DataTransferring;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
	public class SectionSender : ServiceRequestExecutor, ISectionSender, IDisposable
	{
		/// <summary>
		/// Fallback for the limit on failed commit rounds; the registry setting read in UploadData
		/// overrides it.
		/// </summary>
		private const int I_MAX_FIX_ATTEMPT_COUNT = 10;
		/// <summary>
		/// Counts consecutive failed commit rounds and is reset to zero after each successful fix.
		/// </summary>
		private int _FailAttemptCount;
		private readonly IDataReceiveService _RepoService;
		private readonly Guid _SessionKey;
		private readonly Guid _DataObjectId;
		public TrafficShaper TrafficShaper;
		public bool WasBroken { get; private set; }
		readonly PacketSetCreator _PacketCreator;
		private FragmentsAccumulator _FragmentAccumulator;
		private DataTransformer _DataTransformer;
		private IDataForSendingPresenter _DataPresenter;
		/// <summary>
		/// Result of the last packet send, which UploadData returns when a send is interrupted or
		/// the data runs out.
		/// </summary>
		private OperationResult _Result;


		public SectionSender(IErrorManager errorManager, SettingsStorage settingsStorage, IDataReceiveService repoService, Guid sessionKey, Guid dataObjectId, int packetCount, int packetSize)
			:base(errorManager, settingsStorage)
		{
			_RepoService = repoService;
			_SessionKey = sessionKey;
			_DataObjectId = dataObjectId;
			_PacketCreator = new PacketSetCreator(packetSize, packetCount);
		}

		/// <summary>
		/// Stores the three collaborators in fields, because NeedFix, TryFix and SendPacket read
		/// them. A zero DataLength from the presenter marks the end of the section, and the
		/// transformer is skipped for it.
		/// </summary>
		public OperationResult UploadData(IDataForSendingPresenter dataPresenter, FragmentsAccumulator fragmentAccumulator, DataTransformer dataTransformer)
		{
			_DataPresenter = dataPresenter;
			_DataTransformer = dataTransformer;
			_FragmentAccumulator = fragmentAccumulator;
			_Result = RepoResultFactory.GetSuccess();

			while (true)
			{
				if (WasBroken)
				{
					_ErrorManager.Log("Upload was broken.");
					return OperationResult.GetInterruptResult();
				}

				//Считывание фрагмента.
				var fragment = _DataPresenter.GetNextChunk();
				var fragmentLength = _DataPresenter.DataLength;
				if (fragmentLength != 0 && _DataTransformer != null)
				{
					fragment = _DataTransformer.Transform(fragment, fragmentLength);
					fragmentLength = _DataTransformer.ResultLength;
				}

				//0. Повторная отправка.
				if (this.NeedFix())
				{
					// Flush is called once before the round, so the fragments saved so far are
					// packed before the first GetPackets call.
					this._PacketCreator.Flush();
					while (true)
					{
						var packets = this._PacketCreator.GetPackets();
						if (packets == null || packets.Count==0)
						{
							break;
						}

						foreach (var packet in packets)
						{
							var fragmentCount = packet.FragmentCount;
							var data = packet.Data;
							// Empty packets are skipped rather than sent. A false return means the
							// service reported UploadWasInterrupted, and that result is handed
							// back as it is.
							if (data.Length>0 && SendPacket(fragmentCount, data)==false)
							{
								return _Result;
							}
						}

						// Packets are cleared only after a confirmed commit. After a failed commit
						// the loop calls GetPackets again for another round.
						if (this.TryFix())
						{
							this._FailAttemptCount = 0;
							this._PacketCreator.ClearPackets();
							break;
						}

						this._FailAttemptCount++;
						// With the default of 10, the tenth consecutive failure stops the upload
						// and asks for a replay from the start.
						if (this._FailAttemptCount < RegistryWorker.Instance.InternalVariables.GetMaxBlockUploadCommitAttempts(I_MAX_FIX_ATTEMPT_COUNT))
						{
							continue;
						}

						return RepoResultFactory.GetFailed(FaultReaction.ReplayFromStart, 1);
					}
				}

				// The fix step runs before this check, so the final empty chunk still commits
				// whatever is pending before the loop ends.
				if (fragmentLength == 0)
				{
					//Отправляем порцию остальных данных.
					break;
				}

				//1. Обработка фрагмента.
				this._PacketCreator.SaveFragment(fragment, fragmentLength);
				// The accumulator is optional. It records each fragment's section, length and ids,
				// and TryFix flushes those records once their packet set is confirmed.
				if (this._FragmentAccumulator != null)
				{
					this._FragmentAccumulator.AddFragment(this._DataPresenter.NextSection, fragmentLength, this._DataPresenter.FragmentId, this._DataPresenter.BlockId);
				}
			}

			return _Result;
		}

		/// <summary>
		/// Требует ли текущий пакет исправления.
		/// </summary>
		/// <returns></returns>
		private bool NeedFix()
		{
			// A fix is due when either the packet creator or the presenter asks for one.
			if (_PacketCreator.NeedFix())
			{
				return true;
			}
			return _DataPresenter.NeedFix;
		}

		private bool SendPacket(int fragmentCount, byte[] packetData)
		{
			_Result = WriteData(packetData, packetData.Length);
			_ErrorManager.Log("{0} bytes sent(fragmentCount={1}). {2}", packetData.Length, fragmentCount, _Result != null ? (_Result.Type).ToString() : "NULL");
			// Only an interrupted upload stops the send. Other failure results are logged and the
			// loop goes on, leaving the outcome to the checksum commit.
			if (_Result != null && _Result.FailReason == RepoFailReason.UploadWasInterrupted)
			{
				return false;
			}

			//Задержка для тестирования
			if (AgentConfig.UploadDelay > 0)
			{
				_ErrorManager.Log("Pause: {0}", AgentConfig.UploadDelay);
				Thread.Sleep(AgentConfig.UploadDelay);
			}

			//Ограничение трафика
			if (TrafficShaper != null)
			{
				// Records the bytes just sent at the current time; GetPause then returns the
				// number of seconds to wait.
				TrafficShaper.FixPoint(DateTime.Now, packetData.Length);
				var pause = TrafficShaper.GetPause();
				if (pause > 0)
				{
					Thread.Sleep(new TimeSpan(0, 0, pause));
				}
			}

			//Учитываем отправку порции в счетчике
			if (UploadProgress != null)
			{
				UploadProgress.Increment(packetData.Length, fragmentCount);
			}

			return true;
		}

		/// <summary>
		/// Вызов метода передачи данных.
		/// </summary>
		/// <param name="packetData"> Порция отсылаемых данных </param>
		/// <param name="dataLength"> Количество несжатых байт. </param>
		/// <returns></returns>
		public OperationResult WriteData(byte[] packetData, int dataLength)
		{
			// RepoDoIt wraps the service call with an empty label; only the packet bytes and the
			// object id reach SendFragment.
			var operationResult = RepoDoIt(string.Empty, () => _RepoService.SendFragment(
				packetData, this._DataObjectId));
			return operationResult;
		}

		/// <summary>
		/// Повторная отправка потерянного пакета
		/// </summary>
		/// <returns></returns>
		bool TryFix()
		{
			var checksum = this._PacketCreator.GetCheckSum();
			var operationResult = TryExecuteFixFragmentSet(checksum);

			if (operationResult.Type == ResultType.Success)
			{
				_ErrorManager.Log("Fix success. CRC: {0}. Next Section-{1}",
					ByteArray.BytesToString(checksum), _DataPresenter.NextTransSection);

				// The resume point is saved only after the server confirms the checksum, so a
				// restart never skips unconfirmed data.
				this._DataPresenter.SavePoint();
				if (this._FragmentAccumulator != null)
				{
					this._FragmentAccumulator.FlushFragments();
				}

				return true;
			}

			
			// Progress figures appear in the log only; with no UploadProgress both read 0.
			var uploadedBlockCount = this.UploadProgress == null ? 0 : this.UploadProgress.UploadedBlockCount;
			var totalBlockCount = this.UploadProgress == null ? 0 : this.UploadProgress.TotalBlockCount;

			_ErrorManager.Log("Fix failed: reaction-{0}, uploaded: {1} from {2} blocks. CRC: {3}.", operationResult.FaultReaction, uploadedBlockCount, totalBlockCount, ByteArray.BytesToString(checksum));
			return false;
		}

		OperationResult TryExecuteFixFragmentSet(byte[] checksum)
		{
			// The start time is taken once and the same value is passed on every retry of the
			// commit call.
			var uploadStartTime = DateTime.UtcNow.Ticks;
			while (true)
			{
				try
				{
					var r = _RepoService.FixFragmentSet(_SessionKey, _DataObjectId, checksum, _DataPresenter.NextTransSection, uploadStartTime);
					if (r.FailReason == RepoFailReason.UploadWasInterrupted && 
						r.FaultReaction == FaultReaction.ReplayTheSame)
					{
						// A server wait of zero or less becomes one minute; for example,
						// MinutesToWait 0 waits 1 minute and then repeats the same call.
						var minutesToWait = Math.Max(r.MinutesToWait, 1);
						_ErrorManager.Sleep(TimeSpan.FromMinutes(minutesToWait));
						continue;
					}
					return r;
				}
				catch (WebException ex)
				{
					// Network errors are logged and retried after the configured pause, with no
					// limit on the number of retries.
					_ErrorManager.Log(ex.Message);
					_ErrorManager.Sleep(TimeSpan.FromSeconds(LightweightSettings.Inst.Timeout_WebException_InSeconds));
					continue;
				}
			}
		}


		/// <summary>
		/// Отменить передачу секции.
		/// </summary>
		public void Break()
		{
			WasBroken = true;
		}

		public void Dispose()
		{
			// Releases the presenter through MemoryWorker, which receives the field by reference.
			MemoryWorker.Dispose<IDataForSendingPresenter>(ref _DataPresenter);
		}
	}
}
