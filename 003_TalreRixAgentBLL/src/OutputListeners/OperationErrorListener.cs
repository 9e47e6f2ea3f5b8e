/*
 * Gathers reported error texts into one multi-line string. An error equal to the previous one,
 * ignoring case, is skipped, and HasErrors becomes true after the first append. Log messages are
 * discarded, and Clear resets both the text and the duplicate check.
 */
using System.Text;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL.OutputListeners
{
    public class OperationErrorListener : IErrorListener
    {
        private System.Text.StringBuilder _Builder;

        private string _LastError;

        public OperationErrorListener()
        {
            _Builder = new StringBuilder();
        }

        public void OnAddError(string text)
        {
            // Only back-to-back repeats are dropped, so "A", "a", "B", "A" stores three lines.
            if (string.Compare(text, _LastError, true) == 0)   // чтобы не было дубликатов
            {
                return;
            }
            _LastError= text;
            _Builder.AppendLine(text);
        }

        public void Log(string text)
        {
        }

        public bool HasErrors
        {
            get { return _Builder.Length > 0; }
        }

        public string Error
        {
            get { return _Builder.ToString(); }
        }

        public void Clear()
        {
            _Builder.Length = 0;
            _LastError = string.Empty;
        }
    }
}
