/*
 * Turns command-line arguments into an operation configuration and an error manager, then runs one
 * administrative operation on a storage file: backup, add or restore, merge, table viewing or
 * integrity validation. CreateInstance is the entry point. It builds console error reporting, adds
 * a text log when "/log" is given, parses the arguments and then constructs the console.
 * ExecuteActions times the run and routes it by OperationType to one private worker. Failures are
 * not thrown to the caller; they go into the shared error manager, which the caller reads through
 * ErrorManager. The shared text log writer is disposed at the end of every ExecuteActions call.
 */
using System;
using TalreRix.RepositoryBLL;
using System.Data.SqlServerCe;
using UMS.SharedTypes.Entity;
using TalreRix.RepositoryBLL.DAL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoReadingLogic;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.AgentBLL.BackupDB.Configurations;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.SharedLocalBLL.Texts;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.AgentBLL
{
    /// <summary>
    /// Класс, упрощающий использование работы с алгоритмом.
    /// Все необходимые переменныe сохраняются как поля класса,
    /// поэтому не нужно их постоянно передавать методам класса,
    /// которые описывают какие-либо действия.
    /// </summary>
    public class AdminConsole
    {
        /// <summary>
        /// Callers check this after ExecuteActions, because exceptions raised during the operation
        /// are recorded here rather than rethrown.
        /// </summary>
        public IErrorManager ErrorManager
        {
            get { return _ErrorManager; }
        }

        /// <summary>
        /// ExecuteActions fills StartOperation and FinishOperation on this object; the workers read
        /// their settings from it after casting it to the concrete type they need.
        /// </summary>
        public BaseConfiguration Configuration { get; private set; }

        /// <summary>
        /// Поле, описывающее менеджер ошибок. Он создается единожды при запуске программы 
        /// и в дальнейшем описывает всю работу с ошибками.
        /// </summary>
        private IErrorManager _ErrorManager;

        /// <summary>
        /// Поле, описывающее принтер для вывода информации, например, в консоль, или в MSSQL.
        /// </summary>
        private IOutputListener _OutputListener;

        /// <summary>
        /// Конструктор класса консоли администрирования.
        /// </summary>
        /// <param name="configuration">Конфигурация операции.</param>
        /// <param name="errorManager">Класс менеджера ошибок.</param>
        /// <param name="outpuListener">Класс принтера информации.</param>
        public AdminConsole(BaseConfiguration configuration, IErrorManager errorManager, IOutputListener outpuListener)
        {
            Configuration = configuration;

            _ErrorManager = errorManager;
            _OutputListener = outpuListener;

            // For Create with logging enabled, the log is pointed at the storage file. This
            // happens after CreateErrorManager may already have set it from the second argument.
            if (configuration.OperationType == OperationType.Create && configuration.NeedLogging)
            {
                TextLogWriter.Inst.SetLog(configuration.StorageFile, true);
            }
        }

        /// <summary>
        /// The match is case-insensitive and may be at any position, so "/LOG" or "/Log" also turns
        /// logging on.
        /// </summary>
        static bool NeedLogging(params string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Compare(args[i], "/log", true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        static IErrorManager CreateErrorManager(params string[] args)
        {
            var consoleErrorListener= new ConsoleErrorListener();
            // With no arguments the message goes straight to the console, and null tells
            // CreateInstance to stop before parsing.
            if (args.Length == 0)
            {
                consoleErrorListener.OnAddError(AgentTexts.NoArgsInCommandLine);
                return null;
            }

            IErrorManager errorManager;
            if (NeedLogging(args))
            {
                // The log target is taken from the second argument, whatever position "/log"
                // holds. SetLog returns error text, and an empty or null result means the log was
                // opened.
                string textLogError= TextLogWriter.Inst.SetLog(args[1], true);
                if (!string.IsNullOrEmpty(textLogError))
                {
                    consoleErrorListener.OnAddError(textLogError);
                    return null;
                }
                else
                {
                    // With logging on, errors are sent to both the console and the text log.
                    errorManager = new ErrorManager(consoleErrorListener, TextLogWriter.Inst);
                }
            }
            else
            {
                errorManager = new ErrorManager(consoleErrorListener);
            }

            return errorManager;
        }

        public static AdminConsole CreateInstance(IOutputListener outpuListener, params string[] args)
        {
            // Null means the problem has already been printed to the console, so nothing more is
            // reported here.
            IErrorManager errorManager = CreateErrorManager(args);
            if (errorManager == null)
            {
                return null;
            }

            BaseConfiguration configuration= null;
            // Parse exceptions are recorded in the error manager, and both a thrown exception and
            // a null result end with null being returned.
            try
            {
                configuration= BaseConfiguration.CreateInstance(args);
            }
            catch (Exception ex)
            {
                errorManager.AddError(ex);
                configuration= null;
            }
            if (configuration==null)
            {
                return null;
            }

            // The operation type and the full command are logged before the console exists, so the
            // log traces even runs whose operation later fails.
            TextLogWriter.Inst.Log(string.Format("Operation type: {0}", EnumConvertor.OperationTypeToString(configuration.OperationType)));
            SaveCommandToLog(args);

            return new AdminConsole(configuration, errorManager, outpuListener);
        }

        /// <summary>
        /// Запись всей командной строки в лог для последующей трассировки.
        /// </summary>
        /// <param name="args">Аргументы командной строки.</param>
        private static void SaveCommandToLog(params string[] args)
        {
            // добавим все инициализирующие параметры для трассировки логов
            string initializationLine = "Command: ";
            for (int i = 0; i < args.Length; i++)
            {
                // Every argument is followed by a space, so the arguments "a" and "b" give
                // "Command: a b ".
                initializationLine += args[i] + " ";
            }
            TextLogWriter.Inst.Log(initializationLine);
        }

        /// <summary>
        /// Метод, который устанавливает время старта и времы финиша, чтобы можно было
        /// определить время потраченное на бэкап/восстановление данных.
        /// </summary>
        public void ExecuteActions()
        {
            // The start is stamped before the body and the finish in finally, so a duration is
            // logged even when the operation throws. The message says "backup" for every operation
            // type.
            Configuration.StartOperation = DateTime.Now;
            try
            {
                ExecuteActions_Body();
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
            }
            finally
            {
                Configuration.FinishOperation = DateTime.Now;
                var operationLength = Configuration.FinishOperation.Subtract(Configuration.StartOperation);
                TextLogWriter.Inst.Log(string.Format("Total backup time {0}", operationLength.ToString()));
                // The writer is disposed after the duration line, which makes that line the last
                // one this run logs.
                TextLogWriter.Inst.Dispose();
            }
        }

        private void ExecuteActions_Body()
        {
            // Create, Add and Restore share one path. An unknown type throws NotSupportedException
            // carrying its numeric value, which ExecuteActions catches and records.
            switch (Configuration.OperationType)
            {
                case OperationType.Create:
                case OperationType.Add:
                case OperationType.Restore:
                    BackupOrRestore();
                    break;
                case OperationType.Merge:
                    CreateBackupFile();
                    break;
                case OperationType.View:
                    ViewStorageInfo();
                    break;
                case OperationType.ValidateRepository:
                    ValidateRepoStorage();
                    break;
                default:
                    throw new NotSupportedException(((int)Configuration.OperationType).ToString());
            }
        }

        private void BackupOrRestore()
        {
            // The hard cast throws if the configuration is not ConfigurationForServer;
            // ExecuteActions records that exception.
            var ConfigurationForServer = (ConfigurationForServer)Configuration;
            _OutputListener.WriteLine(ConfigurationForServer.CommandIntroduction);
            var backupWorker = new BackupWorker(_ErrorManager);
            backupWorker.BackupOrRestore(ConfigurationForServer);
            // The follow-up steps run only if the first worker call left no errors. For Restore,
            // the worker is then called a second time with the same configuration.
            if (!_ErrorManager.HasErrors)
            {
                if (Configuration.OperationType == OperationType.Restore)
                {
                    backupWorker.BackupOrRestore(ConfigurationForServer);
                }
                // This is a bit-flag test on ChainNodes using the Uploading OperationType, which
                // is a different enum from the one that drives the switch.
                if ((ConfigurationForServer.ChainNodes & TalreRix.AgentBLL.Uploading.OperationType.UploadRepository) == TalreRix.AgentBLL.Uploading.OperationType.UploadRepository)
                {
                    using (var dbViewer = new DbViewer(ConfigurationForServer.StorageFile, _ErrorManager))
                    {
                        var revisions = dbViewer.GetRevisions();
                        // Only the last revision's length is logged, and nothing is logged when
                        // the storage has no revisions.
                        if (revisions.Count != 0)
                        {
                            TextLogWriter.Inst.Log(string.Format("Revision size: {0} bytes", revisions[revisions.Count - 1].Length));
                        }
                    }
                }
            }
        }

        private void CreateBackupFile()
        {
            var configurationForServer = (ConfigurationForServer)Configuration;
            _OutputListener.WriteLine(configurationForServer.CommandIntroduction);

            var backupWorker = new BackupWorker(_ErrorManager);
            backupWorker.Merge(configurationForServer, true);
        }

        private void ViewStorageInfo()
        {
            var configurationForView= (ConfigurationForView)Configuration;
            _OutputListener.WriteLine(configurationForView.CommandIntroduction);

            // The viewer is disposed once the chosen table has been printed. Each case formats its
            // header with the same format string as its rows, so the columns line up.
            using (var dbViewer = new DbViewer(configurationForView.StorageFile, _ErrorManager))
            {
                string header = null;
                string format = null;
                switch (configurationForView.WantedInformation)
                {
                    case TablesForView.Revisions:
                        format = "{0,5}|{1,19}|{2,19}|{3,10}|{4,10}|";
                        header = string.Format(format, "ID", "StartTimestamp", "FinishTimestamp", "Offset", "Length");
                        _OutputListener.WriteLine(header);
                        // The separator matches the header width. For revisions that is
                        // 5+19+19+10+10 characters of columns plus 5 pipes, which gives 68 dashes.
                        _OutputListener.WriteLine(GetSeparatorLine(header.Length));
                        var revisions = dbViewer.GetRevisions();
                        foreach (var revision in revisions)
                        {
                            _OutputListener.WriteLine(format, revision.ID, revision.StartTimestamp, revision.FinishTimestamp, revision.Offset, revision.Length);
                        }
                        break;
                    case TablesForView.Chains:
                        format = "{0,9}|{1,10}|{2,9}|{3,18}|{4,16}|{5,10}|";
                        header = string.Format(format, "SectionID", "RevisionID", "Operation", "OriginalFragmentID", "StoredFragmentID", "Length");
                        _OutputListener.WriteLine(header);
                        _OutputListener.WriteLine(GetSeparatorLine(header.Length));
                        // Chains and fragments are filtered by the configured revision, while
                        // revisions and statistics are not.
                        var chains = dbViewer.GetChains(Configuration.Revision);
                        foreach (var chain in chains)
                        {
                            _OutputListener.WriteLine(format, chain.SectionID, chain.RevisionID, chain.Operation, chain.OFID, chain.SFID, chain.Length);
                        }
                        break;
                    case TablesForView.Fragments:
                        format = "{0,10}|{1,10}|{2,10}|{3,12}|";
                        header = string.Format(format, "ID", "SectionID", "BlockID", "PrecLength");
                        _OutputListener.WriteLine(header);
                        _OutputListener.WriteLine(GetSeparatorLine(header.Length));
                        var fragments = dbViewer.GetFragments(Configuration.Revision);
                        foreach (var fragment in fragments)
                        {
                            _OutputListener.WriteLine(format, fragment.ID, fragment.SectionID, fragment.BlockID, fragment.PrecLength);
                        }
                        break;
                    case TablesForView.Statistics:
                        _OutputListener.WriteLine(dbViewer.GetStatistics().ToString());
                        break;
                    default:
                        throw new NotSupportedException(((int)configurationForView.WantedInformation).ToString());
                }
            }
        }

        private void ValidateRepoStorage()
        {
            var ConfigurationForTesting = Configuration as ConfigurationForTesting;
            bool result;
            using (var validator = new IntegrityChecker(ConfigurationForTesting.StorageFile, _ErrorManager))
            {
                // A revision of zero or less means every revision is checked; a positive value
                // checks only that one.
                if (ConfigurationForTesting.Revision <= 0)
                {
                    result = validator.CheckAllRevisions();
                }
                else
                {
                    result = validator.CheckRevision(ConfigurationForTesting.Revision);
                }
            }

            if (result == false)
            {
                // The message reads "File Storage is not valid" or, for example, "Revision 3 is
                // not valid". It is both recorded as an error and printed.
                Exception ex = new Exception(string.Format("{0} is not valid", ConfigurationForTesting.Revision <= 0 ? "File Storage" : "Revision " + ConfigurationForTesting.Revision.ToString()));
                _ErrorManager.AddError(ex);
                _OutputListener.WriteLine(ex.Message);
            }
        }

        private string GetSeparatorLine(int length)
        {
            var separator = "-";
            // PadRight never shortens the string, so a length of 0 or 1 still gives a single "-".
            separator = separator.PadRight(length, '-');
            return separator;
        }       
    }
}
