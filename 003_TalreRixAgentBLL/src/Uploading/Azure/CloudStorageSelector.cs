/*
 * Fetches the cloud storages offered by UMS, speed-tests them, reports the results back to UMS and
 * chooses one as the agent's current storage. GetStorageList logs in, caches the returned storages
 * in UmsStorages by id and mirrors them into the configuration's storage list. RunStorageSpeedTest
 * can only test storages found in that cache, so the list must be fetched first. Each UMS call
 * opens its own adapter and handshake, records failures in the core error manager and reports them
 * as a message. AutoSelectStorage chains these steps: it tests each untested storage, saves its
 * results and selects the storage with the highest upload speed.
 */
using System;
using System.Collections.Generic;
using TalreRix.AgentBLL.FilesSync;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Azure.SpeedTest;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums;
using CloudBLL.BLL;
using UmsForAgent;

namespace TalreRix.AgentBLL.Uploading.Azure
{
    /// <summary>
    /// Provides getting, test, saving and selecting storage.
    /// Wraps standard operations with UMS.
    /// </summary>
    public class CloudStorageSelector
    {
        /// <summary>
        /// Size of the speed-test payload: 1024 * 1024 * 5 = 5,242,880 bytes; it is also reported
        /// to UMS as the size of every saved result.
        /// </summary>
        private const int I_TEST_DATA_SIZE = 1024 * 1024 * 5;

        private readonly ServiceCore _service;
        /// <summary>
        /// Last storage list received from UMS, keyed by storage id; GetStorageList rebuilds it and
        /// RunStorageSpeedTest reads it, both under _syncRoot.
        /// </summary>
        public readonly Dictionary<int, StorageInfo> UmsStorages;

        public CloudStorageSelector(ServiceCore service)
        {
            _service = service;
            UmsStorages = new Dictionary<int, StorageInfo>();
        }

        /// <summary>
        /// Gets a list of available storages from UMS and converts
        /// it into CloudStorageInfo list.
        /// </summary>
        /// <returns>A list of available storages.</returns>
        public CloudStorageInfo[] GetStorageList()
        {
            const AgentConnectionReason reason = AgentConnectionReason.Settings;
            var settings = _service.Settings;
            var errorManager = _service.CoreErrorManager;
            var sqlVersion = 1;
            var uploader = new UploadFileUmsAdapter(settings, errorManager, null, sqlVersion, false);

            // If login or handshake fails, the error is recorded and the list already saved in the
            // configuration is returned instead, so callers still get the last known storages
            // while UmsStorages is left untouched.
            var handShakeResult = uploader.LoginAndHandshake(reason);
            if (handShakeResult.Type != ResultType.Succeeded)
            {
                var message = UmsResultManager.GetShortErrorMessage(handShakeResult.FailReason);
                _service.CoreErrorManager.AddError(message);
                return _service.Settings.Configuration.CloudStorageList;
            }

            var result = uploader.GetAvailableStorages();
            if (result.Type != ResultType.Succeeded)
            {
                var message = UmsResultManager.GetShortErrorMessage(result.FailReason);
                _service.CoreErrorManager.AddError(message);
                return _service.Settings.Configuration.CloudStorageList;
            }

            // The cache is cleared and refilled as a whole under the lock, so a concurrent
            // RunStorageSpeedTest sees either the old or the new set; when UMS returns the same id
            // twice, the later entry replaces the earlier one.
            lock (_syncRoot)
            {
                UmsStorages.Clear();

                for (var i = 0; i < result.Data.Length; i++)
                {
                    var storage = result.Data[i];
                    if (!UmsStorages.ContainsKey(storage.Id))
                    {
                        UmsStorages.Add(storage.Id, storage);
                    }
                    else
                    {
                        UmsStorages[storage.Id] = storage;
                    }
                }
            }

            var list = CloudStorageInfo.CreateFromUmsStorageList(result.Data);
            // The configuration is written only when the converted list differs from the stored
            // one according to EqualsList.
            if (!CloudStorageInfo.EqualsList(_service.Settings.Configuration.CloudStorageList, list))
            {
                _service.Settings.Configuration.CloudStorageList = list;
            }

            return CloudStorageInfo.CreateFromUmsStorageList(result.Data);
        }

        /// <summary>
        /// Uploads and downloads predefined data with measurement of the speed.
        /// </summary>
        /// <param name="storage">Storage.</param>
        /// <returns>Empty string if sucessful, or error message, if error occured.</returns>
        public string RunStorageSpeedTest(CloudStorageInfo storage)
        {
            StorageInfo umsstorage;
            lock (_syncRoot)
            {
                // An id missing from the cache, for example because GetStorageList has not yet
                // succeeded, yields an error message instead of a test.
                umsstorage = UmsStorages.ContainsKey(storage.Id) ? UmsStorages[storage.Id] : null;
            }
            if (umsstorage == null)
            {
                return string.Format("Invalid storage id = {0}", storage.Id);
            }

            // Results are written into the passed storage only when the tester reports no error
            // message; on failure its speeds and WasTested flag keep their previous values.
            var speedtester = new StorageSpeedTester(I_TEST_DATA_SIZE, _service.CoreErrorManager);
            speedtester.Run(umsstorage.ServiceContainerUrl, umsstorage.TestBlobName);

            if (!string.IsNullOrEmpty(speedtester.ErrorMessage))
            {
                return speedtester.ErrorMessage;
            }

            storage.UploadSpeed = speedtester.UploadSpeed;
            storage.DownloadSpeed = speedtester.DownloadSpeed;
            storage.WasTested = true;

            return string.Empty;
        }

        /// <summary>
        /// Sends test values to UMS.
        /// </summary>
        /// <param name="storages">Tested storages.</param>
        /// <returns>Empty string if sucessful, or error message, if error occured.</returns>
        public string SaveSpeedTestInfo(params CloudStorageInfo[] storages)
        {
            var umsAdapter = new UploadFileUmsAdapter(_service.Settings, _service.CoreErrorManager, null, 1, false);

            var result = umsAdapter.LoginAndHandshake(AgentConnectionReason.Settings);
            if (result.Type != ResultType.Succeeded)
            {
                var message = UmsResultManager.GetShortErrorMessage(result.FailReason);
                _service.CoreErrorManager.AddError(message);
                return message;
            }

            // Every converted entry has its Size set to the 5 MiB test size before all results are
            // sent in one SaveSpeedStats call.
            var stats = CloudStorageInfo.ToUmsStorageList(storages, I_TEST_DATA_SIZE);
            for (var i = 0; i < stats.Length; i++)
            {
                stats[i].Size = I_TEST_DATA_SIZE;
            }

            var ret = umsAdapter.SaveSpeedStats(stats);
            if (ret.Type != ResultType.Succeeded)
            {
                var message = UmsResultManager.GetShortErrorMessage(ret.FailReason);
                _service.CoreErrorManager.AddError(message);
                return message;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sends id of current storage to UMS to switch it in database.
        /// </summary>
        /// <param name="storage">Selected storage.</param>
        /// <returns>Empty string if sucessful, or error message, if error occured.</returns>
        public string SetCurrentStorage(CloudStorageInfo storage)
        {
            var umsAdapter = new UploadFileUmsAdapter(_service.Settings, _service.CoreErrorManager, null, 1, false);

            // This handshake uses the SelectStorage connection reason, unlike the Settings reason
            // used by the other UMS calls here.
            var handshakeResult = umsAdapter.LoginAndHandshake(AgentConnectionReason.SelectStorage);
            if (handshakeResult.Type != ResultType.Succeeded)
            {
                var message = UmsResultManager.GetShortErrorMessage(handshakeResult.FailReason);
                _service.CoreErrorManager.AddError(message);
                return message;
            }

            var result = umsAdapter.SelectStorage(storage.Id);
            if (result.Type != ResultType.Succeeded)
            {
                var message = UmsResultManager.GetShortErrorMessage(result.FailReason);
                _service.CoreErrorManager.AddError(message);
                return message;
            }

            // Local state changes only after UMS accepts the selection: the storage is flagged
            // selected, kept as the configuration's selected storage, and its id is stored in
            // StorageId.
            storage.IsSelected = true;
            _service.Settings.Configuration.SelectedCloudStorage = storage;
            _service.Settings.Configuration.StorageId.SetValue(storage.Id);

            return string.Empty;
        }

        /// <summary>
        /// The lock object is static, so every instance shares it, while the running flag belongs
        /// to each instance.
        /// </summary>
        private static readonly object _syncRoot = new object();
        private bool _AutoSelectStorageRunning;

        /// <summary>
        /// Returns false when an auto-selection on this instance is already running, when no
        /// storage list is available or when an exception occurs. The finally block clears the
        /// running flag on every exit path, so a later call can run again.
        /// </summary>
        public bool AutoSelectStorage()
        {
            lock (_syncRoot)
            {
                if (_AutoSelectStorageRunning)
                    return false;
                _AutoSelectStorageRunning = true;
            }
            _service.CoreErrorManager.Log("Start AutoSelectStorage");

            try
            {
                // The list comes from UMS when the fetch succeeds and otherwise from the
                // configuration, which may hold storages already marked as tested.
                var storagesToPerfomTest = GetStorageList();
                
                if (storagesToPerfomTest == null)
                {
                    _service.CoreErrorManager.Log("CloudStorageList is empty");
                    return false;
                }

                foreach (var storage in storagesToPerfomTest)
                {
                    if (!storage.WasTested)
                    {
                        // Retries the same storage every 3 hours until its test succeeds, with the
                        // storages fetched again before each retry; the loop has no other exit.
                        while (true)
                        {
                            _service.CoreErrorManager.Log("SpeedTest-Start: " + storage.Name);
                            
                            var result = RunStorageSpeedTest(storage);
                            if (string.IsNullOrEmpty(result))
                            {
                                break;
                            }
                            else
                            {
                                _service.CoreErrorManager.Sleep(TimeSpan.FromHours(3));
                                GetStorageList();
                            }
                        }
                        _service.CoreErrorManager.Log("SpeedTest-Finish: " + storage);
                        
                        // Results of each freshly tested storage are sent to UMS at once. Once a
                        // storage id is known, from the features info or from the configuration,
                        // the method returns true without comparing speeds.
                        SaveSpeedTestInfo(storage);

                        if (_service.FeaturesInfo.Info.AgentStorageId > 0 || _service.Settings.Configuration.StorageId.GetValue() > 0)
                            return true;
                    }
                }

                // Picks the storage with the highest upload speed, counting only speeds above
                // zero. Example: speeds 0, 12, 30 give iMin = 2; if every speed is 0, iMin stays
                // -1, no storage is selected, and the method still returns true.
                var iMin = -1;
                var min = 0;
                for (var i = 0; i < storagesToPerfomTest.Length; i++)
                {
                    var storage = storagesToPerfomTest[i];
                    if (storage.UploadSpeed > min)
                    {
                        iMin = i;
                        min = storage.UploadSpeed;
                    }
                }

                if (iMin >= 0)
                {
                    var fastestStorage = storagesToPerfomTest[iMin];
                    // The message returned by SetCurrentStorage is not checked here; that method
                    // already records its failures in the error manager.
                    SetCurrentStorage(fastestStorage);
                }
            }
            catch (Exception ex)
            {
                _service.CoreErrorManager.AddError(ex);
                return false;
            }
            finally
            {
                lock (_syncRoot)
                {
                    _AutoSelectStorageRunning = false;
                }
            }
            return true;
        }
    }
}
