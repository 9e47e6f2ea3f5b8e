/*
 * Supporting types for uploading a revision: result holders, reply validation, storage-service
 * adapters and a rate limiter. UploadResult brings both the CloudBLL and the StorageSharedTypes
 * operation results into one shape for logging and fault handling. ResultValidator checks a parsed
 * storage reply against the enum values that could not be read and replaces it with a Skip failure
 * where the reply cannot be used. The two adapters map one interface onto two sets of
 * repository-service calls. TrafficShaper turns recent chunk sizes and times into a pause that
 * holds the sending rate near a target.
 */
using System;
using System.Collections.Generic;
using CloudBLL.BLL;
using Microsoft.AspNet.SignalR.Client;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.StorageSharedTypes;
using FaultReaction = TalreRix.StorageSharedTypes.FaultReaction;
using RepoFailReason = TalreRix.StorageSharedTypes.RepoFailReason;
using OperationResult = CloudBLL.BLL.OperationResult;
using ResultType = CloudBLL.BLL.ResultType;
using UploadStatus = TalreRix.StorageSharedTypes.UploadStatus;

namespace TalreRix.AgentBLL.Uploading
{
  /// <summary>
  /// A single result shape built from either result type, carrying the reaction and wait time that
  /// the caller acts on.
  /// </summary>
  public class UploadResult
  {
    public FaultReaction FaultReaction;
    public int MinutesToWait;
    public ResultType Type;
    public UmsFailReason FailReason;

    public static UploadResult ConvertFrom(OperationResult result)
    {
      return new UploadResult()
      {
        FailReason = result.FailReason,
        Type = result.Type,
        FaultReaction = TalreRix.SharedLocalBLL.Ums.UmsResultManager.GetFaultReactionFromFailReason(result.FailReason),
        MinutesToWait = result.MinutesToWait > 0 ? result.MinutesToWait : TalreRix.SharedLocalBLL.Ums.UmsResultManager.GetMinutesToWaitFromFailReason(result.FailReason)
      };
    }

    public static UploadResult ConvertFrom(TalreRix.StorageSharedTypes.OperationResult result)
    {
      // The storage reply already carries a reaction and a wait, so only the reason and the type
      // are translated.
      return new UploadResult()
      {
        FailReason = TalreRix.SharedLocalBLL.Ums.UmsResultManager.ConvertFailReason(result.FailReason),
        FaultReaction = result.FaultReaction,
        MinutesToWait = result.MinutesToWait,
        Type = TalreRix.SharedLocalBLL.Ums.UmsResultManager.ConvertResultType(result.Type)
      };
    }

    public static UploadResult GetFailed(FaultReaction faultReaction, int minutesToWait)
    {
      // Built locally without a reply, so the reason is set to UnknownError.
      return new UploadResult() { FaultReaction = faultReaction, MinutesToWait = minutesToWait, Type = ResultType.Failed, FailReason = UmsFailReason.UnknownError };
    }

    public string GetMessageForLog(string operation)
    {
      // Only Successed counts as success; every other ResultType is logged with its reason and
      // reaction.
      return Type == ResultType.Successed ? GetSuccessfulMessageForLog(operation) : GetFailMessageForLog(operation);
    }

    protected virtual string GetSuccessfulMessageForLog(string operation)
    {
      return string.Format("{0}-result: success", operation);
    }

    protected virtual string GetFailMessageForLog(string operation)
    {
      return string.Format("{0}-result: fail (reason-{1}, reaction-{2})", operation, FailReason, FaultReaction);
    }
  }

  public class UploadStatusAndReason
  {
    public readonly TalreRix.SharedLocalBLL.RevisionUploadStatus Status;
    public readonly EventId EventId;
    public readonly int MinutesToWait;
    public readonly bool SupressErrorRegistration;

    public UploadStatusAndReason(TalreRix.SharedLocalBLL.RevisionUploadStatus status, EventId eventId, int minutesToWait = 0, bool suppressErrorRegistration = false)
    {
      Status = status;
      EventId = eventId;
      MinutesToWait = minutesToWait;
      SupressErrorRegistration = suppressErrorRegistration;
    }
  }

  public struct UploadBlockItem
  {
    public int DatabaseId;
    public int LocationId;

    public UploadBlockItem(int databaseId, int locationId)
    {
      DatabaseId = databaseId;
      LocationId = locationId;
    }

    public override string ToString()
    {
      return string.Format("(dbId={0};locationId={1})", DatabaseId, LocationId);
    }

    /// <summary>
    /// Hashes the "(db;location)" text, so items with equal fields hash alike. This matches the
    /// default struct equality, which compares both fields.
    /// </summary>
    public override int GetHashCode()
    {
      return string.Format("({0};{1})", DatabaseId, LocationId).GetHashCode();
    }
  }

  /// <summary>
  /// Checks parsed storage replies against unknownValues, which is keyed by enum type and holds the
  /// raw text that failed to parse. Unusable replies become Skip failures with a one-minute wait.
  /// </summary>
  class ResultValidator
  {
    IErrorManager _ErrorManager;

    public ResultValidator(IErrorManager errorManager)
    {
      _ErrorManager = errorManager;
    }

    public StorageSharedTypes.OperationResult ValidateOperationResult(StorageSharedTypes.OperationResult result, Dictionary<Type, string> unknownValues)
    {
      // An unreadable ResultType makes the whole reply meaningless, so it is failed with Skip
      // and a 1-minute wait.
      if (unknownValues.ContainsKey(typeof(StorageSharedTypes.ResultType)))
      {
        _ErrorManager.Log(InvalidEnumValue("ResultType", unknownValues[typeof(StorageSharedTypes.ResultType)]));
        return StorageSharedTypes.OperationResult.GetFailed(FaultReaction.Skip, 1);
      }

      // The fault reaction and fail reason mean something only in a failed reply.
      if (result.Type == StorageSharedTypes.ResultType.Fail)
      {
        if (unknownValues.ContainsKey(typeof(FaultReaction)))
        {
          _ErrorManager.Log(InvalidEnumValue("FaultReaction", unknownValues[typeof(FaultReaction)]));
          return StorageSharedTypes.OperationResult.GetFailed(FaultReaction.Skip, 1);
        }

        // An unknown fail reason is only logged, and the reply still passes through.
        if (unknownValues.ContainsKey(typeof(RepoFailReason)))
        {
          _ErrorManager.Log(InvalidEnumValue("RepoFailReason", unknownValues[typeof(RepoFailReason)]));
        }
      }

      return result;
    }

    public PrepareUploadResult ValidatePrepareUploadResult(PrepareUploadResult result, Dictionary<Type, string> unknownValues)
    {
      var result2 = ValidateOperationResult(result, unknownValues);
      // UploadStatus and section values are checked only when the validated type is Success.
      if (result2.Type == StorageSharedTypes.ResultType.Success)
      {
        if (unknownValues.ContainsKey(typeof(UploadStatus)))
        {
          _ErrorManager.Log(InvalidEnumValue("UploadStatus", unknownValues[typeof(UploadStatus)]));
          return PrepareUploadResult.GetFailed(UploadStatus.NotStarted, FaultReaction.Skip, RepoFailReason.None, 1);
        }

        if (unknownValues.ContainsKey(typeof(StorageSharedTypes.TransmittedSectionType)))
        {
          _ErrorManager.Log(InvalidEnumValue("TransmittedSectionType", unknownValues[typeof(StorageSharedTypes.TransmittedSectionType)]));
          return PrepareUploadResult.GetFailed(UploadStatus.NotStarted, FaultReaction.Skip, RepoFailReason.None, 1);
        }
      }

      // ValidateOperationResult returns either the input or a failure built by GetFailed. Any
      // result that is not a PrepareUploadResult has its four fields copied into a new one, so
      // callers always get this type.
      if (result2 is PrepareUploadResult)
        return (PrepareUploadResult)result2;

      return new PrepareUploadResult()
      {
        Type = result2.Type,
        FailReason = result2.FailReason,
        FaultReaction = result2.FaultReaction,
        MinutesToWait = result2.MinutesToWait
      };
    }

    /// <summary>
    /// Builds the log line, in Russian, that names the enum and the value that could not be read.
    /// </summary>
    private string InvalidEnumValue(string enumName, string invalidValue)
    {
      return String.Format("Неверное значение перечисления {0}: {1}.", enumName, invalidValue);
    }
  }

  /// <summary>
  /// Maps the adapter interface onto the repository-service methods without a suffix. Most of these
  /// calls send only the session key. revisionId, the timestamp, and the instance and database
  /// names are accepted but never sent.
  /// </summary>
  public class StorageServiceProxyAdapter : IStorageServiceProxyAdapter
  {
    public readonly RepositoryCode.RepositoryService _RepoService;

    public StorageServiceProxyAdapter(RepositoryCode.RepositoryService storageServiceProxy)
    {
      _RepoService = storageServiceProxy;
    }
    
    public RepositoryCode.PrepareUploadResultString PrepareUploadRevision(Guid sessionKey, Guid revisionId, RepositoryCode.StorageInfo header, bool resumeUpload)
    {
      // The service takes the header before the revision ID, which is the reverse of this method's
      // parameter order.
      return _RepoService.PrepareUploadRevision(sessionKey, header, revisionId, resumeUpload);
    }
    public RepositoryCode.OperationResultString StartUploadRevision(Guid sessionKey, RepositoryCode.StorageInfo header, RepositoryCode.RevisionInfo revisionInfo, string agentVersion)
    {
      return _RepoService.StartUploadRevision(sessionKey, header, revisionInfo, agentVersion);
    }
    public RepositoryCode.BinaryMethodResultString GetHashHashList(Guid sessionKey, Guid revisionId)
    {
      return _RepoService.GetHashHashList(sessionKey);
    }
    public RepositoryCode.BinaryMethodResultString GetTailHashList(Guid sessionKey, Guid revisionId, Int32 tailNumber)
    {
      return _RepoService.GetTailHashList(sessionKey, tailNumber);
    }
    public RepositoryCode.OperationResultString FixFragmentSet(Guid sessionKey, Guid revisionId, Byte[] expectedTotalHash, TransmittedSectionType nextSection, Int64 timestamp)
    {
      return _RepoService.FixFragmentSet2(sessionKey, expectedTotalHash, Common2RepoProxy.Convert(nextSection));
    }
    public RepositoryCode.OperationResultString CommitRevision(Guid sessionKey, Guid revisionId)
    {
      return _RepoService.CommitRevision(sessionKey);
    }
    public RepositoryCode.OperationResultString RollbackRevision(Guid sessionKey, string instanceName, string databaseName, Guid revisionId)
    {
      return _RepoService.RollbackRevision(sessionKey);
    }

    public RepositoryCode.RevisionUploadResultString SendChecksums(Guid sessionKey, RepositoryCode.ChecksumInfo[] checksums)
    {
      return _RepoService.SendChecksums_v2(sessionKey, checksums);
    }
    public RepositoryCode.OperationResultString ConfirmChecksums(Guid sessionKey, Guid[] confirmedRevisions)
    {
      return _RepoService.ConfirmChecksums(sessionKey, confirmedRevisions);
    }
  }

  /// <summary>
  /// Maps the same interface onto the _3 service methods. These pass revisionId, plus the timestamp
  /// to FixFragmentSet_3_2 and the instance and database names to RollbackRevision_3_1.
  /// SendChecksums and ConfirmChecksums call the same methods as the other adapter.
  /// </summary>
  public class StorageServiceProxyAdapter_3 : IStorageServiceProxyAdapter
  {
    public readonly RepositoryCode.RepositoryService _RepoService;

    public StorageServiceProxyAdapter_3(RepositoryCode.RepositoryService storageServiceProxy)
    {
      _RepoService = storageServiceProxy;
    }

    public RepositoryCode.PrepareUploadResultString PrepareUploadRevision(Guid sessionKey, Guid revisionId, RepositoryCode.StorageInfo header, bool resumeUpload)
    {
      return _RepoService.PrepareUploadRevision_3(sessionKey, header, revisionId, resumeUpload);
    }
    public RepositoryCode.OperationResultString StartUploadRevision(Guid sessionKey, RepositoryCode.StorageInfo header, RepositoryCode.RevisionInfo revisionInfo, string agentVersion)
    {
      return _RepoService.StartUploadRevision_3(sessionKey, header, revisionInfo, agentVersion);
    }
    public RepositoryCode.BinaryMethodResultString GetHashHashList(Guid sessionKey, Guid revisionId)
    {
      return _RepoService.GetHashHashList_3(sessionKey, revisionId);
    }
    public RepositoryCode.BinaryMethodResultString GetTailHashList(Guid sessionKey, Guid revisionId, Int32 tailNumber)
    {
      return _RepoService.GetTailHashList_3(sessionKey, revisionId, tailNumber);
    }
    public RepositoryCode.OperationResultString FixFragmentSet(Guid sessionKey, Guid revisionId, Byte[] expectedTotalHash, TransmittedSectionType nextSection, Int64 timestamp)
    {
      return _RepoService.FixFragmentSet_3_2(sessionKey, revisionId, expectedTotalHash, Common2RepoProxy.Convert(nextSection), timestamp);
    }
    public RepositoryCode.OperationResultString CommitRevision(Guid sessionKey, Guid revisionId)
    {
      return _RepoService.CommitRevision_3(sessionKey, revisionId);
    }
    public RepositoryCode.OperationResultString RollbackRevision(Guid sessionKey, string instanceName, string databaseName, Guid revisionId)
    {
      return _RepoService.RollbackRevision_3_1(sessionKey, revisionId, instanceName, databaseName);
    }
    public RepositoryCode.RevisionUploadResultString SendChecksums(Guid sessionKey, RepositoryCode.ChecksumInfo[] checksums)
    {
      return _RepoService.SendChecksums_v2(sessionKey, checksums);
    }
    public RepositoryCode.OperationResultString ConfirmChecksums(Guid sessionKey, Guid[] confirmedRevisions)
    {
      return _RepoService.ConfirmChecksums(sessionKey, confirmedRevisions);
    }
  }

  /// <summary>
  /// Keeps a sliding window of the latest send times and chunk sizes, measures the rate over that
  /// window, and works out how many seconds to wait to bring it down to WantedSpeed.
  /// </summary>
  public class TrafficShaper
  {
    /// <summary>
    /// The window holds at most five points, so the rate covers up to four chunks.
    /// </summary>
    private const int MAX_SAMPLE_SIZE = 5;

    private readonly int[] ChunkSizes;
    private readonly DateTime[] TimePoints;

    public int CurrentSpeed { get; private set; }
    private int SampleSize;
    private readonly int WantedSpeed;
    private double SampleInterval;
    private int TotalDataSize;

    public TrafficShaper(int wantedSpeed)
    {
      WantedSpeed = wantedSpeed;
      TimePoints = new DateTime[MAX_SAMPLE_SIZE];
      ChunkSizes = new int[MAX_SAMPLE_SIZE];
    }

    public void FixPoint(DateTime dateTime, int size)
    {
      if (SampleSize < MAX_SAMPLE_SIZE)
        ++SampleSize;

      // The shift runs from the top down so no value is overwritten before it moves. Once the
      // window is full, the entry at index 3 overwrites the oldest one at index 4.
      for (int i = SampleSize - 2; i >= 0; --i)
      {
        TimePoints[i + 1] = TimePoints[i];
        ChunkSizes[i + 1] = ChunkSizes[i];
      }

      ChunkSizes[0] = size;
      TimePoints[0] = dateTime;

      if (SampleSize > 1)
      {
        // The oldest point only marks where the window starts, so its chunk is left out of the
        // total below.
        SampleInterval = (TimePoints[0] - TimePoints[SampleSize - 1]).TotalSeconds;

        TotalDataSize = 0;
        for (int i = 0; i < SampleSize - 1; ++i)
          TotalDataSize += ChunkSizes[i];

        // Example: sizes 100, 200 and 300 at 0 s, 1 s and 2 s give a 2 s interval and a total of
        // 300 + 200 = 500, so CurrentSpeed is 250.
        CurrentSpeed = (int)(TotalDataSize / SampleInterval);
      }
    }

    /// <summary>
    /// Returns a pause in whole seconds. It is 0 when shaping is off (WantedSpeed of 0 or less),
    /// when there are fewer than two points, or when the measured rate is under the target.
    /// </summary>
    public int GetPause()
    {
      int result;
      if (WantedSpeed <= 0)
        result = 0;

      else if (SampleSize < 2)
        result = 0;

      else
      {
        int diff = CurrentSpeed - WantedSpeed;

        if (diff < 0)
          result = 0;

        else
        {
          int pauseSeconds = TotalDataSize / WantedSpeed;
          // Example: a total of 500 over 2 s with a target of 100 needs 5 s, so the pause is 5 - 2
          // = 3. The result cannot fall below zero here, because CurrentSpeed ≥ WantedSpeed means
          // TotalDataSize ≥ WantedSpeed × SampleInterval.
          result = pauseSeconds - (int)SampleInterval;
        }
      }

      return result;
    }
  }
}
