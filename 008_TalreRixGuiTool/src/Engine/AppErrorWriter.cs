/*
 * Appends each reported error as one line, stamped with UTC date and time, to GuiToolErrors.log
 * inside a Logs subfolder of the given folder. The folder is created when the first message
 * arrives, and Log simply forwards to the listener callback OnAddError.
 */
using System;
using System.IO;
using System.Text;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.GuiTool.Engine
{
    /// <summary>
    /// Class that writes errors from shrared components into a log file.
    /// </summary>
    public class AppErrorWriter : IErrorListener
    {
        readonly string Folder;
        readonly string Filename;

        public AppErrorWriter(string folder)
        {
            folder = Path.Combine(folder, "Logs");
            Folder = folder;
            Filename = Path.Combine(folder, "GuiToolErrors.log");
        }

        public void OnAddError(string text)
        {
            if (!Directory.Exists(Folder))
                Directory.CreateDirectory(Folder);

            // The file is opened and closed again for every message, in append mode with shared
            // read/write access, so the log can be read while the tool runs. Text is written as
            // UTF-16, and the escaped slashes keep '/' whatever the culture's date separator is.
            using (var fStream = new FileStream(Filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            using (var sw = new StreamWriter(fStream, Encoding.Unicode))
                sw.WriteLine("{0}: {1}", DateTime.Now.ToUniversalTime().ToString("yyyy\\/MM\\/dd HH:mm:ss"), text);
        }

        public void Log(string text)
        {
            OnAddError(text);
        }
    }
}
