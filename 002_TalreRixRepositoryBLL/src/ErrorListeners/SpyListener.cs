using System;
using System.Reflection;
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.ErrorListeners
{
  #region SpyListener
  /// <summary>
  /// Collects errors and, optionally, log messages in memory so they can be shown to the user after
  /// an operation.
  /// </summary>
  public class SpyListener : BaseErrorListener
  {
    #region Fields

    // It contains all errors, which was added to Manager
    public readonly List<Exception> Exceptions;

    // It contains all messages, which was logged
    public List<String> LogMessages;
    #endregion

    #region Constructor
    public SpyListener(bool catchLogMessages)
    {
      Exceptions = new List<Exception>();
      // When log capture is off, LogMessages stays null and Log drops every message.
      if (catchLogMessages)
        LogMessages = new List<String>();
    }

    public SpyListener()
      : this(false)
    {
    }

    #endregion

    public override void OnAddError(ErrorSeverityType severity, Exception exception)
    {
      // в случае исключения из Invoke, текст ошибки будет вызовом Invoke, а не реальной причиной
      // поэтому делаем так, чтобы использовать InnerException, когда он есть
      if ((exception is TargetInvocationException) && exception.InnerException != null)
        Exceptions.Add(exception.InnerException);
      else
        Exceptions.Add(exception);
    }

    public override void OnAddError(ErrorSeverityType severity, String text)
    {
      // Plain-text errors are wrapped in an exception so every entry in Exceptions has the same
      // type of content.
      Exceptions.Add(new TalreRixInternalException(text));
    }

    public override void Log(String text)
    {
      if (LogMessages!=null)
        LogMessages.Add(text);
    }

    /// <summary>
    /// Only errors are cleared; captured log messages are kept.
    /// </summary>
    public void Clear()
    {
      Exceptions.Clear();
    }

    public override string ToString()
    {
      string res = string.Empty;
      bool nonShowableException;
      foreach (Exception exception in Exceptions)
      {
        nonShowableException = exception is TargetInvocationException || exception is InvalidProgramException;
        // в случае исключения из Invoke, текст ошибки будет вызовом Invoke, а не реальной причиной
        if (!nonShowableException || Exceptions.Count <= 1)
        {
          res += ExceptionProcessing.GetFriendlyMessage(exception).Message + Environment.NewLine;
        }
      }
      return res;
    }
  }
  #endregion

}
