/*
 * Fans errors and log messages out to a list of listeners, with an AdditionalDataCollector always
 * first, and records whether any error was reported since the last Clear. Every AddError overload
 * ends in one of two virtual methods that call each listener under a lock on the Listeners list. A
 * listener that throws is described by PrepareErrorText and passed to Log, so one failing listener
 * does not stop the rest. PrepareErrorText also builds the detailed text that other listeners send
 * or store, and CollectSqlCommandInfo attaches SQL details to an exception's Data so that text
 * includes them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Reflection;
using System.Collections;
using TalreRix.RepositoryBLL.Utils;
using System.Threading;
using TalreRix.ErrorReporter;
using TalreRix.RepositoryBLL.ErrorListeners;
using System.Net.Sockets;
using TalreRix.ErrorReporter.BLL;

namespace TalreRix.RepositoryBLL.Interfaces
{
  public class ErrorManager : IErrorManager
  {
    #region Fields
    public readonly List<IErrorListener> Listeners;
    public AdditionalDataCollector DataCollector { get; private set; }

    private bool _HasErrors;
    public int SecondsToWait = 5;
    #endregion

    #region Constructors
    public ErrorManager(params IErrorListener[] listeners)
    {
      Listeners = new List<IErrorListener>();

      DataCollector = new AdditionalDataCollector();
      Listeners.Add(DataCollector);
      if (listeners != null && listeners.Length > 0)
        Listeners.AddRange(listeners);
    }
    #endregion

    #region Methods
    public bool HasErrors
    {
      get
      {
        // This uses the same Listeners monitor, so the flag is read consistently with AddError and
        // Clear.
        lock (Listeners)
          return _HasErrors;
      }
    }

    public virtual void AddError(ErrorSeverityType severity, Exception exception)
    {
      lock(Listeners)
      {
        foreach (IErrorListener listener in Listeners)
        {
          try
          {
            listener.OnAddError(severity, exception);
          }
          catch (Exception anotherError)
          {
            try
            {
              string description = PrepareErrorText(anotherError, string.Empty);
              // Log takes the same lock again; the monitor is re-entrant on one thread, so this
              // does not block.
              Log(description);
            }
            catch
            {
            }
          }
        }
        // Set after all listeners are called, even if every one of them threw.
        _HasErrors = true;
      }
    }

    public virtual void AddError(Exception exception)
    {
      AddError(ErrorSeverityType.Unknown, exception);
    }

    public virtual void AddError(Exception exception, string additionalInfo)
    {
        ErrorSeverityType severity = ErrorSeverityType.Unknown;
        const string addInfoKey = "AdditionalInfo";

        // The first additional info stored on an exception is kept, and later calls with the same
        // exception do not overwrite it. PrepareErrorText prints it among the Data entries.
        if (!exception.Data.Contains(addInfoKey))
            exception.Data.Add(addInfoKey, additionalInfo);

      AddError(severity, exception);
    }

    public virtual void AddError(string format, params object[] args)
    {
      AddError(ErrorSeverityType.Unknown, format, args);
    }

    public virtual void AddError(ErrorSeverityType severity, string format, params object[] args)
    {
      string errorText;
      // With null or empty args, the text is used as-is, so braces in raw messages do not break
      // string.Format.
      if (args == null || args.Length == 0)
        errorText = format;
      else
        errorText = string.Format(format, args);

      lock(Listeners)
      {
        foreach (IErrorListener listener in Listeners)
        {
          try
          {
            listener.OnAddError(severity, errorText);
          }
          catch (Exception anotherError)
          {
            try
            {
              string description = PrepareErrorText(anotherError, string.Empty);
              Log(description);
            }
            catch
            {
            }
          }
        }
        _HasErrors = true;
      }
    }

    public void Log(string format, params object[] args) //where args:{string}
    {
      if (format == null)
        format = string.Empty;

      // Null arguments are replaced with empty strings in the passed array itself.
      for (int i = 0; i < args.Length; i++)
      {
        if (args[i] == null)
          args[i] = string.Empty;
      }

      // With no arguments the format is used as-is, so braces in plain messages are safe.
      string message = args.Length == 0 ? format : string.Format(format, args);


      lock(Listeners)
        foreach (IErrorListener listener in Listeners)
        {
          try
          {
            // Failures from a listener's Log are swallowed, and nothing reports them.
            listener.Log(message);
          }
          catch
          {
          }
        }
    }

    public static string PrepareErrorText(Exception exception, string additionalInfo)
    {
      StringBuilder messageBuilder = new StringBuilder();
      messageBuilder.AppendFormat("An exception occurred:\r\n");

      string whitespace = string.Empty;

      // Walks the InnerException chain, writing the same block for each exception and indenting
      // each level two spaces deeper than its outer one.
      while (true)
      {
        messageBuilder.AppendFormat("{0}{1}\r\n", whitespace, exception.GetType());
        messageBuilder.AppendFormat("{0}Message=\"{1}\"\r\n", whitespace, exception.Message);
        messageBuilder.AppendFormat("{0}Source=\"{1}\"\r\n", whitespace, exception.Source);

        try
        {
          if (exception is SocketException)
          {
            messageBuilder.AppendFormat("{0}ErrorCode={1}\r\n", whitespace, (exception as SocketException).ErrorCode);
            messageBuilder.AppendFormat("{0}NativeErrorCode={1}\r\n", whitespace, (exception as SocketException).NativeErrorCode);
            messageBuilder.AppendFormat("{0}SocketErrorCode={1}\r\n", whitespace, (exception as SocketException).SocketErrorCode);
          }

          int? hResult = null;
          try
          {
            // HResult is looked up as non-public first and then as public. If both lookups fail,
            // the outer catch skips the HResult line.
            PropertyInfo pi = exception.GetType().GetProperty("HResult", BindingFlags.Instance| BindingFlags.NonPublic);
            hResult = (int)pi.GetValue(exception, null);
          }
          catch
          {
            PropertyInfo pi = exception.GetType().GetProperty("HResult", BindingFlags.Instance| BindingFlags.Public);
            hResult = (int)pi.GetValue(exception, null);
          }
          if (hResult != null)
            messageBuilder.AppendFormat("{0}HResult={1}\r\n", whitespace, hResult);
        }
        catch
        {
        }

        messageBuilder.AppendFormat("{0}StackTrace:\r\n{1}\r\n", whitespace, exception.StackTrace);
        if (exception.Data != null && exception.Data.Count > 0)
        {
          messageBuilder.AppendFormat("{0}Data:\r\n", whitespace);
          foreach (DictionaryEntry entry in exception.Data)
            messageBuilder.AppendFormat("{0}{1}: \"{2}\"\r\n", whitespace, entry.Key, entry.Value);
        }

        exception = exception.InnerException;
        if (exception==null)
          break;

        messageBuilder.AppendFormat("\r\n{0}InnerException:\r\n", whitespace);
        whitespace += "  ";
      }

      // Additional info and the OS and runtime versions are written once, after the whole chain,
      // followed by a separator and a blank line.
      if (!string.IsNullOrEmpty(additionalInfo))
        messageBuilder.AppendFormat("\r\nAdditional info: {0}", additionalInfo);

      var osInfo = OSVersionInfo.FullDescription;
      string netFx = Environment.Version.ToString(4);
      messageBuilder.AppendFormat("OS Version: {0}\r\n.NET Framework Version: {1}\r\n", osInfo, netFx);

      messageBuilder.AppendLine("-----------------------------------------");
      messageBuilder.AppendLine();

      return messageBuilder.ToString();
    }

    public static void CollectSqlCommandInfo(SqlCommand command, Exception ex)
    {
      // Exception.Data rejects duplicate keys, so calling this twice for the same exception throws
      // ArgumentException.
      ex.Data.Add("command", command.CommandText);
      foreach (SqlParameter param in command.Parameters)
        ex.Data.Add("Param_" + param.ParameterName, param.Value);
    }

    public virtual void Clear()
    {
      // Log runs before the lock is taken; only the flag and DataCollector are reset, and other
      // listeners keep their contents.
      Log("Error buffer was cleaned.");

      lock (Listeners)
      {
        _HasErrors = false;
        DataCollector.Clear();
      }
    }

    public void Sleep(TimeSpan timeSpan)
    {
      try
      {
        // A zero span returns at once without logging.
        if (timeSpan.Ticks == 0)
          return;

        Log("Sleep for {0}", timeSpan);
        Thread.Sleep(timeSpan);
      }
      catch (ThreadAbortException)
      {
      }
    }
    
    public void AddListener(IErrorListener listener)
    {
      // Duplicates are ignored, so a listener receives each call once.
      if (Listeners.Contains(listener))
        return;

      Listeners.Add(listener);
    }

    public void RemoveListener(IErrorListener listener)
    {
      if (!Listeners.Contains(listener))
        return;

      Listeners.Remove(listener);
    }
    #endregion
  }
}
