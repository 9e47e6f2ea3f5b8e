/*
 * Appends error and log texts to per-agent daily log files in UTF-16, one line per call with an
 * optional UTC timestamp. Log is routed through OnAddError, so both kinds of text go to the same
 * file. The Logging flag set at construction turns all writing off.
 */
using System;
using System.Text;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;


namespace TalreRix.StorageServiceBLL
{
  public class RepoLogWriter : BaseErrorListener
  {
    public int DatabaseId;
    public bool IncludeDateTime = true;
    private readonly Guid AgentID;
    private readonly string FilePrefix;
    private readonly bool Logging;
    private readonly string Folder;

    public RepoLogWriter(bool logging, Guid agentId, string folder, string filePrefix)
    {
      Logging = logging;
      AgentID = agentId;
      Folder = folder;
      FilePrefix = filePrefix;
    }

    public override void OnAddError(ErrorSeverityType severity, string text)
    {
      if (!Logging)
        return;

      string folder = Folder;

      if (!Directory.Exists(folder))
        Directory.CreateDirectory(folder);

      string date = DateTime.UtcNow.ToString("yyyy-MM-dd");
      string dbName = (DatabaseId != 0) ? string.Format("_db{0}", DatabaseId) : string.Empty;
      try
      {
        // Example: prefix repo with DatabaseId 7 gives
        // Folder\{AgentID}\repo_{AgentID}_db7-yyyy-MM-dd.log, dated in UTC, and DatabaseId 0 drops
        // the _db part. If this write throws, one retry goes to a name ending in _2.log, and a
        // second failure propagates.
        string fileName = string.Format("{0}\\{1}\\{2}_{1}{3}-{4}.log", folder, AgentID, FilePrefix, dbName, date);
        SaveInFile(fileName, text);
      }
      catch
      {
        string fileName = string.Format("{0}\\{1}\\{2}_{1}{3}-{4}_2.log", folder, AgentID, FilePrefix, dbName, date);
        SaveInFile(fileName, text);
      }
    }

    private void SaveInFile(string fileName, string text)
    {
      string dir = Path.GetDirectoryName(fileName);
      if (!Directory.Exists(dir))
        Directory.CreateDirectory(dir);
      using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
      {
        using (StreamWriter sw = new StreamWriter(fs, Encoding.Unicode))
        {
          if (IncludeDateTime)
            sw.WriteLine("{0}: {1}", DateTime.Now.ToUniversalTime().ToString(@"yyyy\/MM\/dd HH:mm:ss"), text);
          else
            sw.WriteLine(text);
        }
      }
    }

    public override void Log(string text)
    {
      OnAddError(ErrorSeverityType.Trivial, text);
    }

    public SendingListener CreateErrorReportSender(string errorReportingServiceUrl, Guid senderKey, ErrorSenderType senderType)
    {
      // This writer is the fallback listener, so failed report sends are logged into its files.
      return new SendingListener(this, errorReportingServiceUrl, senderType, senderKey, AppInfo.Version);
    }
  }
}
