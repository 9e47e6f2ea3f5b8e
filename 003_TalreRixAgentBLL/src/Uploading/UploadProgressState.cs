using System;
using System.Text;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;

namespace TalreRix.AgentBLL.Uploading
{

    /// <summary>
    /// For progress calculation
    /// </summary>
    public class UploadProgressState
    {
        /// <summary>
        /// Number of elements in arrays TimePoints and ChunkSizes (see below)
        /// </summary>
        private const int MAX_SAMPLE_SIZE = 50;
        /// <summary>
        /// Used for calaculating Speed and EndUploadTime
        /// </summary>
        private readonly int[] ChunkSizes;

        /// <summary>
        /// Used for calaculating Speed and EndUploadTime
        /// </summary>
        private readonly DateTime[] TimePoints;

        /// <summary>
        /// Used for calaculating Speed and EndUploadTime
        /// </summary>
        private readonly  int[] BlocksCount;

        /// <summary>
        /// Number of elements in arrays TimePoints and ChunkSizes (see below)
        /// </summary>
        private int SampleSize;

        /// <summary>
        /// Difference between first and last values of TimePoints. Used for calaculating Speed and EndUploadTime
        /// </summary>
        private double SampleInterval;

        /// <summary>
        /// Summ of all  ChunkSizes. Used for calaculating Speed and EndUploadTime
        /// </summary>
        private int TotalDataSize;

        /// <summary>
        /// Current Speed value
        /// </summary>
        public int CurrentSpeed { get; private set; }

        /// <summary>
        /// Progress status for notifying observers
        /// </summary>
        public TransUploadProgressInfo Progress { get; private set; }

        /// <summary>
        /// For notifying that progress is changed
        /// </summary>
        public event EventHandler ProgressValueChanged;
        
        /// <summary>
        /// This reads the event field once per check, so a handler removed between the check and
        /// the call on another thread can still throw. TryDo swallows that.
        /// </summary>
        private void OnProgressChanged()
        {
            if (ProgressValueChanged != null)
                ProgressValueChanged(this, EventArgs.Empty);
        }

        public UploadProgressState()
        {
            Progress = new TransUploadProgressInfo();

            TimePoints = new DateTime[MAX_SAMPLE_SIZE];
            ChunkSizes = new int[MAX_SAMPLE_SIZE];
            BlocksCount = new int[MAX_SAMPLE_SIZE];
        }

        /// <summary>
        /// Total number of uploaded blocks
        /// </summary>
        private long _UploadedBlockCount;
        public long UploadedBlockCount
        {
            get { return _UploadedBlockCount; }
        }

        /// <summary>
        /// Total number of blocks to upload
        /// </summary>
        private long _TotalBlockCount;
        public long TotalBlockCount
        {
            get { return _TotalBlockCount; }
        }

        /// <summary>
        /// Progress in Percent. Depends on UploadedBlockCount and TotalBlockCount fields
        /// </summary>
        private int GetPercent()
        {
            // A total of zero or less gives 0%, which avoids dividing by zero. The result is
            // clamped to 0..100.
            if (_TotalBlockCount <= 0) return 0;
            int result = (int)(_UploadedBlockCount * 100 / _TotalBlockCount);
            if (result > 100) return 100;
            if (result < 0) return 0;
            return result;
        }

        /// <summary>
        /// Calculates UploadedByteCount property. Uses Percent property and ApproximateTotalByteCount fields
        /// </summary>
        private long CalcUploadedBytesCount()
        {
            if (Progress.Percent <= 0) return 0;
            // Dividing by 100 first loses up to 99 bytes but avoids overflow. For example, a total
            // of 1,050 bytes at 50% gives 10*50 = 500.
            return (Progress.ApproximateTotalByteCount / 100) * Progress.Percent;
        }

        #region Reset progress and Notify observers

        /// <summary>
        /// Resets progress and calls ProgressValueChanged event
        /// </summary>
        /// <param name="revision"> new revision</param>
        public void Start(LocalRevisionInfo revision)
        {
            // Progress reporting never throws into the upload. Every failure inside TryDo is
            // silently dropped.
            TryDo(delegate
            {
                Progress.Status = UploadProgressStatus.Started;
                Progress.Revision = revision.ConvertToDeliverableType();
                Progress.StartUploadTime = DateTime.Now;
                Progress.Percent = 0;
                Progress.CurrentSpeed = 0;
                Progress.ApproximateTotalByteCount = 0;
                Progress.UploadedByteCount = 0;
                Progress.WaitingTime = new TimeSpan();
                Progress.EndUploadTime = DateTime.MinValue;
                OnProgressChanged();
            });
        }
        
        /// <summary>
        /// Resets progress and calls ProgressValueChanged event
        /// </summary>
        public void Finish()
        {
            TryDo(delegate
            {
                Progress.Status = UploadProgressStatus.Completed;
                Progress.Revision = null;
                Progress.StartUploadTime = DateTime.Now;
                Progress.Percent = 0;
                Progress.CurrentSpeed = 0;
                Progress.EndUploadTime = DateTime.MinValue;
                OnProgressChanged();
            });
        }

        /// <summary>
        /// Initializes progress state and calls ProgressValueChanged event.
        /// Call after every chunk upload complete
        /// </summary>
        public void Init(long uploadedBlockCount, long totalBlockCount, long uploadedByteCount, long totalByteCount)
        {
            TryDo(delegate
            {
                // Reinitializing discards the speed samples, so speed and end time are only
                // recomputed after two more Increment calls.
                Array.Clear(ChunkSizes, 0, ChunkSizes.Length);
                Array.Clear(TimePoints, 0, TimePoints.Length);
                Array.Clear(BlocksCount, 0, BlocksCount.Length);
                SampleSize = 0;
                _UploadedBlockCount = uploadedBlockCount;
                _TotalBlockCount = totalBlockCount;
                Progress.UploadedByteCount = uploadedByteCount;
                Progress.ApproximateTotalByteCount = totalByteCount;
                Progress.Percent = GetPercent();
                // When the caller knows only the block counts, the byte count is estimated from
                // the percent.
                if (Progress.Percent > 0 && uploadedBlockCount > 0 && uploadedByteCount == 0)
                    Progress.UploadedByteCount = CalcUploadedBytesCount();
                OnProgressChanged();
            });
        }

        // called after reading one block
        public void Increment(long bytesLength, int blockCount)
        {
            TryDo(delegate
            {
                _UploadedBlockCount += blockCount;
                int percent = GetPercent();
                // This casts bytesLength to int, so a chunk over int.MaxValue bytes would wrap.
                FixPoint(DateTime.Now, (int)bytesLength, blockCount);

                // Observers are notified only when the percent changes or on the first increment.
                // Speed and end time can change without notice.
                bool needCallDel = (percent != Progress.Percent);
                if (Progress.Status != UploadProgressStatus.UploadInProgress)
                {
                    Progress.Status = UploadProgressStatus.UploadInProgress;
                    needCallDel = true;
                }
                Progress.Percent = percent;
                Progress.UploadedByteCount = CalcUploadedBytesCount();
                if (needCallDel) OnProgressChanged();
            });
        }

        private static void TryDo(VoidDel del)
        {
            try
            {
                del();
            }
            catch (Exception) { }
        }
        private delegate void VoidDel();

        private void Log(long byteLength, long blockCount)
        {
            try
            {
                var logger = new WinServiceLogWriter(Path.Combine(AppInfo.AppDataLocal, "Logs"), "progress.log");
                var strBuilder = new StringBuilder();
                strBuilder.AppendFormat("Percent - {0}; Speed - {1}\r\n", Progress.Percent, Progress.CurrentSpeed);
                strBuilder.AppendFormat("TBC - {0}; UBC - {1}; BBP - {2}; Ticks - {3};\r\n",
                                        _TotalBlockCount, _UploadedBlockCount, blockCount,
                                        TimePoints[0].Subtract(TimePoints[1]).Ticks);
                strBuilder.AppendFormat("BytesByPortion - {0}; SampleSize - {1}; SampleInterval - {2}\r\n",
                                        byteLength, SampleSize, SampleInterval);
                strBuilder.AppendFormat("RemainingTime - {0};", Progress.EndUploadTime.Subtract(DateTime.Now));
                ((BaseErrorListener)logger).Log(strBuilder.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Keeps the newest sample at index 0 and holds up to 50 samples. Speed is bytes per second
        /// over the window.
        /// </summary>
        private void FixPoint(DateTime dateTime, int size, int blocksCount)
        {
            if (SampleSize < MAX_SAMPLE_SIZE)
                SampleSize++;
            
            // make shift
            for (int i = SampleSize - 2; i >= 0; i--)
            {
                TimePoints[i + 1] = TimePoints[i];
                ChunkSizes[i + 1] = ChunkSizes[i];
                BlocksCount[i + 1] = BlocksCount[i];
            }
            
            ChunkSizes[0] = size;
            TimePoints[0] = dateTime;
            BlocksCount[0] = blocksCount;

            if (SampleSize > 1)
            {
                TimeSpan timeSpan = TimePoints[0] - TimePoints[SampleSize - 1];
                SampleInterval = timeSpan.TotalSeconds;
                
                TotalDataSize = 0;
                int totalBlocks = 0;
                int i;
                // The oldest sample is left out of the totals. Its time is the start of the
                // window, and the data it counts arrived before that window began.
                for (i = 0; i < SampleSize - 1; i++)
                {
                    TotalDataSize += ChunkSizes[i];
                    totalBlocks += BlocksCount[i];
                }

                // If two samples share a timestamp, the interval is 0. The division then gives
                // infinity, and its int cast is undefined.
                Progress.CurrentSpeed = (int)(TotalDataSize / SampleInterval);

                // Remaining time is remaining blocks times the window's time per block. For
                // example, 10 blocks in 20 s with 30 left gives 60 s. If the newer samples hold
                // zero blocks, totalBlocks is 0 and this throws, which TryDo swallows.
                var ticks = ((_TotalBlockCount - _UploadedBlockCount) * timeSpan.Ticks) / totalBlocks;
                Progress.EndUploadTime = DateTime.Now.Add(new TimeSpan(ticks));
            }
        }

        #endregion
        
        #region Singleton

        private static UploadProgressState _Progress;
        /// <summary>
        /// This lazy singleton has no locking, so concurrent first calls can create separate
        /// instances.
        /// </summary>
        public static UploadProgressState GetSingletonProgress()
        {
            if (_Progress == null)
                _Progress = new UploadProgressState();

            return _Progress;
        }

        #endregion Singleton

        /// <summary>
        /// Notifies about pause
        /// </summary>
        /// <param name="timeSpan"> value of pause</param>
        internal void NotifyAboutPause(TimeSpan timeSpan)
        {
            Progress.Status = UploadProgressStatus.Paused;
            Progress.WaitingTime = timeSpan;
            OnProgressChanged();
        }
    }
}
