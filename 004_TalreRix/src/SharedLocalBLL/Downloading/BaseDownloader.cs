/*
 * Abstract base for downloaders that reuses the retry wrapper with waiting turned off, so
 * connection failures come back as fail results instead of sleeps. Subclasses implement
 * DownloadRevision. Cancel, Pause and Resume only write State.Status, so a running download reacts
 * only if it checks State. The resume position comes from the optional progress saver, looked up
 * by TaskId.
 */
using System;
using CloudBLL;
using Ionic.Zlib;
using System.Data.Common;
using System.Data.SqlClient;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.UmsLight;
using System.Net.Sockets;
using CloudBLL.BLL;
using System.Collections.Concurrent;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.ErrorListeners;
using TaskAwaiter = System.Runtime.CompilerServices.TaskAwaiter;

namespace TalreRix.SharedLocalBLL.Downloading
{
	public abstract class BaseDownloader : BaseUmsWrapper
	{
		protected readonly FlatSpyListener LogListener;

		protected readonly TimeSpan ProgressSavingTimeout = TimeSpan.FromSeconds(10);
		protected readonly int WaitTimeInMilliseconds = 1000;
		protected readonly IProgressSaver ProgressSaver;
		
		protected int TaskId;

		public abstract OperationResult DownloadRevision(DownloadTask task);

		public string TargetPath { get; protected set; }

		public readonly DownloadProgressState State;

		/// <summary>
		/// The base stores 60 times the configured setting as the shared minutes value. With a
		/// setting of 2, failures report MinutesToWait as 120.
		/// </summary>
		public BaseDownloader(IErrorManager errorManager, FlatSpyListener logListener, IProgressSaver progressSaver)
			: base(
				errorManager,
				60 * LightweightSettings.Inst.Timeout_WebException_InSeconds,
				false)
		{
			LogListener = logListener;
			ProgressSaver = progressSaver;
			State = new DownloadProgressState();
		}

		protected long GetCurrentPos()
		{
			// Returns -1 when no saver was given, meaning there is no saved position.
			if (ProgressSaver == null)
				return -1;
			return ProgressSaver.GetCurrentPos(TaskId);
		}

		public void Cancel()
		{
			State.Status = UniversalTaskStatus.Cancelled;
		}

		public void Pause()
		{
			State.Status = UniversalTaskStatus.Paused;
		}

		public void Resume()
		{
			State.Status = UniversalTaskStatus.InProgress;
		}
	}
}
