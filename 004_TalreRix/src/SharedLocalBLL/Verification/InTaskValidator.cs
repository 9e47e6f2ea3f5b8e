/*
 * Validates the backups recorded for a validate task. ExecuteValidateTask opens the database at
 * the task's target path, fills a revision list through RevListForRestoreResolver starting from
 * the last header, and checks each revision's file with ValidateOneFile. ValidateOneFile
 * recomputes a checksum for each revision header in a file, compares it with the stored original,
 * and maps mismatches and exceptions to an InlineValidationStatus. Both methods add dated lines to
 * task.ResultLogMessage and push the text to the manager's cache through UpdateText after each
 * change. The task ends Completed only on Success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.BackupDB.Integrity;
using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.SharedLocalBLL.Verification
{
  public class InTaskValidator
  {
    private readonly TaskQueueManager _Manager;
    private readonly IErrorManager _ErrorManager;
    /// <summary>
    /// When true, the returned message is the whole accumulated log; otherwise it is only the final
    /// message.
    /// </summary>
    private readonly bool _DetailedLog;

    public InTaskValidator(TaskQueueManager manager, IErrorManager errorManager, bool detailedLog)
    {
      _Manager = manager;
      _ErrorManager = errorManager;
      _DetailedLog = detailedLog;
    }

    /// <summary>
    /// A corrupted file does not stop the loop, but a missing file, an invalid passphrase or a
    /// validation error ends it. Any exception that escapes, including one from opening the
    /// database, makes the result ErrorOnValidation.
    /// </summary>
    public TaskExecutionResult ExecuteValidateTask(ValidateIntegrityTask task)
    {
      task.ResultLogMessage = string.Empty;
      UpdateText(task);
      var validationStatus = InlineValidationStatus.Success;
      string msg = string.Empty;
      try
      {
        var dbIsEmptyOrWasNotFound = false;

        var revs = new List<RevisionForRestore>();
        using (var viewer = new DbViewer(task.TargetPath, _ErrorManager))
        {
          var headers = viewer.GetRevisions();
          // An empty database fails validation without checking any file.
          if (headers.Count == 0)
          {
            task.ResultLogMessage += TextWorker.FormatWithDate("Backups were not found.");
            validationStatus = InlineValidationStatus.ErrorOnValidation;
            dbIsEmptyOrWasNotFound = true;
          }
          else
          {
            // Resolution starts from the last header in list order.
            Guid lastRevId = headers[headers.Count - 1].GUID;
            var repoResolver = new RevListForRestoreResolver(_ErrorManager, viewer, revs, true);
            repoResolver.Resolve(lastRevId);
          }
        }

        if (!dbIsEmptyOrWasNotFound)
        {
          foreach (RevisionForRestore revision in revs)
          {
            string targetFile = revision.FileName;
            Validation_status_and_text validation = ValidateOneFile(task, targetFile);
            msg = validation.Message;
            // The first fatal status stops the loop and replaces any Corrupted status recorded
            // earlier.
            if (validation.Status == InlineValidationStatus.ErrorOnValidation ||
              validation.Status == InlineValidationStatus.FileWasNotFound ||
              validation.Status == InlineValidationStatus.InvalidPassphrase)
            {
              validationStatus = validation.Status;
              break;
            }
            // Corrupted is kept, but the loop continues so later files are still checked.
            if (validation.Status == InlineValidationStatus.Corrupted &&
              validationStatus != InlineValidationStatus.ErrorOnValidation)
              validationStatus = validation.Status;
          }
        }
      }
      catch (Exception ex)
      {
        validationStatus = InlineValidationStatus.ErrorOnValidation;
        _ErrorManager.AddError(ex, "Error on validation");
      }

      // Only Success and Corrupted add a summary line. Other statuses keep msg from the last
      // ValidateOneFile call, which is empty if an exception came before any file was checked.
      bool writeSummary = true;
      switch (validationStatus)
      {
        case InlineValidationStatus.Success:
          msg = "Integrity validation has been successfully completed.";
          break;
        case InlineValidationStatus.Corrupted:
          msg = "Integrity validation has been completed.";
          break;
        default:
          writeSummary = false;
          break;
      }
      if (writeSummary)
      {
        string text = TextWorker.FormatWithDate(msg);
        _ErrorManager.Log(text);
        task.ResultLogMessage += text;
        UpdateText(task);
      }
      var status = validationStatus == InlineValidationStatus.Success ? UniversalTaskStatus.Completed : UniversalTaskStatus.Failed;
      // For example, a corrupted run with detailed logging returns every dated line; without it,
      // it returns just "Integrity validation has been completed."
      var resultMsg = _DetailedLog ? task.ResultLogMessage : msg;
      return new TaskExecutionResult(status, resultMsg);
    }

    private Validation_status_and_text ValidateOneFile(ValidateIntegrityTask task, string filename)
    {
      if (!System.IO.File.Exists(filename))
      {
        string text = string.Format("File '{0}' was not found.", filename);
        _ErrorManager.Log(text);
        task.ResultLogMessage += TextWorker.FormatWithDate(text);
        UpdateText(task);
        return new Validation_status_and_text(InlineValidationStatus.FileWasNotFound, text);
      }

      // Headers are keyed by revision ID, so a repeated ID makes Add throw. This code is outside
      // the try, so that exception reaches the caller's catch as ErrorOnValidation.
      var headers = new Dictionary<int, RevHeader>();
      using (var revViewer = new DbViewer(filename, _ErrorManager))
      {
        List<Revision> revs = revViewer.GetRevisions();
        foreach (var rev in revs)
        {
          var header = revViewer.GetRevisionInfo(rev.Offset);
          headers.Add(rev.ID, header);
        }
      }

      // Each later update is built on this saved prefix, so the "In progress..." line is replaced
      // instead of piling up, leaving one line per file.
      string oldResultLogMessage = task.ResultLogMessage;
      try
      {
        task.ResultLogMessage = oldResultLogMessage + TextWorker.FormatWithDate("Validation of the {0} file: In progress...", Path.GetFileName(filename));
        UpdateText(task);

        foreach (var pair in headers)
        {
          using (ICheckSumsCalculator calculator = CheckSumsCalculatorFactory.GetCalculator(pair.Key, filename, _ErrorManager, task.PassPhrase, pair.Value, 100))
          {
            calculator.Calculate();
            byte[] checkSum = calculator.GetOriginalCheckSum();
            // Any nonzero comparison marks the file Corrupted and skips its remaining headers.
            int compareResult = ByteArray.CompareBytes(checkSum, pair.Value.OriginalBackupCheckSum);
            if (compareResult != 0)
            {
              string message = string.Format("The {0} backup created on {1} is corrupted",
                StorageSharedEnumConvertor.RevBackupTypeToString(pair.Value.RevBackupType).ToLower(),
                pair.Value.StartBackupTime.Local);
              _ErrorManager.Log(message);
              task.ResultLogMessage = oldResultLogMessage + TextWorker.FormatWithDate(message);
              UpdateText(task);
              return new Validation_status_and_text(InlineValidationStatus.Corrupted, message);
            }
          }
        }
      }
      catch (CryptoAPIException)
      {
        // A crypto failure while calculating is reported as a wrong passphrase.
        string errorMsg = string.Format("The specified passphrase is not valid.");
        _ErrorManager.Log(errorMsg);
        task.ResultLogMessage = oldResultLogMessage + TextWorker.FormatWithDate(errorMsg);
        UpdateText(task);
        return new Validation_status_and_text(InlineValidationStatus.InvalidPassphrase, errorMsg);
      }
      catch (KnownException e)
      {
        string errorMsg = e.Message;
        _ErrorManager.Log(errorMsg);
        task.ResultLogMessage = oldResultLogMessage + TextWorker.FormatWithDate(errorMsg);
        UpdateText(task);
        return new Validation_status_and_text(InlineValidationStatus.ErrorOnValidation, errorMsg);
      }
      catch (ThreadAbortException abort)
      {
        // The runtime re-raises ThreadAbortException at the end of this block unless the abort is
        // reset, so the log lines are written as the thread unwinds.
        string interruptMessage = string.Format("Validation of the {0} file has been interrupted.", Path.GetFileName(filename));
        task.ResultLogMessage = oldResultLogMessage + TextWorker.FormatWithDate(interruptMessage);
        UpdateText(task);
        _ErrorManager.Log(interruptMessage);
        _ErrorManager.AddError(abort);
        return new Validation_status_and_text(InlineValidationStatus.ErrorOnValidation, abort.Message);
      }
      catch (Exception ex)
      {
        string errorMessage = string.Format("Validation of the {0} file has been completed with errors. Error details were saved in the program log.", Path.GetFileName(filename));
        task.ResultLogMessage = oldResultLogMessage + TextWorker.FormatWithDate(errorMessage);
        UpdateText(task);
        _ErrorManager.Log(errorMessage);
        _ErrorManager.AddError(ex);
        return new Validation_status_and_text(InlineValidationStatus.ErrorOnValidation, ex.Message);
      }

      {
        // Reached when every header matched, and also when the file holds no revisions.
        string noBackupErrorMessage = string.Format("Validation of the {0} file has been successfully completed.", Path.GetFileName(filename));
        task.ResultLogMessage = oldResultLogMessage + TextWorker.FormatWithDate(noBackupErrorMessage);
        UpdateText(task);
        _ErrorManager.Log(noBackupErrorMessage);
      }

      return new Validation_status_and_text(InlineValidationStatus.Success, string.Empty);
    }

    private void UpdateText(BaseTask task)
    {
      // With no manager, the text stays only on the task.
      if (_Manager != null)
        _Manager.UpdateTaskTextInCache(task.Id, task.ResultLogMessage);
    }

    /// <summary>
    /// Result of checking one file: its status and the message logged for it.
    /// </summary>
    private class Validation_status_and_text
    {
      public readonly InlineValidationStatus Status;
      public readonly string Message;

      public Validation_status_and_text(InlineValidationStatus status, string message)
      {
        Message = message;
        Status = status;
      }
    }

    /// <summary>
    /// Statuses for a single file or for a whole run; only Success maps to Completed.
    /// </summary>
    private enum InlineValidationStatus
    {
      Success,
      FileWasNotFound,
      InvalidPassphrase,
      Corrupted,
      ErrorOnValidation
    }
  }
}
