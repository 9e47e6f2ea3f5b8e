/*
 * Runs one virtual-device session on its own worker thread, taking device commands in a loop and
 * answering each one with a completion code. Initialize stores the device, the device set and the
 * configuration and picks backup or restore; BeginCopy starts the thread and EndCopy joins it. In
 * backup, each written block is held in a one-block DataBuffer and passed to ProccessData only
 * when the next block arrives, so the final block can be tagged as the end section. In restore,
 * ProccessData fills each read request. An exception escaping either path aborts the device set
 * and is reported to the error manager.
 */
using System;
using System.Threading;
using TalreRix.AgentBLL.VDI_wrappers;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.ErrorReporter;

namespace TalreRix.AgentBLL.BackupDB
{
    ///-----------------------------------------------------------------------------------------------------
    /// <summary>
    ///   Basic Device thread
    /// </summary>
    ///-----------------------------------------------------------------------------------------------------
    internal class DeviceThread : IDisposable
    {
        /// <summary>
        /// Signature shared by the two block writers; the state is passed by ref so the full-backup
        /// writer can carry its position from one Write command to the next.
        /// </summary>
        private delegate long WriteBackupDataDel(DeviceCommandWrapper deviceCmd, DataBuffer dataBuffer, ref BaseState currentState);
        /// <summary>
        /// In backup it receives each held block with its section type; in restore it must fill the
        /// buffer it is given.
        /// </summary>
        public EventGetData ProccessData;
        /// <summary>
        /// StartProcess, EndProccess and DisposeProcess are invoked without a null check, so they
        /// must be assigned before the restore path runs, or before a backup runs with ProccessData
        /// set.
        /// </summary>
        public VoidDel EndProccess;
        public VoidDel StartProcess;
        public VoidDel DisposeProcess;
        /// <summary>
        /// Set by Initialize and read by ThreadStart to choose between BackupData and RestoreData.
        /// </summary>
        public OperationType OperationType;
        private bool isDisposed = false;
        private VirtualDeviceWrapper device = null;
        private VirtualDeviceSetWrapper deviceSet = null;
        private Thread thread;
        private ConfigurationBackup _Configuration;
        private IErrorManager _ErrorManager;
        /// <summary>
        /// Chosen by BackupData_Body at the start of each backup run.
        /// </summary>
        private WriteBackupDataDel _BackupDataWriter;
        /// <summary>
        /// Конструктор
        /// </summary>
        public DeviceThread(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;            
        }
        /// <summary>
        /// Инициализация класса
        /// </summary>
        /// <param name="device">Ресурс устройства</param>
        /// <param name="deviceSet"></param>
        /// <param name="configuration">Параметры копирования</param>
        public void Initialize(VirtualDeviceWrapper device, VirtualDeviceSetWrapper deviceSet, ConfigurationBackup configuration)
        {
            this.device = device;
            this.deviceSet = deviceSet;
            _Configuration = configuration;
            // This flag only decides the direction; the choice between full and transaction-log
            // backup is made later from _Configuration.OperationType.
            if (configuration.IsBackupOperation)
            {
                OperationType = OperationType.Backup;
            }
            else
            {
                OperationType = OperationType.Restore;
            }
        }

        /// <summary>
        /// Запуск потока копирования данных
        /// </summary>
        public void BeginCopy()
        {
            // Initialize must run first, because ThreadStart reads device, deviceSet and
            // OperationType.
            thread = new Thread(ThreadStart);
            thread.Start();
        }

        public void EndCopy()
        {
            // Must follow BeginCopy, since thread is only assigned there.
            thread.Join();
        }

        /// <summary>
        /// Данные поготовки операции копирования для выполняемого потока
        /// </summary>
        private void ThreadStart()
        {
            try
            {
                // One command object is reused for every GetCommand call of the session.
                DeviceCommandWrapper deviceCmd = new DeviceCommandWrapper();

                if (OperationType == OperationType.Backup)
                {
                    BackupData(device, deviceCmd);
                }
                else
                {
                    RestoreData(device, deviceCmd);
                }             
            }
            catch (Exception x)
            {
                // The abort is best effort: its own failure is swallowed so that the original
                // exception still reaches the error manager.
                try
                {
                    deviceSet.SignalAbort();
                }
                catch
                {
                }
                _ErrorManager.AddError(x);
            }
        }

        
        private void RestoreData(VirtualDeviceWrapper device, DeviceCommandWrapper deviceCmd)
        {
            //NOTE: restore thread is simple (flat) :(
            this.StartProcess();
            while (device.GetCommand(deviceCmd, false))
            {
                // When the retry flag is set, no command was delivered, so the loop asks again
                // without completing anything.
                if (deviceCmd.RetryGetCommand)
                    continue;

                CompletionCodeWrapper cc = new CompletionCodeWrapper();
                // normally, we'll return this error.

                cc.Value = CompletionCodeWrapper.DiskFull;
                uint bytesTransferred = 0;

                try
                {
                    switch ((DeviceCommandCodeWrapper)deviceCmd.CommandCode)
                    {
                        case DeviceCommandCodeWrapper.Read:

                            // A fresh buffer of the requested size is filled by the callback and
                            // then handed to the command through RestorePortion; no section type
                            // is known on this path.
                            byte[] buffer = new byte[deviceCmd.DataSize];
                            this.ProccessData(buffer, (int)deviceCmd.DataSize, BackupSectionType.Unknown);
                            deviceCmd.RestorePortion(buffer, (int)deviceCmd.DataSize);
                            bytesTransferred = deviceCmd.DataSize;

                            // bytesTransferred always equals DataSize, so a zero-size request is
                            // answered with HandleEof and any other size with Success.
                            if (bytesTransferred > 0)
                                cc.Value = CompletionCodeWrapper.Success;
                            else
                                cc.Value = CompletionCodeWrapper.HandleEof;

                            break;
                        case DeviceCommandCodeWrapper.ClearError:
                            cc.Value = CompletionCodeWrapper.Success;
                            break;
                        case DeviceCommandCodeWrapper.Flush:
                            cc.Value = CompletionCodeWrapper.Success;
                            break;
                        default:
                            // The finally block below still completes this command with DiskFull
                            // before the exception reaches ThreadStart.
                            throw new ArgumentException(String.Format("Unknown command: {0}", deviceCmd.CommandCode));
                    }
                }
                finally
                {
                    // Every command that was fetched is completed exactly once, whether the switch
                    // succeeded or threw.
                    device.CompleteCommand(deviceCmd, cc, deviceCmd.DataSize, 0);
                }

            }
            // Reached only when the loop ends normally; unlike backup, an exception here skips
            // both callbacks.
            this.EndProccess();
            this.DisposeProcess();
        }

        /// <summary>
        /// Создание резервной копии БД
        /// </summary>
        private void BackupData(VirtualDeviceWrapper device, DeviceCommandWrapper deviceCmd)
        {

            // With no data callback set, backup does nothing at all, not even StartProcess.
            if (!ReferenceEquals(this.ProccessData, null))
            {
                try
                {
                    DateTime dtStart = DateTime.Now;
                    StartProcess();
                    long size = BackupData_Body(device, deviceCmd, _Configuration.OperationType);
                    double time = (DateTime.Now - dtStart).TotalMilliseconds;

                    _ErrorManager.DataCollector.StartTrace();
                    _ErrorManager.Log("Backup size: {0} bytes", size);
                    _ErrorManager.Log("Backup time: {0} milliseconds", time);
                    // Guards the division when the measured time is zero.
                    if (time > 0)
                    {
                        _ErrorManager.Log("Backup speed: {0} Kbytes/s", ((double)size / time) * 1.024);
                    }
                    _ErrorManager.DataCollector.StopTrace();

                    // EndProccess is timed separately and written to the text log.
                    dtStart = DateTime.Now;
                    EndProccess();
                    time = (DateTime.Now - dtStart).TotalMilliseconds;
                    TextLogWriter.Inst.Log(string.Format("Create DB time: {0} milliseconds", time));
                }
                finally
                {
                    // DisposeProcess runs even if the body or EndProccess throws; the exception
                    // then goes on to ThreadStart.
                    DisposeProcess();
                }
                                
            }
        }

        private long BackupData_Body(VirtualDeviceWrapper device, DeviceCommandWrapper deviceCmd, OperationType revBackupType)
        {
            BackupStateSet backupStates = new BackupStateSet();
            BaseState state = null;
            // A full backup starts in the Metadata state; the log writer ignores the state, so it
            // stays null.
            if (revBackupType == OperationType.Backup)
            {
                state = backupStates.GetState(BackupSectionType.Metadata);
                _BackupDataWriter = ProcessDataForFullBackup;
            }
            else
            {
                _BackupDataWriter = ProcessDataForTransLogBackup;
            }
            // Sums DataSize over all Write commands and is returned as the backup size.
            long rev = 0;

            // Survives across loop iterations so that each block can be held back until the next
            // one arrives.
            DataBuffer dataBuffer = new DataBuffer();
            while (device.GetCommand(deviceCmd, true))
            {
                if (deviceCmd.RetryGetCommand)
                    continue;

                CompletionCodeWrapper cc = new CompletionCodeWrapper();
                // normally, we'll return this error.

                cc.Value = CompletionCodeWrapper.DiskFull;
                try
                {
                    // Records every command code received in the data collector.
                    _ErrorManager.DataCollector.AddSingleValue("Code" + ((int)deviceCmd.CommandCode).ToString(),"");
                    switch ((DeviceCommandCodeWrapper)deviceCmd.CommandCode)
                    {
                        case DeviceCommandCodeWrapper.Write:
                            rev += _BackupDataWriter(deviceCmd, dataBuffer, ref state);                            
                            cc.Value = CompletionCodeWrapper.Success;
                            break;
                        case DeviceCommandCodeWrapper.ClearError:
                        // ClearError and Flush are acknowledged without touching the held data.
                        case DeviceCommandCodeWrapper.Flush:
                            cc.Value = CompletionCodeWrapper.Success;
                            break;
                        default:
                            throw new ArgumentException(String.Format("Unknown command: {0}", deviceCmd.CommandCode));
                    }
                }
                finally
                {
                    device.CompleteCommand(deviceCmd, cc, deviceCmd.DataSize, 0);
                }
            }
            _ErrorManager.DataCollector.AddSingleValue("Type" + ((int)BackupSectionType.LogAndMetadataEnd).ToString(), "");
            _ErrorManager.DataCollector.AddSingleValue("BackupSize", rev.ToString());
            // Once the device stops sending commands, the block still held is emitted as
            // LogAndMetadataEnd; if no Write ever arrived, Data is null and Size is 0.
            this.ProccessData(dataBuffer.Data, dataBuffer.Size, BackupSectionType.LogAndMetadataEnd);
            return rev;
        }

        private long ProcessDataForTransLogBackup(DeviceCommandWrapper deviceCmd, DataBuffer dataBuffer, ref BaseState currentState)
        {
            // Example: blocks A, B and C arrive. A is only stored; B sends A as LogAndMetadata and
            // stores B; C sends B and stores C; BackupData_Body then sends C as the end section.
            if (dataBuffer.HasData)
            {
                this.ProccessData(dataBuffer.Data, dataBuffer.Size, BackupSectionType.LogAndMetadata);
            }
            dataBuffer.SetData(deviceCmd.Data, (int)deviceCmd.DataSize);

            return deviceCmd.DataSize;
        }

        private long ProcessDataForFullBackup(DeviceCommandWrapper deviceCmd, DataBuffer dataBuffer, ref BaseState currentState)
        {
            // The block is scanned with the current state; if that state's section is not present,
            // the state moves forward once and the same block is scanned again.
            currentState.FindMarks(deviceCmd.Data, deviceCmd.DataSize);
            if (!currentState.PresentInBackup)
            {
                currentState = currentState.GetNextState();
                currentState.FindMarks(deviceCmd.Data, deviceCmd.DataSize);
            }
            // The previously held block is emitted with the type of the state matched for the
            // current block.
            if (dataBuffer.HasData)
            {
                _ErrorManager.DataCollector.AddSingleValue("Type" + ((int)currentState.BlockType).ToString(), "");
                this.ProccessData(dataBuffer.Data, dataBuffer.Size, currentState.BlockType);
            }
            dataBuffer.SetData(deviceCmd.Data, (int)deviceCmd.DataSize);
            // The state advances after every block, so the next call starts from the following
            // state.
            currentState = currentState.GetNextState();

            return deviceCmd.DataSize;
        }

        /// <summary>
        /// Структура для задержки передачи данных.
        /// </summary>
        public class DataBuffer
        {
            /// <summary>
            /// Null until the first SetData call, which is what HasData tests.
            /// </summary>
            public byte[] Data { get; private set; }
            public int Size { get; private set; }

            public bool HasData { get { return Data != null; } }

            public void SetData(byte[] data, int size)
            {
                // A new array is allocated and size bytes are copied on each call, so the held
                // block does not depend on later contents of the source array.
                Data = new byte[size];
                Buffer.BlockCopy(data, 0, Data, 0, size);
                Size = size;
            }
        }

        #region Disposing

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finalizer path clears no references; it only sets the flag.
        /// </summary>
        ~DeviceThread()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only drops the references to the device and the device set; the wrappers themselves are
        /// not disposed here.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (device != null)
                    {
                        device = null;
                    }

                    deviceSet = null;
                 
                }
            }
            // Set on every call, so later calls skip the body.
            isDisposed = true;
        }
        #endregion
    }
}
