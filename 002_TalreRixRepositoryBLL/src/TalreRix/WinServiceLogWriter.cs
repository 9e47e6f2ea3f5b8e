/*
 * Appends error and log texts to a daily UTF-16 log file in a fixed folder while Enabled is true,
 * routing Log through OnAddError so both share one file.
 */
using System;
using System.Text;
using TalreRix.RepositoryBLL.Interfaces;
using System.IO;

namespace TalreRix
{
  public class WinServiceLogWriter : BaseErrorListener
  {
    public readonly string Folder;
    public readonly string Filename;
    public bool Enabled;
    public bool WriteDate = true;

    public WinServiceLogWriter(string folder, string filename)
    {
      Enabled = true;
      Folder = folder;
      // Any extension is stripped here, and .log is appended when the file name is built.
      Filename = Path.GetFileNameWithoutExtension(filename);
    }

    public override void OnAddError(ErrorSeverityType severity, string text)
    {
      if (!Enabled)
        return;

      if (!Directory.Exists(Folder))
        Directory.CreateDirectory(Folder);

      try
      {
        // The file date is in local time while the line timestamps are in UTC; on a failed write,
        // one retry goes to the matching _2.log file.
        string fileName = string.Format("{0}\\{1}-{2}.log", Folder, Filename, DateTime.Now.ToString("yyyy-MM-dd"));
        SaveInFile(fileName, text);
      }
      catch
      {
        string fileName = string.Format("{0}\\{1}-{2}_2.log", Folder, Filename, DateTime.Now.ToString("yyyy-MM-dd"));
        SaveInFile(fileName, text);
      }
    }

    private void SaveInFile(string fileName, string text)
    {
      using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
      {
        using (StreamWriter sw = new StreamWriter(fs, Encoding.Unicode))
        {
          if (WriteDate)
          {
            sw.WriteLine("{0}: {1}", DateTime.Now.ToUniversalTime().ToString(@"yyyy\/MM\/dd HH:mm:ss"), text);
          }
          else
          {
            sw.WriteLine(text);
          }
        }
      }
    }

    public override void Log(string text)
    {
      OnAddError(ErrorSeverityType.Trivial, text);
    }

    public void LogFormat(string text, params object[] args)
    {
      // This always formats, so braces in text must be escaped even when no arguments are passed.
      string textToLog = string.Format(text, args);
      Log(textToLog);
    }
  }
}
