/*
 * Error listener that sends error reports to a remote reporting service through ErrorReportSender,
 * which is created on the first send and reused afterwards. Error texts from OnAddError and full
 * exception descriptions from SendReport both go through SendMessage. SendMessage picks the sender
 * key, maps the local sender type and severity to the service's types, and sends the report. A
 * failed send is never rethrown; when another listener was given, the failed message and the
 * failure are written to its log instead. Log messages are ignored, so only errors leave the
 * process.
 */
using System;
using System.Net;
using TalreRix.ErrorReporter;
using TalreRix.ErrorReporter.Aer;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix
{
  public class SendingListener:BaseErrorListener
  {
    #region Fields
    private readonly Guid _MainSenderId;
    private string _ServiceUrl;
    private readonly SenderType _SenderAppType;
    private readonly string _SenderVersion;
    private ErrorReportSender _Sender;
    private IErrorListener _AnotherListener;

    /// <summary>
    /// It used to override sender key
    /// Please don't forget to reset it to Guid.Empty when you don't need it
    /// 
    /// Example:
    /// if you use the same SendingListener for two ConnectionDataProviders - GUIDataProvider and VirtualDevice
    ///   and you want see report separately then you shoot write code like that:
    /// dataProvider.ErrorManager.Listeners.OfType{SendingListener}().First().CurrentSenderId = dataProvider.UID;
    /// dataProvider.ErrorManager.Listeners.OfType{SendingListener}().First().CurrentSenderId = Guid.Empty;
    /// 
    /// </summary>
    public Guid CurrentSenderId { get; set; }
    #endregion

    #region Constructors
    public SendingListener(IErrorListener anotherListener, string serviceUrl, ErrorSenderType senderAppType, Guid senderKey, string appVersion)
    {
      _ServiceUrl = serviceUrl;
      // The sender type is converted once here, so an unsupported type makes the constructor
      // throw.
      _SenderAppType = ConvertSenderType(senderAppType);
      _MainSenderId = senderKey;
      _SenderVersion = appVersion;
      _AnotherListener = anotherListener;
    }
    #endregion

    #region Methods
    private SenderType ConvertSenderType(ErrorSenderType senderAppType)
    {
      switch (senderAppType)
      {
        case ErrorSenderType.Agent:
          return SenderType.AgentWindowsService;
        case ErrorSenderType.GuiTool:
          return SenderType.GuiTool;
        case ErrorSenderType.StorageService:
          return SenderType.RestorableStorageWindowsService;
        case ErrorSenderType.StorageAPI:
          return SenderType.RestorableStorageApi;
        case ErrorSenderType.ReplicationAgent:
          return SenderType.ReplicationAgentWindowsService;
        case ErrorSenderType.ReplicationService:
          return SenderType.ReplicationRestorableStorageSchedulerWindowsService;
        case ErrorSenderType.StorageServerMaintenanceService:
          return SenderType.StorageServerMaintenanceService;
        default:
          // The numeric value of the unmapped type becomes the exception message.
          throw new NotSupportedException(((int)senderAppType).ToString());
      }
    }

    private void SendMessage(ErrorSeverityType severity, string message, string stackTrace)
    {
      try
      {
        if (_Sender == null)
          _Sender = new ErrorReportSender(_ServiceUrl);
        // CurrentSenderId wins while it is set; Guid.Empty falls back to the key given to the
        // constructor.
        Guid senderKey = CurrentSenderId == Guid.Empty ? _MainSenderId : CurrentSenderId;
        // Every report is sent with Major priority, whatever the severity.
        ErrorMessage errorMessage = new ErrorMessage(_SenderAppType, ConvertSeverityToProxy(severity), PriorityType.Major, senderKey, _SenderVersion, message, stackTrace);
        _Sender.SendReport(errorMessage);
      }
      catch (WebException wex)
      {
        // Network failures log the original message and stack trace plus only the web error text;
        // other failures log a full description from PrepareErrorText.
        if (_AnotherListener != null)
        {
          _AnotherListener.Log("SourceException:" + Environment.NewLine + message + Environment.NewLine + stackTrace);
          _AnotherListener.Log("Error Reporting: " + wex.Message);
        }
      }
      catch (Exception ex)
      {
        string errorDescr = ErrorManager.PrepareErrorText(ex, string.Empty);
        if (_AnotherListener != null)
        {
          _AnotherListener.Log("SourceException:" + Environment.NewLine + message + Environment.NewLine + stackTrace);
          _AnotherListener.Log(errorDescr);
        }
      }
    }

    private SeverityType ConvertSeverityToProxy(ErrorSeverityType severity)
    {
      // Each local severity maps to the service severity of the same name. Any other value throws
      // NotSupportedException, which SendMessage catches and logs.
      SeverityType sev = SeverityType.Trivial;
      switch (severity)
      {
        case ErrorSeverityType.Вlocker:
          sev = SeverityType.Blocker;
          break;
        case ErrorSeverityType.Сritical:
          sev = SeverityType.Critical;
          break;
        case ErrorSeverityType.Major:
          sev = SeverityType.Major;
          break;
        case ErrorSeverityType.Minor:
          sev = SeverityType.Minor;
          break;
        case ErrorSeverityType.Trivial:
          sev = SeverityType.Trivial;
          break;
        case ErrorSeverityType.Unknown:
          sev = SeverityType.Unknown;
          break;
        default:
          throw new NotSupportedException(severity.ToString());
      }
      return sev;
    }
    #endregion

    public void SendReport(ErrorSeverityType severity, Exception ex)
    {
      // The description is built outside the lock, so only the send itself is serialised between
      // callers of SendReport.
      string message = ErrorManager.PrepareErrorText(ex, string.Empty);
      // Locking to avoid concurrent errors reporting
      lock(this)
        SendMessage(severity, message, ex.StackTrace);
    }

    #region Overriding
    public override void OnAddError(ErrorSeverityType severity, string text)
    {
      // Text errors carry no stack trace, so an empty one is sent.
      SendMessage(severity, text, string.Empty);
    }

    public override void Log(string text)
    {
    }
    #endregion
  }
}
