/*
 * Runs a background thread that first waits until an agent ID is configured, then keeps asking an
 * UploadStarter to upload the next revision. When UploadNextRevision returns false, the thread
 * pauses for the configured number of seconds before it tries again; when it returns true, it goes
 * on at once. Stop ends the loop by aborting the thread.
 */
using System;
using System.Threading;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;

namespace TalreRix.AgentBLL.Uploading
{
    public class UploadWatcher : IFileNameInformer
    {
        private readonly Thread _WatcherUploadingThread;
        private readonly IErrorManager _ErrorManager;
        private readonly UploadStarter _Uploader;
        private readonly int _WaitTime;

        public UploadWatcher(IErrorManager errorManager, int waitTime)
        {
            _WaitTime = waitTime;
            _ErrorManager = errorManager;
            _Uploader = new UploadStarter(DAL.SettingsStorage.Inst, _ErrorManager);
            // The thread is only created here; it runs after Start, and calling Start a second
            // time throws ThreadStateException.
            _WatcherUploadingThread = new Thread(ThreadFunc);
        }

        public void Start() { _WatcherUploadingThread.Start(); }
        public void Stop()
        {
            try
            {
                // Stop does nothing when the thread was never started or has already ended; any
                // exception from Abort is swallowed.
                if (_WatcherUploadingThread != null && _WatcherUploadingThread.IsAlive)
                    _WatcherUploadingThread.Abort();
            }
            catch { }
        }


        private void ThreadFunc()
        {
            try
            {
                // Polls the configured agent ID every waitTime seconds and does no upload work
                // while it is still Guid.Empty.
                while (DAL.SettingsStorage.Inst.Configuration.AgentID.GetValue() == Guid.Empty)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(_WaitTime));
                }

                _ErrorManager.Log("Looking for upload tasks...");
                while (true)
                {
                    var connect = _Uploader.UploadNextRevision();

                    // The pause goes through the error manager rather than Thread.Sleep.
                    if (!connect)
                        _ErrorManager.Sleep(TimeSpan.FromSeconds(_WaitTime));
                }
            }
            catch (ThreadAbortException)
            {
                
            }
        }

        /// <summary>
        /// Passed through from the uploader.
        /// </summary>
        public string ProcessedFileName { get { return _Uploader.ProcessedFileName; } }

    }
}
