/*
 * Checks for a newer version on a background thread as soon as the dialog is shown, then marshals
 * the result back to the UI thread with Invoke to show either an "Install now" offer or a status
 * message. Clicking Install downloads the update archive with a WebClient, whose completion event
 * starts a second thread that extracts it into the temp folder and records the setup file name in
 * the user registry. The Cancel/OK button acts by stage: it cancels a busy download, aborts a live
 * extraction, or otherwise closes. The caller reads SetupFileName and InstallUpdatesNow after the
 * dialog closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;

using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL;
using TenTec.Windows.iGridLib;
using Timer = System.Windows.Forms.Timer;

namespace TalreRix.GuiTool.CheckUpdates
{
    public partial class CheckUpdatesForm : Form
    {
        /// <summary>
        /// One client serves the whole dialog, so its IsBusy flag tells buttonClose_Click whether a
        /// download is still running.
        /// </summary>
        private WebClient Client = new WebClient();
        /// <summary>
        /// Set in buttonInstall_Click as the download target and read later by extract_file on the
        /// extraction thread.
        /// </summary>
        private string TempZipFileName;

        /// <summary>
        /// Created in the constructor, but ShowDialog_ReadyToInstall can replace it with a checker
        /// supplied by the caller.
        /// </summary>
        private UpdateChecker _Checker;
        private Thread _ThreadCheckUpdates;
        /// <summary>
        /// Stays null until a download completes successfully, so buttonClose_Click tests it for
        /// null before checking IsAlive.
        /// </summary>
        private Thread ExtractThread;

        /// <summary>
        /// Holds the name of the last archive entry extracted, relative to the temp folder; an
        /// empty archive leaves it unchanged.
        /// </summary>
        public string SetupFileName { get; private set; }
        /// <summary>
        /// Becomes true only through buttonOK_Click, which is reachable only after a successful
        /// extraction.
        /// </summary>
        public bool InstallUpdatesNow { get; private set; }

        #region Initialization

        public CheckUpdatesForm(IServiceManager serviceManager)
        {
            InitializeComponent();
            SetTexts();

            _Checker = new UpdateChecker(ECheckUpdateFrequency.Daily, serviceManager);

            LinkHandlers();
        }

        private void SetTexts()
        {
            Text = "Software Update";
            labelTitle.Text = "Checking for Updates...";
            buttonClose.Text = "Cancel";
            labelDescription.Text = 
                string.Format("Looking for a newer version of {0}", AppInfo.Name);
        }

        private void LinkHandlers()
        {
            Shown += CheckUpdatesForm_Shown;

            buttonOK.Click += buttonOK_Click;
            buttonClose.Click += buttonClose_Click;
            buttonInstall.Click += buttonInstall_Click;

            // WebClient raises these events through the synchronization context of the thread that
            // started the download, which is the UI thread here, so the handlers touch controls
            // directly.
            Client.DownloadFileCompleted += Client_DownloadFileCompleted;
            Client.DownloadProgressChanged += Client_DownloadProgressChanged;
        }

        private void CheckUpdatesForm_Shown(object sender, EventArgs e)
        {
            // The check runs off the UI thread so the dialog stays responsive while the marquee
            // bar animates.
            _ThreadCheckUpdates = new Thread(() =>
                {
                    Exception error = null;

                    try
                    {
                        _Checker.DoIt(true);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }

                    // If the form was closed while the check ran, Invoke would throw, so the
                    // result is dropped.
                    if ((IsDisposed) || (!IsHandleCreated))
                        return;

                    Invoke(new MethodInvoker(() => AfterCheckUpdates(error)));
                });

            _ThreadCheckUpdates.Start();
        }

        #endregion

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
            InstallUpdatesNow = true;
        }

        /// <summary>
        /// The first two branches only stop work and leave the form open; the completion handlers
        /// then switch the button text to OK, so a second click closes.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            if (Client.IsBusy)
            {
                CommonMessageBox.Settings.Owner = this;
                if (CommonMessageBox.ShowYesNo("Do you want to stop updating?") == DialogResult.No)
                    return;

                Client.CancelAsync();
            }
            else if (ExtractThread != null && ExtractThread.IsAlive)
            {
                CommonMessageBox.Settings.Owner = this;
                if (CommonMessageBox.ShowYesNo("Do you want to stop updating?") == DialogResult.No)
                    return;

                // Abort raises ThreadAbortException inside extract_file, which reports it with an
                // empty message, and OnExtractFinishFailed shows that as a cancellation.
                ExtractThread.Abort();
            }
            else
                Close();
        }

        private void buttonInstall_Click(object sender, EventArgs e)
        {
            labelTitle.Text = string.Format("Updating {0} to version {1}",
                AppInfo.Name, _Checker.UpdateInfo.NewAgentVersion);
            labelDescription.Text = "Downloading the update...";
            buttonClose.Text = "Cancel";
            buttonInstall.Visible = false;
            progressBar.Visible = true;
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = 0;

            // GetTempFileName creates a file such as tmp1A2B.tmp, and the download goes to the
            // sibling path tmp1A2B.zip.
            TempZipFileName = Path.ChangeExtension(Path.GetTempFileName(), "zip");
            Client.DownloadFileAsync(new Uri(_Checker.UpdateInfo.NewAgentVersionURL), TempZipFileName);
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            labelProgressPercentage.Text = e.ProgressPercentage.ToString() + '%';
            // ProgressPercentage runs from 0 to 100, matching the bar's default range.
            progressBar.Value = e.ProgressPercentage;
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            labelProgressPercentage.Text = string.Empty;

            // Only the branch where the download was neither cancelled nor failed starts
            // extraction; the other two end in a final state whose OK button closes.
            if (e.Cancelled)
            {
                progressBar.Visible = false;
                labelTitle.Text = "The program is not updated";
                labelDescription.Text = "Download was canceled.";
                buttonClose.Text = "OK";
            }
            else if (e.Error != null)
            {
                progressBar.Visible = false;
                labelDescription.Text = "Error while downloading update.";
                labelTitle.Text = "Update Failed";
                buttonClose.Text = "OK";
            }
            else
            {
                labelDescription.Text = "Extracting the update...";
                progressBar.Style = ProgressBarStyle.Marquee;

                ExtractThread = new Thread(extract_file);
                ExtractThread.Start();
            }
        }

        private void AfterCheckUpdates(Exception ex)
        {
            var noErrors = ex == null;

            // Network failures and aborts count as "cannot connect" and go to OnFinish(false); any
            // other exception is reported and the dialog closes.
            if ((!noErrors) && (!(ex is WebException)) && (!(ex is ThreadAbortException)))
            {
                ExceptionManager.TrySendReport(ex, false, string.Empty);
                Close();
            }
            else
                OnFinish(noErrors);
        }

        /// <summary>
        /// Every path ends with the close button reading OK and the bar hidden; the install button
        /// appears only when an update is needed.
        /// </summary>
        private void OnFinish(bool success)
        {
            if (success)
            {
                if (!_Checker.NeedUpdate)
                {
                    labelTitle.Text = "No Updates Found";
                    labelDescription.Text = "There are no updates available.";
                }
                else
                {
                    labelTitle.Text = "New version is available";
                    labelDescription.Text =
                        string.Format(
                            "A new version of the {0} (released at {2}) is available. " +
                            "Click \"Install now\" to download and install the {0} {1}.",
                            AppInfo.Name, 
                            _Checker.UpdateInfo.NewAgentVersion,
                            _Checker.UpdateInfo.NewAgentVersionBuildDate.ToShortDateString()
                            );

                    // The extra warning is appended only when the checker reports that this
                    // version cannot upload revisions.
                    if (!_Checker.UpdateInfo.CanUploadRevisions)
                    {
                        labelDescription.Text += "\r\n" +
                            "We strongly recommend to install the new version of the software, because " +
                            "you cannot upload database backups to the Cloud Storage with this version.";
                    }

                    buttonInstall.Visible = true;
                }
            }
            else
            {
                labelTitle.Text = "No Updates Found";
                labelDescription.Text =
                    "Unable to connect to server to check for updates. Please try again later.";
            }

            buttonClose.Text = "OK";
            progressBar.Visible = false;
        }

        /// <summary>
        /// Runs on ExtractThread and reaches the UI only through Invoke; each entry is validated
        /// just before it is extracted, so entries extracted before the first bad entry remain on
        /// disk.
        /// </summary>
        private void extract_file()
        {
            ZipFile zip = null;
            try
            {
                zip = ZipFile.Read(TempZipFileName);

                var tempPath = Path.GetTempPath();

                foreach (ZipEntry ze in zip)
                {
                    if (!IsInsideFolder(tempPath, ze.FileName))
                        throw new InvalidDataException(
                            string.Format("Invalid entry name in the update archive: {0}", ze.FileName));

                    ze.ExtractWithPassword(tempPath, ExtractExistingFileAction.OverwriteSilently, _Checker.Password);
                    SetupFileName = ze.FileName;
                }

                using (var registryKey = RegistryWorker.Instance.GetRegistryKeyForUser())
                    RegistryWorker.Instance.SetValue(registryKey, "SQLCBAUpdateInstaller", SetupFileName);

                // The registry value is written before the UI reports success, so the caller sees
                // a finished dialog only once the installer name is recorded.
                Invoke(new MethodInvoker(OnExtractFinishSuccess));
            }
            catch (Exception ex)
            {
                // ThreadAbortException comes from the Cancel button, so an empty message is passed
                // to signal cancellation rather than an error; the runtime rethrows it after this
                // block and the finally still disposes the archive.
                if (ex is ThreadAbortException)
                    Invoke(new MethodInvoker(() => OnExtractFinishFailed(string.Empty)));
                else
                    Invoke(new MethodInvoker(() => OnExtractFinishFailed(ex.Message)));
            }
            finally
            {
                if (zip != null)
                    zip.Dispose();
            }
        }

        /// <summary>
        /// Rejects entry names that would resolve outside the base folder. Example: base C:\Temp
        /// becomes C:\Temp\, so "setup.exe" resolves to C:\Temp\setup.exe and passes, while
        /// "..\x.exe" resolves to C:\x.exe and fails. The added trailing separator stops a sibling
        /// such as C:\TempOther from matching the prefix.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string entryName)
        {
            var basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void OnExtractFinishSuccess()
        {
            labelDescription.Text = string.Format(
                "The update is successfully downloaded and extracted. The installation will start " +
                "when you close the {0}. Click \"Install now\" to close the program.", AppInfo.Name);
            progressBar.Visible = false;

            // The OK button now closes the dialog with InstallUpdatesNow set; Close only closes,
            // because nothing is running any more.
            buttonOK.Visible = true;
            buttonClose.Text = "Install &later";
        }

        private void OnExtractFinishFailed(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                labelTitle.Text = "The program is not updated";
                labelDescription.Text = "Extract was canceled.";
            }
            else
            {
                labelTitle.Text = "Update Failed";
                labelDescription.Text = 
                    string.Format("Error while extracting update: {0}", message.TrimStart(" ZipEntry::Read(): ".ToCharArray()));
            }
            progressBar.Visible = false;
            buttonClose.Text = "OK";
        }

        /// <summary>
        /// Fills in the "new version is available" state from the supplied checker before the
        /// dialog is shown; the Shown handler still starts a check on that same checker.
        /// </summary>
        internal DialogResult ShowDialog_ReadyToInstall(Form form, UpdateChecker updateChecker)
        {
            _Checker = updateChecker;
            OnFinish(true);
            return ShowDialog(form);
        }
    }
}
