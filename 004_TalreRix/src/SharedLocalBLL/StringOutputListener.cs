/*
 * Collects written lines in memory; ReadAll returns everything written so far without clearing it.
 */
using System;
using System.Text;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.SharedLocalBLL
{
    public class StringOutputListener : IOutputListener
    {
        private readonly System.Text.StringBuilder Buffer;

        public StringOutputListener()
        {
            this.Buffer = new StringBuilder();
        }

        #region IOutputListener Members

        public void WriteLine(string text)
        {
            this.Buffer.AppendLine(text);
        }

        public void WriteLine(string format, params object[] args)
        {
            // AppendLine uses Environment.NewLine, while this overload ends each line with a bare
            // \n, so the two overloads can give different line endings.
            this.Buffer.AppendFormat(format + "\n", args);
        }

        #endregion

        public string ReadAll()
        {
            return this.Buffer.ToString();
        }
    }
}
