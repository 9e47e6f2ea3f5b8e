/*
 * Opens a backup storage file through DbViewer, reads its header and builds a result of type T
 * from the header and file metadata. A subclass then adds its own details in GetDetails while the
 * viewer is still open. GetStorageFileInfo wraps this work and turns a null result, a
 * NewerFormatException, any other exception, errors collected by _ErrorManager, or a message a
 * subclass put in Error into a failed ServiceQueryResult. _DbViewer, _StorageInfo and FileName are
 * shared state set during GetCoreValue, and the subclass reads them from GetDetails and the
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL
{
  public abstract class BaseFileInfoExtractor<T> where T : TalreRix.SharedLocalBLL.DALSerializable.RevFileInfo, new()
  {
    /// <summary>
    /// It is built with no listeners and collects the errors that DbViewer reports as well as
    /// exceptions caught in GetStorageFileInfo.
    /// </summary>
    protected readonly SpyErrorManager _ErrorManager;
    /// <summary>
    /// A subclass sets this from GetDetails to fail the result; the text goes ahead of the
    /// collected errors.
    /// </summary>
    protected string Error;
    protected DbViewer _DbViewer;
    protected string FileName;
    protected StorageInfo _StorageInfo;

    public BaseFileInfoExtractor()
    {
      _ErrorManager = new SpyErrorManager(new IErrorListener[0]);
    }

    /// <summary>
    /// A missing file is not an error and yields an info with FileExists false. If an exception
    /// comes out of GetCoreValue, the assignment never completes, so Value is null in those
    /// results. When only Error or collected errors are present, Value still carries the built
    /// info.
    /// </summary>
    public ServiceQueryResult<T> GetStorageFileInfo(string filePath)
    {
      T storageFileInfo = default(T);
      try
      {
        storageFileInfo = GetCoreValue(filePath);
        if (storageFileInfo == null)
        {
          ServiceQueryResult<T> serviceQueryResult = new ServiceQueryResult<T>();
          serviceQueryResult.Value = default (T);
          serviceQueryResult.Error = "Specified file is not created by GalviRen Backup.";
          serviceQueryResult.FailReason = ServiceFailReason.Error;
          return serviceQueryResult;
        }
      }
      catch (NewerFormatException)
      {
        return new ServiceQueryResult<T>()
        {
          Error = string.Format("The backup file you are trying to restore was created with a newer version of the {0} and cannot be restored with this version. Please download and install the latest version of the {0} software.", (object) AppInfo.NameForEnvironment),
          FailReason = ServiceFailReason.Error,
          Value = storageFileInfo
        };
      }
      catch (Exception ex)
      {
        _ErrorManager.AddError(ex);
      }
      // With Error "X" and collected errors "Y", the message is "X", a newline, then "Y".
      if (_ErrorManager.HasErrors || !string.IsNullOrEmpty(Error))
      {
        string allErrors = _ErrorManager.GetAllErrors();
        if (!string.IsNullOrEmpty(Error))
          allErrors = Error + Environment.NewLine + allErrors;
        return new ServiceQueryResult<T>()
        {
          Error = allErrors,
          FailReason = ServiceFailReason.Error,
          Value = storageFileInfo
        };
      }
      return new ServiceQueryResult<T>() { Value = storageFileInfo };
    }

    /// <summary>
    /// The viewer is disposed when the using block ends, so GetDetails and anything else that reads
    /// _DbViewer must run inside it. _DbViewer keeps pointing at the disposed viewer afterwards.
    /// </summary>
    private T GetCoreValue(string filePath)
    {
      if (!File.Exists(filePath))
      {
        T obj = new T();
        obj.FileName = filePath;
        obj.FileExists = false;
        return obj;
      }
      FileName = filePath;
      using (DbViewer db = _DbViewer = new DbViewer(StreamCreator.GetBinaryReader(filePath), _ErrorManager))
      {
        _StorageInfo = _DbViewer.GetFileHeader();
        if (_StorageInfo != null)
        {
          FileInfo fileInfo = new FileInfo(filePath);
          T from = new T();
          from.FileName = filePath;
          from.FileExists = true;
          from.StorageInfo = ConvertStorageInfo(_StorageInfo);
          from.FileSize = fileInfo.Length;
          from.CreationTimeUtc = fileInfo.CreationTimeUtc;
          T data = from;
          GetDetails(data);
          return data;
        }
      }
      // A file whose header cannot be read returns null, which the caller reports as not being a
      // backup file.
      return default (T);
    }

    /// <summary>
    /// PassPhrase receives the stored passphrase hash, not a passphrase.
    /// </summary>
    protected TransStorageInfo ConvertStorageInfo(StorageInfo storageInfo)
    {
      return new TransStorageInfo()
      {
        ChainNodes = storageInfo.ChainNodes,
        ComputerName = storageInfo.ComputerName,
        Database = storageInfo.Database,
        DBMSEdition = storageInfo.DBMSEdition,
        DBMSVersion = storageInfo.DBMSVersion,
        Instance = storageInfo.Instance,
        NetVersion = storageInfo.NetVersion,
        OSVersion = storageInfo.OSVersion,
        PassPhrase = storageInfo.PassPhraseHash,
        SingleRevisionInFile = storageInfo.SingleRevisionInFile
      };
    }

    /// <summary>
    /// It is called only when the header was read, with the viewer open and _StorageInfo and
    /// FileName set.
    /// </summary>
    protected abstract void GetDetails(T result);
    

    #region Common

    /// <summary>
    /// It reads one header per revision at that revision's offset and keeps the order GetRevisions
    /// returns.
    /// </summary>
    protected SmallRevInfo[] GetRevisionsFromCurrentFile()
    {
      List<Revision> revisions = _DbViewer.GetRevisions();
      List<SmallRevInfo> list = new List<SmallRevInfo>();
      for (int index = 0; index < revisions.Count; ++index)
      {
        Revision revision = revisions[index];
        RevHeader revHeader = _DbViewer.GetRevisionInfo(revision.Offset);
        SmallRevInfo from = ConvertRevInfo(FileName, revision.ID, revHeader);
        list.Add(@from);
      }
      return list.ToArray();
    }

    /// <summary>
    /// The file name comes in as a parameter rather than from the field, and the creation time is
    /// the UTC form of the backup start time.
    /// </summary>
    protected SmallRevInfo ConvertRevInfo(string filename, int revisionId, RevHeader revHeader)
    {
      SmallRevInfo smallRevInfo = new SmallRevInfo();
      smallRevInfo.FileName = filename;
      smallRevInfo.IdInFile = revisionId;
      smallRevInfo.RevisionGuid = revHeader.RevisionId;
      smallRevInfo.BackupSize = revHeader.BackupSize;
      smallRevInfo.DateCreatedUtc = revHeader.StartBackupTime.Utc;
      smallRevInfo.BackupType = revHeader.RevBackupType;
      smallRevInfo.StorageType = revHeader.RevStorageType;
      return smallRevInfo;
    } 

    #endregion
 }
}
