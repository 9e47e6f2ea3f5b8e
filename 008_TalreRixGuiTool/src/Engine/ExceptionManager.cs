/*
 * Turns exceptions into text reports, sends them to an error reporting web service and can exit
 * the application afterwards. Each public TrySendReport overload builds a message text and a stack
 * trace string, then hands both to SendReport_Body. SendReport_Body picks the service address and
 * sends one critical report tagged with the agent ID and the app version. The single-exception
 * path formats the whole inner-exception chain, while the list path numbers each exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TalreRix.ErrorReporter;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;

namespace TalreRix.GuiTool.Engine
{
    static class ExceptionManager
    {
        private static void SendReport_Body(bool needExit, string sText, string sStackTrace)
        {
           var url = "https://aer.errorreports.example/ErrorReportingService.asmx";
           // The agent's setting (of the same default) names the service where the agent answers.
           try
           {
               // The option is read through the agent's query executor. An empty value keeps the
               // default address, and an InvalidOperationException while reading also leaves the
               // default in place.
               string setting = (string)new SdfCommunicator(new ServiceQueryExecutor()).GetOption((int)SdfCommunicator.Options.GuiErrorReportingServiceUrl);
               if (setting.Length > 0)
                   url = setting;
           }
           catch (InvalidOperationException)
           { }
           var agentId = AppActivationInfo.AgentID;

           var sender = new ErrorReportSender(url);
           var message = new ErrorMessage(ErrorReporter.Aer.SenderType.GuiTool, ErrorReporter.Aer.SeverityType.Critical, ErrorReporter.Aer.PriorityType.Major, agentId, AppInfo.Version, sText, sStackTrace);
           // As the library's SendingListener does, an unreachable service loses the report.
           try
           {
               sender.SendReport(message);
           }
           catch (System.Net.WebException)
           { }
           // The exit follows the send attempt whether or not the report got through, because a
           // WebException from sending is caught just above.
           if (needExit)
               System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Names only the outermost exception's type, then writes Message, Source and any Data
        /// entries for each level of the InnerException chain. Every deeper level is indented two
        /// more spaces, so an outer exception wrapping one inner gets the inner lines prefixed by
        /// two spaces after an "InnerException:" marker.
        /// </summary>
        private static string PrepareErrorText(Exception exception, string additionalInfo)
        {
            var result = new StringBuilder();

            result.AppendLine(exception.GetType().ToString());
            var indent = string.Empty;
            while (true)
            {
                result.AppendFormat("{0}Message=\"{1}\"\r\n", indent, exception.Message);
                result.AppendFormat("{0}Source=\"{1}\"\r\n", indent, exception.Source);

                if (exception.Data != null && exception.Data.Count > 0)
                {
                    result.AppendFormat("{0}Data:\r\n", indent);
                    foreach (System.Collections.DictionaryEntry dictionaryEntry in exception.Data)
                    {
                        result.AppendFormat("{0}{1}: \"{2}\"\r\n", indent, dictionaryEntry.Key, dictionaryEntry.Value);
                    }
                }

                exception = exception.InnerException;
                if (exception == null)
                    break;

                result.AppendFormat("\r\n{0}InnerException:\r\n", indent);
                indent += "  ";
            }

            // Additional info is appended once, after the whole chain, and only when it is
            // non-empty.
            if (!string.IsNullOrEmpty(additionalInfo))
            {
                result.AppendFormat("\r\nAdditional info: {0}", additionalInfo);
            }

            return result.ToString();
        }

        public static void TrySendReport(Exception exception, bool needExit, string additionalInfo)
        {
            string sText = PrepareErrorText(exception, additionalInfo);
            // Only the outermost exception's stack trace is sent; inner traces go no further than
            // their messages in the text.
            string sStackTrace = exception.StackTrace;

            SendReport_Body(needExit, sText, sStackTrace);
        }

        public static void TrySendReport(List<Exception> exceptions, bool needExit, string additionalInfo)
        {
            // A null or empty list returns before anything is sent, so needExit is then ignored
            // and the application keeps running.
            if (exceptions == null || exceptions.Count == 0)
                return;

            int iCounter = 1;
            StringBuilder sText = new StringBuilder();
            StringBuilder sStackTrace = new StringBuilder();

            foreach (Exception ex in exceptions)
            {
                string exceptionInfo = ErrorManager.PrepareErrorText(ex, additionalInfo);
                sText.AppendFormat("{0}. {1}: {2}\r\n{3}\r\n---\r\n", exceptionInfo, iCounter, ex.GetType(), ex.Message, ex.StackTrace);
                // Stack traces are numbered in the list's 1-based order, so the second exception's
                // trace starts with "2. ".
                sStackTrace.AppendFormat("{0}. {1}\r\n", iCounter, ex.StackTrace);

                iCounter++;
            }

            SendReport_Body(needExit, sText.ToString(), sStackTrace.ToString());
            
        }

        public static void TrySendReport(Exception exception, bool needExit)
        {
            // The empty string makes PrepareErrorText leave out the additional info section.
            TrySendReport(exception, needExit, string.Empty);
        }
    }
}
