/*
 * Provides the agent's download and restore calls to the user management service. Each public
 * method forwards to the service client held by BaseUmsAdapter and converts the service's wire
 * result into the shared OperationResult type with RepoProxy2Common. Most calls run inside
 * UmsDoIt, so an invalid session triggers a relogin and connection faults are either retried or
 * turned into failed results. When UmsDoIt hands back an untyped failure, UmsResultFactory turns
 * it into a failed result of the expected type. LoginAndHandshake must have succeeded before any
 * call.
 */
using System;
using System.Collections.Generic;
using CloudBLL.BLL;
using TalreRix.AgentBLL;
using UmsForAgent;
using RevBackupType = UmsForAgent.RevBackupType;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.UmsLight;

namespace TalreRix.SharedLocalBLL.Downloading
{
 public class UmsDownloadAdapter : BaseUmsAdapter, IUmsDownloadAdapter
 {
  /// <summary>
  /// Passed to the base as the connection-break timeout: the minutes UmsDoIt sleeps before retrying
  /// a dropped connection, and the wait it passes along in a connection failure.
  /// </summary>
  private const int WEB_EX_TIMEOUT_MINUTES = 1;
  /// <summary>
  /// No debug-info handler is passed. waitHere decides whether UmsDoIt sleeps on errors and retries
  /// dropped connections, or returns the failure at once.
  /// </summary>
  public UmsDownloadAdapter(IErrorManager errorManager, IAuthCredentials umsConnectionSettings, bool waitHere) : base(umsConnectionSettings, errorManager, null, WEB_EX_TIMEOUT_MINUTES, waitHere)
  {
  }

  public OperationResult<DownloadListInfo> PrepareBackup(Guid revisionId, CloudBLL.BLL.RevRetrievingMode downloadMode)
  {
   UmsForAgent.RevRetrievingMode mode = ConvertDownloadMode(downloadMode);
   return DoIt(() => _Service.PrepareBackup(revisionId, mode));
  }

  /// <summary>
  /// Maps between two enums with matching member names; any unmatched value becomes Unknown rather
  /// than throwing.
  /// </summary>
  private static UmsForAgent.RevRetrievingMode ConvertDownloadMode(CloudBLL.BLL.RevRetrievingMode downloadMode)
  {
   switch (downloadMode)
   {
    case CloudBLL.BLL.RevRetrievingMode.AllNecessary:
     return UmsForAgent.RevRetrievingMode.AllNecessary;
    case CloudBLL.BLL.RevRetrievingMode.OnlyCurrent:
     return UmsForAgent.RevRetrievingMode.OnlyCurrent;
    default:
     return UmsForAgent.RevRetrievingMode.Unknown;
   }
  }

  public OperationResult<DownloadListInfo> CheckBackupPreparation(Guid revisionId, CloudBLL.BLL.RevRetrievingMode downloadMode)
  {
   UmsForAgent.RevRetrievingMode mode = ConvertDownloadMode(downloadMode);
   return DoIt(() => _Service.CheckBackupPreparation(revisionId, mode));
  }

  public OperationResult<DownloadListInfo> PrepareNextRevision(string instance, string db, Guid revisionId)
  {
   return DoIt(() => _Service.PrepareNextRevision(instance, db, revisionId));
  }

  public OperationResult<DownloadListInfo> PrepareRevisionAfterDate(string instance, string db, DateTime startDate)
  {
   return DoIt(() => _Service.PrepareRevisionAfterDate(instance, db, startDate));
  }

  /// <summary>
  /// Shared wrapper for the four preparation calls. The delegate is invoked inside UmsDoIt, so it
  /// is rerun after a relogin or a connection wait. Here the converter is built with no error
  /// manager, unlike in the wrappers further down.
  /// </summary>
  private OperationResult<DownloadListInfo> DoIt(DownloadDel del)
  {
   RepoProxy2Common _RepoProxy2Common = new RepoProxy2Common(null);
   OperationResult result = UmsDoIt(() =>
   {
    var ums2Res = del(); // object|exception
    return _RepoProxy2Common.ToSharedType<OperationResultString2OfDownloadListInfoString, OperationResult<DownloadListInfo>>(ums2Res);
   });
   // UmsDoIt returns a plain OperationResult when it builds its own failure, for a lost connection
   // or a thrown exception, and that result is converted into a typed failure here.
   if (result is OperationResult<DownloadListInfo>)
    return (OperationResult<DownloadListInfo>)result;
   return UmsResultFactory.GetFailedDownloadListInfoResponse(result);
  }

  /// <summary>
  /// Lets DoIt accept any parameterless service call that returns the DownloadListInfo wire result.
  /// </summary>
  private delegate OperationResultString2OfDownloadListInfoString DownloadDel();

  public OperationResult<List<SqlServerInfoAD>> GetAvailableSqlServers()
  {
   // This call and GetAvailableRevisions go to the service directly rather than through UmsDoIt,
   // so there is no relogin or waiting, and exceptions reach the caller.
   var ums2Res = this._Service.GetAvailableSqlServers(); // object|exception
   RepoProxy2Common _RepoProxy2Common = new RepoProxy2Common(null);
   var restoreRes2 = _RepoProxy2Common.ToSharedType<OperationResultString2OfListOfSqlServerInfoADString, OperationResult<List<SqlServerInfoAD>>>(ums2Res);
   if (restoreRes2 != null)
    return restoreRes2;
   return OperationResult<List<SqlServerInfoAD>>.GetFailed(restoreRes2.FailReason, restoreRes2.MinutesToWait);
  }

  public OperationResult<List<RevisionInfoAD>> GetAvailableRevisions(int databaseId, int pageSize, DateTime startDate, DateTime endDate, BackupTypeFilter backupType)
  {
   RevBackupType type;
   // Only FullOnly narrows the request to full backups; every other filter value is sent as
   // Unknown.
   if (backupType == BackupTypeFilter.FullOnly)
   {
    type = RevBackupType.Full;
   } else
   {
    type = RevBackupType.Unknown;
   }
   var ums2Res = this._Service.GetAvailableRevisions(databaseId, pageSize, startDate, endDate, type); // object|exception
   RepoProxy2Common _RepoProxy2Common = new RepoProxy2Common(null);
   var restoreRes2 = _RepoProxy2Common.ToSharedType<OperationResultString2OfListOfRevisionInfoADString, OperationResult<List<RevisionInfoAD>>>(ums2Res);
   if (restoreRes2 != null)
    return restoreRes2;
   return OperationResult<List<RevisionInfoAD>>.GetFailed(restoreRes2.FailReason, restoreRes2.MinutesToWait);
  }

  public OperationResult<UmsForAgent.ContainerInfo> GetContainerInfo(Guid agentId, int storageId)
  {
   var result = UmsDoIt(() =>
   {
    var ums2Res = this._Service.GetContainerInfo(agentId, storageId); // object|exception
    RepoProxy2Common _RepoProxy2Common = new RepoProxy2Common(_ErrorManager);
    return _RepoProxy2Common.ToSharedType<OperationResultString2OfContainerInfo, OperationResult<UmsForAgent.ContainerInfo>>(ums2Res);
   });
   if (result is OperationResult<UmsForAgent.ContainerInfo>)
    return (OperationResult<UmsForAgent.ContainerInfo>)result;
   return UmsResultFactory.GetFailOperation<UmsForAgent.ContainerInfo>(result);
  }

  public OperationResult<Rev2Blob[]> GetRevisionInfoForRestore(Guid revisionId, CloudBLL.BLL.RevRetrievingMode downloadMode)
  {
   var result = UmsDoIt(() => {
    var mode = ConvertDownloadMode(downloadMode);
    var ums2Res = this._Service.GetRevInfoForRestore(revisionId, mode); // object|exception
    RepoProxy2Common _RepoProxy2Common = new RepoProxy2Common(_ErrorManager);
    return _RepoProxy2Common.ToSharedType<OperationResultString2OfArrayOfRev2BlobString, OperationResult<Rev2Blob[]>>(ums2Res);
   });
   if (result is OperationResult<Rev2Blob[]>)
    return (OperationResult<Rev2Blob[]>)result;
   return UmsResultFactory.GetFailOperation<Rev2Blob[]>(result);
  }

  public OperationResult<BulkDownloadRevsData> GetRevisionsForDownload(Dictionary<int, DateTime> dictionary, bool onlyLast)
  {
   var result = UmsDoIt(() =>
   {
    // The dictionary is split into two parallel arrays in which index i holds one database id and
    // its start date, in the dictionary's enumeration order. Example: {5: d1, 9: d2} becomes [5,
    // 9] and [d1, d2], and an empty dictionary sends two empty arrays. Because this happens inside
    // the lambda, the arrays are rebuilt each time UmsDoIt reruns it.
    var dbIdList = new int[dictionary.Count];
    var startDateList = new DateTime[dictionary.Count];

    var i = 0;
    foreach (var pair in dictionary)
    {
     dbIdList[i] = pair.Key;
     startDateList[i] = pair.Value;
     i++;
    }

    var ums2Res = this._Service.GetRevisionsForDownload(dbIdList, startDateList, onlyLast); // object|exception
    RepoProxy2Common _RepoProxy2Common = new RepoProxy2Common(_ErrorManager);
    return _RepoProxy2Common.ToSharedType<OperationResultString2OfBulkDownloadRevsDataString, OperationResult<BulkDownloadRevsData>>(ums2Res);
   });
   if (result is OperationResult<BulkDownloadRevsData>)
    return (OperationResult<BulkDownloadRevsData>)result;
   return UmsResultFactory.GetFailOperation<BulkDownloadRevsData>(result);
  }

  public OperationResult<UmsForAgent.HubDetailsString> GetNotificationHubDetails()
  {
   var result = this.UmsDoIt(() =>
   {
    var ums2Res = this._Service.GetNotificationHubDetails(); // object|exception
    RepoProxy2Common _RepoProxy2Common = new RepoProxy2Common(_ErrorManager);
    return _RepoProxy2Common.ToSharedType<OperationResultString2OfHubDetailsString, OperationResult<UmsForAgent.HubDetailsString>>(ums2Res);
   });
   if (result is OperationResult<UmsForAgent.HubDetailsString>)
    return (OperationResult<UmsForAgent.HubDetailsString>)result;
   return UmsResultFactory.GetFailOperation<UmsForAgent.HubDetailsString>(result);
  }
 }
}
