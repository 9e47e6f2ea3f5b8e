/*
 * ErrorManager that also keeps every reported exception and error text in its own lists, so they
 * can be read back or joined into one message by GetAllErrors. Each list stays null until the
 * first error of its kind. Clear empties both lists along with the base state. Every base AddError
 * overload reaches one of the two overridden methods, so each error is recorded once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TalreRix.RepositoryBLL.ErrorListeners;
using System.Reflection;
using System.Data.SqlClient;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.Interfaces
{
  public class SpyErrorManager : ErrorManager
  {
    private List<Exception> _Exceptions;
    public List<Exception> Exceptions { get { return _Exceptions; } }

    private List<string> _Errors;
    public List<string> Errors { get { return _Errors; } }
    
    public SpyErrorManager(params IErrorListener[] listeners)
      : base(listeners)
    {
    }

    public override void AddError(ErrorSeverityType severity, Exception exception)
    {
      if (_Exceptions == null)
        _Exceptions = new List<Exception>();

      _Exceptions.Add(exception);

      base.AddError(severity, exception);
    }

    public override void AddError(ErrorSeverityType severity, string format, params object[] args)
    {
      if (_Errors == null)
        _Errors = new List<string>();

      // Formats the same way as the base, so the stored text matches what the listeners receive.
      string error = (args == null || args.Length == 0) ? format : string.Format(format, args);
      _Errors.Add(error);

      base.AddError(severity, format, args);
    }

    public override void AddError(Exception exception, string additionalInfo)
    {
      // The base passes the exception on to AddError(severity, exception), which stores it.
      base.AddError(exception, additionalInfo);
    }

    public override void Clear()
    {
      if (_Errors != null)
        _Errors.Clear();
      
      if (_Exceptions != null)
        _Exceptions.Clear();

      base.Clear();
    }

    public string GetAllErrors()
    {
      StringBuilder sb=new StringBuilder();

      if (_Errors != null)
      {
        foreach (string error in _Errors)
        {
          // The texts are joined with no separator.
          sb.Append(error);
        }
      }

      ExceptionsToString(_Exceptions, sb);

      return sb.ToString();
    }

    private static void ExceptionsToString(List<Exception> exceptions, StringBuilder sb)
    {
      if (exceptions != null)
      {
        foreach (Exception exception in exceptions)
        {
          // A TargetInvocationException whose inner exception has the source
          // TalreRix.VirtualDeviceInterface (case-insensitive), or any InvalidProgramException, is
          // dropped only when the list also holds a SqlException; otherwise it is shown like the
          // rest.
          bool nonShowableException = exception is TargetInvocationException && exception.InnerException != null && string.Compare(exception.InnerException.Source, "TalreRix.VirtualDeviceInterface", true) == 0;
          if (exception is InvalidProgramException)
          {
            nonShowableException = true;
          }
          // в случае исключения из Invoke, текст ошибки будет вызовом Invoke, а не реальной причиной
          if (nonShowableException)
            // если есть исключения SQL, то пропускаем исключение
            if (exceptions.Exists(x => x is SqlException))
              continue;
          var result = ExceptionProcessing.GetFriendlyMessage(exception);
          // Exceptions whose friendly message is empty add nothing.
          if (!string.IsNullOrEmpty(result.Message))
            sb.Append(result.Message);
        }
      }
    }

    public static string ExceptionsToString(List<Exception> exceptions)
    {
      StringBuilder sb = new StringBuilder();
      ExceptionsToString(exceptions, sb);
      return sb.ToString();
    }
  }
}
