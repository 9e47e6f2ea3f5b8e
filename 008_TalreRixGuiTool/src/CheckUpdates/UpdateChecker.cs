/*
 * Decides whether to ask a remote auth service for a newer application version, and runs that
 * check. NeedCheckUpdates reads the last-check date from the per-user registry key, sets the
 * shared _NeedToCheck gate and, depending on CheckType, may ask the user. DoIt then calls the
 * service and saves the dates only if that call succeeds. Results are exposed through NeedUpdate,
 * UpdateInfo and LastCheckDate. The gate starts false, so DoIt(false) does nothing until
 * NeedCheckUpdates has run.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using TalreRix.SharedLocalBLL;
using CloudBLL;
using CloudBLL.BLL;
using TalreRix.GuiTool.Ums;
using System.Net;

namespace TalreRix.GuiTool.CheckUpdates
{
    public class UpdateChecker
    {
        const int ProductId = 0;
        bool _FirstLaunch = false;
        string _Server_LastCheckDate = null;
        /// <summary>
        /// Cast to int and read as the number of days between checks; EveryTime is handled
        /// separately in ReadOptions.
        /// </summary>
        private ECheckUpdateFrequency CheckFrequency = 0;
        bool _NeedToCheck = false;
        public bool NeedUpdate { get; private set; }
        public EUpdateCheckType CheckType { get; private set; }
        public DateTime LastCheckDate { get; private set; }
        public String Password { get; private set; }
        public NewVersionInfo UpdateInfo { get; private set; }

        private readonly IServiceManager ServiceWrapper;
        public UpdateChecker(ECheckUpdateFrequency checkFrequency, IServiceManager serviceManager)
            : this(checkFrequency, EUpdateCheckType.SilentCheck, serviceManager)
        {
        }

        public UpdateChecker(ECheckUpdateFrequency checkFrequency, EUpdateCheckType checkType, IServiceManager serviceManager)
        {
            LastCheckDate = DateTime.MinValue;
            ServiceWrapper = serviceManager;
            CheckType = checkType;
            CheckFrequency = checkFrequency;
        }
        /// <summary>
        /// Compares the versions numerically, component by component, through System.Version, so
        /// 1.2.10 counts as newer than 1.2.9 even though it sorts lower as text. Equal versions
        /// give false, and a malformed string throws from the Version constructor.
        /// </summary>
        private bool needUpdate(string nowVersion, string offeredVersion)
        {
            Version actual = new Version(nowVersion);
            Version offered = new Version(offeredVersion);
            return offered.CompareTo(actual) > 0;
        }
        /// <summary>
        /// Reads the stored options again, then sends the running version with the agent id and
        /// auth service URL taken from SdfCommunicator. A Failure result becomes a WebException, so
        /// NeedUpdate and UpdateInfo are not set and DoIt skips SaveOptions.
        /// </summary>
        private void CheckUpdate()
        {
            ReadOptions();

            SdfCommunicator sdfCommunicator = new SdfCommunicator(ServiceWrapper);
            string authServiceUrl = (string)sdfCommunicator.GetOption((int)SdfCommunicator.Options.AuthServiceUrl);
            Guid agentId = (Guid)sdfCommunicator.GetOption<Guid>((int)SdfCommunicator.Options.AgentId);
            ServiceFactory factory = new ServiceFactory();
            var authService = factory.CreateAuthServiceAdapter(String.Empty, String.Empty, agentId, authServiceUrl);
            CheckUpdateResponse response = authService.CheckUpdates(agentId, ProductId, TalreRix.SharedLocalBLL.AppInfo.Version);

            if (response.Type == ResultType.Failure)
            {
                throw new WebException(TalreRix.SharedLocalBLL.Ums.UmsResultManager.GetShortErrorMessage(response.FailReason));
            }
            UpdateInfo = response.VersionInfo;
            NeedUpdate = needUpdate(TalreRix.SharedLocalBLL.AppInfo.Version, response.VersionInfo.NewAgentVersion);
            // Set only after a successful reply; once SaveOptions writes it, the check interval
            // starts again.
            LastCheckDate = DateTime.Now;
        }
        private void ReadOptions()
        {
            using (RegistryKey regKey = RegistryWorker.Instance.GetRegistryKeyForUser())
            {
                string lastCheckDate = RegistryWorker.Instance.GetStringValue(regKey, "LastCheckDate", string.Empty);

                if (lastCheckDate.Length == 0)
                    LastCheckDate = DateTime.MinValue;
                else
                {
                    DateTime dateValue;

                    // Parsing with the invariant culture matches the format SaveOptions writes, so
                    // the value round-trips under any user culture. Days truncates toward zero, so
                    // a date up to a day ahead is kept, while an unparsable date or one a full day
                    // or more ahead falls back to MinValue.
                    if (DateTime.TryParse(lastCheckDate, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dateValue) && DateTime.Now.Subtract(dateValue).Days >= 0)
                        LastCheckDate = dateValue;
                    else
                        LastCheckDate = DateTime.MinValue;
                }

                var timePassedFromTheLastCheck = DateTime.Now.Subtract(LastCheckDate);
                if (CheckFrequency == ECheckUpdateFrequency.EveryTime)
                {
                    _NeedToCheck = true;
                }
                else
                {
                    // Example: frequency 7 with the last check 8 days ago gives 8 >= 7, so a check
                    // is due. A MinValue date yields a span of hundreds of thousands of days, so a
                    // missing or rejected date makes a check due.
                    _NeedToCheck = timePassedFromTheLastCheck.Days >= (int) CheckFrequency;
                }
                _Server_LastCheckDate = RegistryWorker.Instance.GetStringValue(regKey, "Server_LastCheckDate", string.Empty);
                _FirstLaunch = string.IsNullOrEmpty(_Server_LastCheckDate);
            }
        }
        private void SaveOptions()
        {
            using (RegistryKey regKey = RegistryWorker.Instance.GetRegistryKeyForUser())
            {
                regKey.SetValue("LastCheckDate", LastCheckDate.ToString(DateTimeFormatInfo.InvariantInfo));
                regKey.SetValue("Server_LastCheckDate", _Server_LastCheckDate);
            }
        }
        /// <summary>
        /// force sets the gate and switches to SilentCheck, bypassing both the interval and the
        /// confirmation prompt. Exceptions from the service call propagate, and in that case
        /// nothing is saved.
        /// </summary>
        public void DoIt(bool force)
        {
            if (force)
            {
                _NeedToCheck = true;
                CheckType = EUpdateCheckType.SilentCheck;
            }
            if (!_NeedToCheck)
                return; //checking not now!
            CheckUpdate();
            SaveOptions();
        }
        /// <summary>
        /// Returns true only when the interval has passed and CheckType allows a check; for
        /// AskBeforeCheck the user's Yes or No decides. Any CheckType other than AskBeforeCheck and
        /// NoCheck is treated as a silent check.
        /// </summary>
        public bool NeedCheckUpdates()
        {
            ReadOptions();
            if (!_NeedToCheck)
                return false;

            switch (CheckType)
            {
                case EUpdateCheckType.AskBeforeCheck:
                    return AskForChecking();

                case EUpdateCheckType.NoCheck:
                    return false;

                default: // EUpdateCheckType.SilentCheck
                    return true;
            }
        }
        private bool AskForChecking()
        {
            DialogResult dlgRes = CommonMessageBox.Show(String.Format("The availability of new version of {0} will be tested now. Continue?", TalreRix.SharedLocalBLL.AppInfo.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, true);

            // save options if need
            if (CommonMessageBox.Results.DontShowInFuture)
            {
                // Ticking the dialog's don't-show option switches this instance to SilentCheck, so
                // later calls skip the prompt; the answer given here still decides this call.
                CheckType = EUpdateCheckType.SilentCheck;
                SaveOptions();
            }

            return dlgRes == DialogResult.Yes;
        }

        #region Support

        private static string base64Decode(String psInput)
        {

            UTF8Encoding oUTF8Encoding = new UTF8Encoding();
            Decoder oDecoder = oUTF8Encoding.GetDecoder();
            try
            {
                // Decode the source string into a byte array.
                byte[] byteBuffer = Convert.FromBase64String(psInput);

                // Calculate the number of characters the Decoder will generate.
                Int32 lenOfCharsBuffer = oDecoder.GetCharCount(byteBuffer, 0, byteBuffer.Length);
                // Create a character array to hold the generated characters.
                char[] charsBuffer = new char[lenOfCharsBuffer];

                // Tell the Decoder to do it's job.
                oDecoder.GetChars(byteBuffer, 0, byteBuffer.Length, charsBuffer, 0);

                // Create a new String from the newly populated character array.
                string strResults = new string(charsBuffer);

                return strResults;
            }
            catch
            {
                return psInput;
            }
        }

        #endregion
    }
}
