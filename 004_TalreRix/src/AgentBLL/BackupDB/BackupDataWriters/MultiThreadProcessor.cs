/*
 * Runs a backup write chain as a pipeline of threads joined by buffer streams. CreateNodes puts an
 * input buffer at the head, which is TopChainNode. For each enabled stage it queues a thread that
 * reads fragments from the previous buffer and writes them through that stage's stream into a new
 * buffer. A final thread drains the last buffer into the repository or into a stream the caller
 * supplies. StartProcess starts the threads queued by CreateNodes, and EndProcess_Body then pushes
 * an empty end fragment, waits for the threads and reports whether the run succeeded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Streams;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB.BackupDataWriters {
        public class MultiThreadProcessor : BaseProcessor, IDisposable {
                /// <summary>
                /// Parallel to _ThreadArgs: the thread at index i is started with the argument pair
                /// at index i, so both lists must always grow together.
                /// </summary>
                private readonly List<Thread> _Threads;
                private readonly List<object[]> _ThreadArgs;
                /// <summary>
                /// Holds every buffer in chain order. Index 0 is the input buffer reached through
                /// TopChainNode, and the last entry is the input of whichever stage is added next.
                /// </summary>
                private readonly List<BufferStream> BufferStreams;
                /// <summary>
                /// Failure from any pipeline thread. It is written and read under _SyncRoot, and a
                /// later failure overwrites an earlier one.
                /// </summary>
                private Exception _ExceptionInThread;
                private readonly object _SyncRoot = new object();

                public MultiThreadProcessor(IErrorManager errorManager) {
                        _ErrorManager = errorManager;
                        BufferStreams = new List<BufferStream>();
                        _Threads = new List<Thread>();
                        _ThreadArgs = new List<object[]>();
                }

                /// <summary>
                /// Builds the same threaded pipeline but ends it in lastStream instead of
                /// repository storage. The Save flag is not consulted, and null is returned because
                /// no repository stream is created.
                /// </summary>
                public RepoWritingStream CreateNodes(string passPhrase, ChainNode chainNodes, IWritableStream lastStream) {
                        CreateInputBuffer();
                        if((chainNodes & ChainNode.Compress) != 0) {
                                CreateCompressStream(_ThreadArgs);
                        }
                        if((chainNodes & ChainNode.Encrypt) != 0) {
                                CreateEncryptStream(passPhrase, _ThreadArgs);
                        }
                        CreateLastStream(lastStream, _ThreadArgs);
                        return null;
                }

                /// <summary>
                /// Example: Compress|Encrypt gives buffers B0, B1 and B2 and three threads: B0 to
                /// compress to B1, B1 to encrypt to B2, and B2 to the repository stream. With no
                /// stage flags, only B0 and the repository thread exist.
                /// </summary>
                public override RepoWritingStream CreateNodes(string storagePath, string passPhrase, ChainNode chainNodes, string virtualDeviceName, RevBackupType revBackupType) {
                        CreateInputBuffer();
                        if((chainNodes & ChainNode.Compress) != 0) {
                                CreateCompressStream(_ThreadArgs);
                        }
                        if((chainNodes & ChainNode.Encrypt) != 0) {
                                CreateEncryptStream(passPhrase, _ThreadArgs);
                        }
                        return CreateRepoStream(storagePath, chainNodes, _ThreadArgs, virtualDeviceName, revBackupType);
                }

                /// <summary>
                /// Queues the final thread, which copies fragments from the newest buffer straight
                /// into the caller's stream.
                /// </summary>
                private void CreateLastStream(IWritableStream lastStream, List<object[]> threadArgs) {
                        var nextStream = lastStream;
                        threadArgs.Add(new object[] {
                                BufferStreams[BufferStreams.Count - 1],
                                nextStream
                        });
                        _Threads.Add(new Thread(ThreadFunction) { Name = "Last" });
                }

                /// <summary>
                /// Creates the head buffer. Callers write into TopChainNode, and the first queued
                /// thread reads from it.
                /// </summary>
                private void CreateInputBuffer() {
                        const int BUFFER_SIZE = 131072;
                        var bufferStream = new BufferStream(BUFFER_SIZE, "SQL Server-...");
                        BufferStreams.Add(bufferStream);
                        TopChainNode = bufferStream;
                }

                /// <summary>
                /// Queues the final thread, which drains the newest buffer into the saving stream,
                /// or into a PsevdoStream when Save is not set. The result is null when the chosen
                /// stream is not a RepoWritingStream.
                /// </summary>
                private RepoWritingStream CreateRepoStream(string storagePath, ChainNode chainNodes, List<object[]> threadArgs, string virtualDeviceName, RevBackupType revBackupType) {
                        IWritableStream repoStream;
                        if((chainNodes & ChainNode.Save) != 0) {
                                repoStream = TalreRix.AgentBLL.BackupDB.Streams.ChainStreamCreator.GetSavingStream(storagePath, virtualDeviceName, revBackupType, _ErrorManager);
                        } else {
                                repoStream = new TalreRix.AgentBLL.BackupDB.Streams.PsevdoStream();
                        }
                        threadArgs.Add(new object[] {
                                BufferStreams[BufferStreams.Count - 1],
                                repoStream
                        });
                        _Threads.Add(new Thread(ThreadFunction) { Name = "repo stream" });
                        return repoStream as RepoWritingStream;
                }

                /// <summary>
                /// The thread arguments take the current last buffer as input before the new buffer
                /// is appended. This stage therefore reads from its predecessor and writes into its
                /// own buffer; swapping the two Add calls would make it read its own output.
                /// </summary>
                private void CreateEncryptStream(string passPhrase, List<object[]> threadArgs) {
                        var threadName = "encrypt-...";
                        const int BUFFER_SIZE = 131072;
                        var bufferStream = new BufferStream(BUFFER_SIZE, threadName);
                        // Throws ArgumentException for a null or empty passphrase. It throws a
                        // plain Exception carrying CryptoParamsLoader.ErrorMessage when loading
                        // the key parameters leaves an error message.
                        if(string.IsNullOrEmpty(passPhrase)) {
                                throw new ArgumentException("Empty passphrase.");
                        }
                        var cryptoKey = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
                        if(!string.IsNullOrEmpty(CryptoParamsLoader.ErrorMessage)) {
                                throw new Exception(CryptoParamsLoader.ErrorMessage);
                        }

                        var encryptWritingStream = TalreRix.AgentBLL.BackupDB.Streams.ChainStreamCreator.GetCryptoWritingStream(bufferStream, cryptoKey, _ErrorManager);
                        threadArgs.Add(new object[] {
                                BufferStreams[BufferStreams.Count - 1],
                                encryptWritingStream
                        });
                        _Threads.Add(new Thread(ThreadFunction) { Name = threadName });
                        BufferStreams.Add(bufferStream);
                }

                /// <summary>
                /// Uses the same wiring as the encrypt stage: it reads from the current last
                /// buffer, compresses into a new buffer, and then appends that buffer.
                /// </summary>
                private void CreateCompressStream(List<object[]> threadArgs) {
                        var threadName = "compress-...";
                        const int BUFFER_SIZE = 131072;
                        var bufferStream = new BufferStream(BUFFER_SIZE, threadName);
                        var compressWritingStream = TalreRix.AgentBLL.BackupDB.Streams.ChainStreamCreator.GetCompressWritingStream(_ErrorManager, bufferStream);
                        threadArgs.Add(new object[] {
                                BufferStreams[BufferStreams.Count - 1],
                                compressWritingStream
                        });
                        _Threads.Add(new Thread(ThreadFunction) { Name = threadName });
                        BufferStreams.Add(bufferStream);
                }

                /// <summary>
                /// Pump loop for one stage. The terminating null or zero-length fragment is still
                /// written onward before the loop ends, so the end marker reaches the next stage
                /// and stops that thread in turn.
                /// </summary>
                private void ThreadFunction(object data) {
                        try {
                                var args = (object[])data;
                                var readStream = (BufferStream)args[0];
                                var writeStream = (IWritableStream)args[1];
                                FragmentData fragmentData;

                                do {
                                        fragmentData = readStream.ReadFragment();
                                        writeStream.WriteFragment(fragmentData);
                                        readStream.ReleaseBuffer();
                                }
                                while(fragmentData != null && fragmentData.Length != 0);
                        }
                        catch(Exception ex) {
                                lock(_SyncRoot) {
                                        _ExceptionInThread = ex;
                                }
                                // Disposes every buffer in the pipeline, not only the pair this
                                // thread was given.
                                foreach(var buffer in BufferStreams) {
                                        buffer.Dispose();
                                }
                        }
                }

                /// <summary>
                /// Starts the queued threads in creation order, each with its own argument pair.
                /// Call it once, after CreateNodes; starting a Thread twice throws.
                /// </summary>
                public void StartProcess() {
                        for(var i = 0; i < _Threads.Count; i++) {
                                _Threads[i].Start(_ThreadArgs[i]);
                        }
                }

                public bool EndProcess_Body(bool forceRollback) {
                        if(TopChainNode != null) {
                                // An empty fragment written to the head buffer is the end-of-data
                                // marker. Each stage passes it along before its thread exits.
                                var lastFragment = new FragmentData(new byte[] { }, 0, BackupSectionType.Unknown);
                                TopChainNode.WriteFragment(lastFragment);
                        }

                        // A thread that had to be aborted forces failure, whatever errors are
                        // recorded.
                        if(!WaitOrStopThreads()) {
                                forceRollback = true;
                        }
                        bool hasFailed;
                        if(forceRollback) {
                                hasFailed = true;
                        }
                        else {
                                // Without a forced rollback, success needs no thread exception and
                                // no errors already in the error manager. The thread exception is
                                // copied into the error manager only on this path.
                                lock(_SyncRoot) {
                                        hasFailed = _ExceptionInThread != null || _ErrorManager.HasErrors;
                                        // The revision is rolled back; the caller learns why from the error manager.
                                        if(_ExceptionInThread != null) {
                                                _ErrorManager.AddError(_ExceptionInThread);
                                        }
                                }
                        }
                        return !hasFailed;
                }

                /// <summary>
                /// Only waits for or aborts threads; the buffers and stage streams are not disposed
                /// here.
                /// </summary>
                public void Dispose() {
                        WaitOrStopThreads();
                }

                /// <summary>
                /// Joins each thread that is neither stopped nor unstarted for up to 20000 ms, and
                /// aborts it if it has not finished. Returns false if any thread was aborted.
                /// </summary>
                private bool WaitOrStopThreads() {
                        var result = false;
                        foreach(var thread in _Threads) {
                                if(thread.ThreadState != ThreadState.Stopped && thread.ThreadState != ThreadState.Unstarted) {
                                        var fin = thread.Join(20000);
                                        if(!fin) {
                                                thread.Abort();
                                                result = true;
                                        }
                                }
                        }
                        return !result;
                }
        }
}
