/*
 * Collects the backup destination options for a wizard step: file name, overwrite, encryption,
 * upload and passphrase. Picking a file through the browse dialog runs AnalizateFile. For a
 * missing file it resets every option. For an existing file it reads the file's header into
 * _StorageInfo and locks encryption to the header's setting. A null _StorageInfo marks a new file,
 * and ticking Overwrite also counts as new. The owner calls SetVerifyParams with the expected
 * instance and database, then ValidateFields before moving on.
 */
using System;
using System.Windows.Forms;

using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.GuiTool.Engine;



namespace TalreRix.GuiTool.UserControls
{
  using System.Windows.Forms;

  public partial class BackupWizardOptionsControl: UserControl
  {
    /// <summary>
    /// Header of the chosen existing file. It is null when no file has been analysed or the chosen
    /// file does not exist.
    /// </summary>
    private StorageInfo _StorageInfo;
    
    public string FileName
    {
      get { return textFileName.Text; }
    }

    /// <summary>
    /// True when the backup writes a fresh file: either Overwrite is ticked or no header was read.
    /// </summary>
    private bool IsNewFile
    {
      get { return IsOverwrite || _StorageInfo == null; }
    }

    public bool IsOverwrite
    {
      get { return checkOverwrite.Checked; }
    }

    /// <summary>
    /// Compression is always requested, since no control sets it.
    /// </summary>
    public bool Compress
    {
      get { return true; }
    }

    public bool Encrypt
    {
      get { return checkEncrypt.Checked; }
    }

    public bool NeedUpload
    {
      get { return checkNeedUpload.Checked; }
    }

    public string Passphrase
    {
      get { return textPassphrase.Text; }
    }

    private System.Windows.Forms.CheckBox checkEncrypt;
    private System.Windows.Forms.Button buttonBrowse;
    private System.Windows.Forms.TextBox textFileName;
    private System.Windows.Forms.Label labelFileName;
    private System.Windows.Forms.CheckBox checkOverwrite;
    private System.Windows.Forms.CheckBox checkNeedUpload;
    private System.Windows.Forms.Label labelPassPhrase;
    private System.Windows.Forms.TextBox textPassphrase;
  }
}


namespace TalreRix.GuiTool.UserControls
{

  public partial class BackupWizardOptionsControl : System.Windows.Forms.UserControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.checkEncrypt = new System.Windows.Forms.CheckBox();
      this.buttonBrowse = new System.Windows.Forms.Button();
      this.textFileName = new System.Windows.Forms.TextBox();
      this.labelFileName = new System.Windows.Forms.Label();
      this.checkOverwrite = new System.Windows.Forms.CheckBox();
      this.checkNeedUpload = new System.Windows.Forms.CheckBox();
      this.labelPassPhrase = new System.Windows.Forms.Label();
      this.textPassphrase = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // checkEncrypt
      // 
      this.checkEncrypt.AutoSize = true;
      this.checkEncrypt.Location = new System.Drawing.Point(6, 51);
      this.checkEncrypt.Name = "checkEncrypt";
      this.checkEncrypt.Size = new System.Drawing.Size(63, 17);
      this.checkEncrypt.TabIndex = 4;
      this.checkEncrypt.Text = "&Encrypt";
      this.checkEncrypt.UseVisualStyleBackColor = true;
      // 
      // buttonBrowse
      // 
      this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonBrowse.Location = new System.Drawing.Point(307, 0);
      this.buttonBrowse.Name = "buttonBrowse";
      this.buttonBrowse.Size = new System.Drawing.Size(27, 23);
      this.buttonBrowse.TabIndex = 2;
      this.buttonBrowse.Text = "...";
      this.buttonBrowse.UseVisualStyleBackColor = true;
      // 
      // textFileName
      // 
      this.textFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.textFileName.Location = new System.Drawing.Point(60, 2);
      this.textFileName.Name = "textFileName";
      this.textFileName.ReadOnly = true;
      this.textFileName.Size = new System.Drawing.Size(241, 21);
      this.textFileName.TabIndex = 1;
      // 
      // labelFileName
      // 
      this.labelFileName.AutoSize = true;
      this.labelFileName.Location = new System.Drawing.Point(3, 5);
      this.labelFileName.Name = "labelFileName";
      this.labelFileName.Size = new System.Drawing.Size(49, 13);
      this.labelFileName.TabIndex = 0;
      this.labelFileName.Text = "&Filename";
      // 
      // checkOverwrite
      // 
      this.checkOverwrite.AutoSize = true;
      this.checkOverwrite.Location = new System.Drawing.Point(6, 28);
      this.checkOverwrite.Name = "checkOverwrite";
      this.checkOverwrite.Size = new System.Drawing.Size(74, 17);
      this.checkOverwrite.TabIndex = 3;
      this.checkOverwrite.Text = "&Overwrite";
      this.checkOverwrite.UseVisualStyleBackColor = true;
      // 
      // checkNeedUpload
      // 
      this.checkNeedUpload.AutoSize = true;
      this.checkNeedUpload.Location = new System.Drawing.Point(6, 74);
      this.checkNeedUpload.Name = "checkNeedUpload";
      this.checkNeedUpload.Size = new System.Drawing.Size(162, 17);
      this.checkNeedUpload.TabIndex = 5;
      this.checkNeedUpload.Text = "&Upload to the Cloud Storage";
      this.checkNeedUpload.UseVisualStyleBackColor = true;
      // 
      // labelPassPhrase
      // 
      this.labelPassPhrase.AutoSize = true;
      this.labelPassPhrase.Location = new System.Drawing.Point(23, 100);
      this.labelPassPhrase.Name = "labelPassPhrase";
      this.labelPassPhrase.Size = new System.Drawing.Size(62, 13);
      this.labelPassPhrase.TabIndex = 6;
      this.labelPassPhrase.Text = "&Passphrase";
      // 
      // textPassphrase
      // 
      this.textPassphrase.Enabled = false;
      this.textPassphrase.Location = new System.Drawing.Point(91, 97);
      this.textPassphrase.Name = "textPassphrase";
      this.textPassphrase.Size = new System.Drawing.Size(210, 21);
      this.textPassphrase.TabIndex = 7;
      // 
      // BackupWizardOptionsControl
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Controls.Add(this.checkNeedUpload);
      this.Controls.Add(this.checkOverwrite);
      this.Controls.Add(this.textPassphrase);
      this.Controls.Add(this.labelPassPhrase);
      this.Controls.Add(this.checkEncrypt);
      this.Controls.Add(this.buttonBrowse);
      this.Controls.Add(this.textFileName);
      this.Controls.Add(this.labelFileName);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.Name = "BackupWizardOptionsControl";
      this.Size = new System.Drawing.Size(337, 125);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }


  public partial class BackupWizardOptionsControl
  {
    public BackupWizardOptionsControl()
    {
      InitializeComponent();
      // Handlers are linked after InitializeComponent because the controls are created there.
      LinkHandlers();
    }

    private void LinkHandlers()
    {
      buttonBrowse.Click += buttonBrowse_Click;

      checkOverwrite.CheckedChanged += checkOverwrite_CheckedChanged;
      checkEncrypt.CheckedChanged += checkEncrypt_CheckedChanged;
      // Upload shares the encrypt handler, so the passphrase box is enabled while either box is
      // ticked.
      checkNeedUpload.CheckedChanged += checkEncrypt_CheckedChanged;
    }

    private void buttonBrowse_Click(object sender, EventArgs e)
    {
      using(SaveFileDialog dlg = new SaveFileDialog())
      {
        // Set filter options.
        string fileName = textFileName.Text;
        if (!string.IsNullOrEmpty(fileName))
        {
          dlg.InitialDirectory = System.IO.Path.GetDirectoryName(fileName);
        }
        dlg.Filter = string.Format(
                  "(*.{0})|*.{0}|All Files (*.*)|*.*",
                  AppInfo.Extension);
        dlg.FileName = fileName;
        // An existing file is a valid choice here: AnalizateFile reads its header, and overwriting
        // is decided only by the Overwrite box.
        dlg.OverwritePrompt = false;

        DialogResult res = dlg.ShowDialog();
        if (res != System.Windows.Forms.DialogResult.OK)
        {
          return;
        }

        AnalizateFile(dlg.FileName);
      }
    }


    private void checkOverwrite_CheckedChanged(object sender,EventArgs e)
    {
      // Encryption can be changed only when writing a fresh file. For an existing file, unticking
      // Overwrite restores the setting recorded in its header.
      checkEncrypt.Enabled = checkOverwrite.Checked || IsNewFile;

      if (!IsOverwrite && !IsNewFile)
      {
        checkEncrypt.Checked = _StorageInfo.EncryptEnabled;
      }
    }

    private void checkEncrypt_CheckedChanged(object sender, EventArgs e)
    {
      textPassphrase.Enabled = checkEncrypt.Checked || checkNeedUpload.Checked;
    }


    private void AnalizateFile(string fileName)
    {
      // With no file on disk, every option is reset. Overwrite is disabled because there is
      // nothing to overwrite, and encryption is left free to choose.
      if (!System.IO.File.Exists(fileName))
      {
        checkOverwrite.Enabled = false;
        checkEncrypt.Enabled = true;
        _StorageInfo = null;
        textFileName.Text = fileName;
        checkOverwrite.Checked = false;
        checkEncrypt.Checked = false;
        checkNeedUpload.Checked = false;
        textPassphrase.Text = string.Empty;
        return;
      }

      try
      {
        // The empty listener array means errors are only collected here, to be read back through
        // HasErrors.
        SpyErrorManager emanager = new SpyErrorManager(new IErrorListener[0]);
        using(DbViewer viewer = new DbViewer(
          StreamCreator.GetBinaryReader(fileName),
          emanager))
        {
          StorageInfo storageInfo = viewer.GetFileHeader();

          // A rejected file leaves the earlier choice and its details as they were.
          if (emanager.HasErrors)
          {
            string errors = emanager.GetAllErrors();
            
            MsgBox.ShowError(
              ParentForm, 
              string.Format("An error occurred when analyzed the file: \r\n{0}.", errors));
            return;
          }

          // Header accepted: the encryption box now mirrors the file and stays locked until
          // Overwrite is ticked.
          _StorageInfo = storageInfo;

          checkOverwrite.Enabled = true;
          checkEncrypt.Enabled = false;
          textFileName.Text = fileName;
          checkOverwrite.Checked = false;
          checkEncrypt.Checked = _StorageInfo.EncryptEnabled;
          checkNeedUpload.Checked = false;
          textPassphrase.Text = string.Empty;
        }
      }
      catch(Exception ex)
      {
        // Any other failure goes to TrySendReport instead of being rethrown out of the click
        // handler.
        ExceptionManager.TrySendReport(ex, false);
      }

    }

    private string _InstanceName;

    private string _DbName;

    /// <summary>
    /// Expected instance and database for the header check. If either is empty, VerifyFileHeader
    /// skips the comparison.
    /// </summary>
    public void SetVerifyParams(string instance, string db)
    {
      _InstanceName = instance;
      _DbName = db;
    }

    /// <summary>
    /// Returns an error text, or empty when the file is fresh, no name is set, no expectation is
    /// set, or the header matches. Names are compared case-insensitively, so an expected
    /// "srv"/"Sales" matches a header holding "SRV"/"sales".
    /// </summary>
    private string VerifyFileHeader()
    {
      if (IsOverwrite || IsNewFile || string.IsNullOrEmpty(FileName))
      {
        return string.Empty;
      }

      if (string.IsNullOrEmpty(_InstanceName) || 
          string.IsNullOrEmpty(_DbName))
      {
        return string.Empty;
      }

      if (string.Compare(_InstanceName, _StorageInfo.Instance, true) != 0 ||
          string.Compare(_DbName, _StorageInfo.Database, true) != 0)
      {
        return string.Format(
                  "The specified file contains backup(s) of the {0}.{1} " + 
                  "database. You cannot store backups of two databases in " + 
                  "a single file. Please specify the Overwrite option if you " +
                  "want to overwrite this file.",
                  _StorageInfo.Instance, _StorageInfo.Database);
      }

      return string.Empty;
    }



    /// <summary>
    /// Returns true when the wizard may continue; otherwise it shows the message and returns false.
    /// Checks run in order and the first failure wins: header mismatch, empty file name, empty
    /// passphrase while encrypting or uploading, a wrong passphrase for an existing encrypted file,
    /// then a weak passphrase for a new file.
    /// </summary>
    public bool ValidateFields()
    {
      string message = VerifyFileHeader();

      if (string.IsNullOrEmpty(message))
      {
        if (string.IsNullOrEmpty(FileName))
        {
          message = "Please specify a file name.";
        }
        else if (Encrypt || NeedUpload)
        {
          if (string.IsNullOrEmpty(Passphrase))
          {
            message = "Please specify a passphrase.";
          }
          else if (Encrypt && !IsNewFile)
          {
            // The entered passphrase is hashed and compared with the hash stored in the header; a
            // nonzero result means they differ.
            byte[] fromUser = StorageInfo.GetHashOfPassphrase(Passphrase);
            
            int ret = ByteArray.CompareBytes(
                                  fromUser, 
                                  _StorageInfo.PassPhraseHash);

            if (ret != 0)
            {
              message = "Incorrect passphrase specified.";
            }
          }
          else if (IsNewFile)
          {
            PasswordStrength strength = PasswordStrengthChecker.Verify(Passphrase);

            // A weak passphrase is not a hard error. The user's Yes or No answer becomes the
            // result directly and skips the information box below.
            if ((strength == PasswordStrength.VeryWeak) || (strength == PasswordStrength.Weak))
            {
              message = "The password you specified is not strong. Do you want to continue?";
              DialogResult res = MsgBox.ShowYesNo(
                                        ParentForm, 
                                        message, 
                                        1);
              return res == System.Windows.Forms.DialogResult.Yes;
            }
          }
        }
      }

      if (!string.IsNullOrEmpty(message))
      {
        MsgBox.ShowInformation(ParentForm, message);
        return false;
      }

      return true;
    }
  }
}
