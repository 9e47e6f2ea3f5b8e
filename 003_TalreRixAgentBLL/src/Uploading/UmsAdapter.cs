/*
 * Gets a revision ready for upload by logging in to the user-management service and registering
 * the revision there. PrepareForUpload stores the revision, reads the backup file header, logs in
 * through an auth adapter made by the service factory, and then registers. Registration first
 * confirms the SLA if it is pending, then tries to register the revision up to three times,
 * registering the server or database when the reply says they are unknown. The accepted
 * registration reply supplies the storage URLs, debug flags and resume flag that later upload
 * steps read. SessionKey and UmsUrl stay empty until login has run.
 */
using System;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.UmsLight;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.DAL;
using FaultReaction = TalreRix.StorageSharedTypes.FaultReaction;
using ResultType = CloudBLL.BLL.ResultType;

namespace TalreRix.AgentBLL.Uploading
{
  public class AgentUmsAdapterFactory : IAgentUmsAdapterFactory
  {
    public IAgentUmsAdapter CreateAdapter(string login, string password, ICloudServiceFactory serviceFactory, IErrorManager errorManager)
    {
      // Every call builds a new adapter with its own login state.
      return new UmsAdapter(login, password, serviceFactory, errorManager);
    }
  }

  public class UmsAdapter : BaseUmsWrapper, IAgentUmsAdapter
  {
    readonly string Login;
    readonly string Password;

    public string MessageForUser { get; private set; }

    private IAuthServiceAdapter _AuthAdapter;
    /// <summary>
    /// Guid.Empty until TryLoginAndHandshake has created the auth adapter.
    /// </summary>
    public Guid SessionKey { get { return _AuthAdapter == null ? Guid.Empty : _AuthAdapter.SessionKey; } }
    private readonly ICloudServiceFactory _ServiceFactory;


    private readonly SettingsStorage _Settings;
    private RepositoryBLL.RepoSections.StorageInfo _RepoFileHeader;
    private RevHeader _RevHeader;
    public string StorageServiceUrl { get; private set; }
    public string StorageUploadUrl { get; private set; }
    public string StorageHashlistDownloadUrl { get; private set; }
    public bool IsFirstRevisionUms { get; private set; }
    public bool ResumeUpload { get; private set; }

    public string UmsUrl { get { return _AuthAdapter == null ? String.Empty : _AuthAdapter.UmsUrl; } }


    private LocalRevisionInfo RevisionForUpload;
    private long TimeZoneOffset;

    public DebugFlagsForUpload TestMode { get; private set; }

    public UmsAdapter(string login, string password, ICloudServiceFactory serviceFactory, IErrorManager errorManager)
      : base(errorManager, SettingsStorage.Inst.DefaultServiceExceptionTimeout, false)
    {
      Login = login;
      Password = password;

      _Settings = SettingsStorage.Inst;
      _ServiceFactory = serviceFactory;
    }

    /// <summary>
    /// The order matters: RegisterObjects and RegisterServer read the revision, the offset and the
    /// file header stored here, and registration needs the session from the login.
    /// </summary>
    public virtual OperationResult PrepareForUpload(LocalRevisionInfo revisionForUpload, string file, long timeZoneOffset, RevHeader revHeader)
    {
      TimeZoneOffset = timeZoneOffset;
      RevisionForUpload = revisionForUpload;

      using (var dbViewer = new DbViewer(file, _ErrorManager))
      {
        // Only the header is kept; the viewer is disposed as soon as it has been read.
        _RepoFileHeader = dbViewer.GetFileHeader();
      }
      _RevHeader = revHeader;

      var loginResult = TryLoginAndHandshake();
      if (loginResult.Type == ResultType.Failed)
        return loginResult;

      var registerResult = RegisterObjects(_AuthAdapter.UmsUrl, _RepoFileHeader.Instance, _RepoFileHeader.Database);
      return registerResult;
    }

    private void ApplyDebugOptions()
    {
      var debugConfig = new DebugConfig();

      if (debugConfig.IsDebugActiveted)
      {
        _RepoFileHeader.Database = debugConfig.TryGetDbName(_RepoFileHeader.Instance, _RepoFileHeader.Database);
        _RepoFileHeader.Instance = debugConfig.TryGetSqlServerName(_RepoFileHeader.Instance);
      }
    }

    public virtual OperationResult TryLoginAndHandshake()
    {
      // Each call replaces the auth adapter, so SessionKey and UmsUrl follow the latest login.
      _AuthAdapter = _ServiceFactory.CreateAuthAdapter(_Settings);
      return _AuthAdapter.TryLoginAndHandshake(true, UmsForAgent.AgentConnectionReason.BackupUpload);
    }

    private OperationResult RegisterObjects(string userManagementServiceUrl, string sqlServerInstance, string database)
    {
      var umsClient = _ServiceFactory.CreateUmsService(SessionKey, userManagementServiceUrl);

      //если у сервера еще нет данных о состоянии (или нужно обновить состояние)
      var stateInfo = SettingsStorage.Inst.Configuration.GetProductStateInfo(_ErrorManager);
      // A pending SLA is confirmed once and saved as Confirmed, so later runs skip this step. A
      // failed confirmation stops registration.
      if (stateInfo.SLAState == SLA_State.Requested)
      {
        var confirmSlaResult = umsClient.ComfirmSLA();
        if (confirmSlaResult.Type == ResultType.Failed)
          return confirmSlaResult;
        stateInfo.SLAState = SLA_State.Confirmed;
        SettingsStorage.Inst.Configuration.ProductStateInfoXml.SetValue(stateInfo.ToXml());
      }


      OperationResult result = null;
      // Up to three attempts (i = 2, 1, 0). Example: the first reply is UnregisteredServer, so the
      // server and database are registered and the second attempt can succeed. When all three
      // attempts fail, the last reply is returned.
      for (int i = 2; i >= 0; --i)
      {
        result = RegisterRevision(umsClient, sqlServerInstance, database);
        if (result.Type == ResultType.Successed)
          break;

        // The listed reasons, and any reason not handled below, end registration with that reply;
        // only the two unregistered cases lead to a retry.
        switch (result.FailReason)
        {
          case UmsFailReason.ProductComponentRestriction:
          case UmsFailReason.ExceedLimitOfSqlServers:
          case UmsFailReason.AccountIsBlocked:
          case UmsFailReason.OutsortedAccount:
          case UmsFailReason.UnknownCompany:
          case UmsFailReason.UnknownServer:
          case UmsFailReason.UnknownDatabase:
          case UmsFailReason.UnknownRevision:
          case UmsFailReason.UnknownError:
          case UmsFailReason.InvalidRequest:
          case UmsFailReason.DuplicateRevision:
          case UmsFailReason.AccessDeniedForSqlServer:
          case UmsFailReason.AccessDeniedForDb:
          case UmsFailReason.ExceedLimitOfDatabases:
          case UmsFailReason.ExceedLimitOfSpaceOnAccount:
          case UmsFailReason.ExceedLimitOfSpaceOnServer:
          case UmsFailReason.ExceedLimitOfSpaceOnDatabase:
          case UmsFailReason.DailyBackupLimitExceeded:
          case UmsFailReason.SoftwareComponentRestriction:
          case UmsFailReason.SendBackupReportDisabled:
          case UmsFailReason.BlockedUploadBackupsFromAgent:
            return result;

          // A new server has no databases yet, so the database is registered too before the next
          // attempt.
          case UmsFailReason.UnregisteredServer:
            var registerServerResult = RegisterServer(umsClient, sqlServerInstance);
            if (registerServerResult.Type != ResultType.Successed)
              return registerServerResult;
            
            var registerDbResult = RegisterDb(umsClient, sqlServerInstance, database);
            if (registerDbResult.Type != ResultType.Successed)
              return registerDbResult;
            break;

          case UmsFailReason.UnregisteredDb:
            var reg = RegisterDb(umsClient, sqlServerInstance, database);
            // This break leaves only the switch, so the loop goes on to retry RegisterRevision.
            if(reg.Type == ResultType.Successed)
              break;
            return reg;

          default:
            return result;
        }
      }
      return result;
    }

    private OperationResult RegisterServer(IUmsService umsService, string sqlServerInstance)
    {
      // Server details come from the backup file header; only the display name comes from the
      // revision.
      UmsForAgent.SqlServerInfo sqlServerInfo = new UmsForAgent.SqlServerInfo
      {
        SQLServerEdition = _RepoFileHeader.DBMSEdition,
        SQLServerName = _RepoFileHeader.Instance,
        SQLServerVersion = _RepoFileHeader.DBMSVersion.ToString(),
        SQLServerDisplayName = RevisionForUpload.InstanceDisplayName
      };
      var registerSqlServerResult = umsService.RegisterSqlServer(sqlServerInfo);

      if (registerSqlServerResult.Type == ResultType.Failed)
        _ErrorManager.Log("Не удалось зарегистрировать сервер {0}: {1}", sqlServerInstance, registerSqlServerResult.FailReason);

      return registerSqlServerResult;
    }

    private OperationResult RegisterDb(IUmsService umsService, string sqlServerInstance, string database)
    {
      var registerDbResult = umsService.RegisterDb(sqlServerInstance, database);

      if (registerDbResult.Type == ResultType.Failed)
        _ErrorManager.Log("Не удалось зарегистрировать БД {0}.{1}: {2}", sqlServerInstance, database, registerDbResult.FailReason);


      return registerDbResult;
    }

    /// <summary>
    /// Sends the revision's timing, backup type and file set to the service and keeps the upload
    /// settings from the reply.
    /// </summary>
    private OperationResult RegisterRevision(IUmsService umsService, string sqlServerInstance, string database)
    {
      var backupType = Domain2UmsTypeConverter.ConvertBackupType(RevisionForUpload.RevBackupType);

      var revInfo = new UmsForAgent.RegisteredRevisionInfo()
      {
        RevisionId = RevisionForUpload.Guid,

        BackupCreationStarted = RevisionForUpload.StartCreateTS.Utc,
        BackupCreationEnded = RevisionForUpload.FinishCreateTS.Utc,
        TimeZoneOffset = TimeZoneOffset,
        BackupType = backupType,

        FileSetInfo = _RevHeader.DatabaseFilesToXmlString(),
      };

      // A missing expiration date is logged as a major error. A past date is also left out, so
      // only a future UTC date is sent.
      var cloudEndTime = RevisionForUpload.UploadLocation.CloudExpirationDate;
      if (cloudEndTime.IsNull)
      {
        _ErrorManager.AddError(ErrorSeverityType.Major, "Revision {0} have expiration date {1}", RevisionForUpload.Guid, cloudEndTime.Local);
      }
      else
      {
        var tm = cloudEndTime.Utc;
        if (tm > DateTime.UtcNow)
          revInfo.ExpirationDate = tm;
      }

      var registerResult = umsService.RegisterRevision(sqlServerInstance, database, revInfo);

      if (registerResult.Type == ResultType.Failed)
        _ErrorManager.Log("RegisterRevision-result: type-{0}, failedReason-{1}", registerResult.Type, registerResult.FailReason);

      // The service flags are cast through int into the local flags enum.
      TestMode = (DebugFlagsForUpload)(int)registerResult.DebugFlags;

      // These values are copied whatever the reply's Type, so each attempt overwrites the previous
      // one's.
      StorageServiceUrl = registerResult.RepositoreServiceURL;
      StorageUploadUrl = registerResult.RepositoreServiceUploadURL;
      StorageHashlistDownloadUrl = registerResult.RepositoreServiceDownloadHashlistUrl;
      IsFirstRevisionUms = registerResult.IsFirstRevision;
      ResumeUpload = registerResult.Resume;

      return registerResult;
    }
  }
}
