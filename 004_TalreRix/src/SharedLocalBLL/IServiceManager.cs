/*
 * Declares what the GUI can ask of the agent: which server or database to watch, the GUI state,
 * running a configuration or a backup, server and database records, schedules, revision history,
 * upload progress, summaries and options. Almost every call answers with a query result object
 * rather than bare data, so the caller reads success and payload from that wrapper.
 */
using System;
using TalreRix.AgentBLL.BackupDB.Configurations;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL
{
	/// <summary>
	/// What the GUI tool asks of the agent over Remoting (the well-known object "ServiceManager").
	/// The GUI's ServiceQueryExecutor forwards each call; the agent's ServiceManager serves it.
	/// </summary>
	public interface IServiceManager
	{
		/// <summary>
		/// Every parameter and result type here has to cross the Remoting boundary. A member added
		/// with a new type therefore needs that type to be serializable.
		/// </summary>
		ServiceQueryResult SetWatchObject(SqlServersInfo instance);
		ServiceQueryResult SetWatchObject(DatabaseInfo db);
		ServiceQueryResult ResetGuiState();
		ServiceQueryResult SetGuiState(EGuiState state);
		ServiceQueryResult ResetGuiState(EGuiState state);
		ServiceQueryEGuiStateResult GetGuiState();

		/// <summary>
		/// Execute is the only member that returns a bare string instead of a result wrapper, so
		/// its outcome cannot be read the way the others are.
		/// </summary>
		string Execute(BaseConfiguration args);
		ServiceQueryResult Backup(string[] args, string passPhrase);

		ServiceQueryResult AddSqlServerInfo(SqlServersInfo server);
		ServiceQueryResult UpdateSqlServerInfo(SqlServersInfo server);
		ServersQueryResult GetSqlServers(bool extractSchedule);
		ServerQueryResult GetSqlServerByName(string instance);
		ServiceQueryResult AddDatabaseInfo(DatabaseInfo db);
		ServiceQueryResult UpdateDatabaseInfo(DatabaseInfo db);
		DatabasesQueryResult GetDatabases(SqlServersInfo server);
		DatabasesQueryResult GetAllDatabases();
		DatabaseQueryResult GetDatabaseBy(int instanceId, string dbName);

		ScheduleQueryResult GetSchedule(SqlServersInfo server);
		ServiceQueryResult SetSchedule(ScheduleInfo schedule, DatabaseInfo[] databases, bool recreate);
		ServiceQueryResult RemoveSchedule(SqlServersInfo server);
		ServiceQueryResult ChangeScheduleStatus(ScheduleInfo schedule);

		/// <summary>
		/// Two overloads page through the history by pageSize and pageNumber, one of them narrowed
		/// to a database. The other two select by a HistoryRange instead.
		/// </summary>
		RevisionListQueryResult GetHistoryRevisionsFor(SqlServersInfo instance, int pageSize, int pageNumber);
		RevisionListQueryResult GetHistoryRevisionsFor(SqlServersInfo instance, DatabaseInfo db, int pageSize, int pageNumber);
		RevisionListQueryResult GetHistoryRevisionsFor(SqlServersInfo instance, HistoryRange range);
		RevisionListQueryResult GetHistoryRevisionsFor(DatabaseInfo db, HistoryRange range);
		ServiceQueryBoolResult HasNotUploadedRevision(SqlServersInfo instance);
		ServiceQueryResult UncheckNeedUploadRevisions(SqlServersInfo instance);
		EventListQueryResult GetEventsFor(int revisionId);
		RevisionListQueryResult GetRevisionsBackupInProgress();
		RevisionListQueryResult GetRevisionsUploadingInProgress();
		UploadProgressQueryResult GetUploadProgress();
		SummaryInfoQueryResult GetSummaryInfo(SqlServersInfo instance, DateTime beginDate);
		SummaryInfoQueryResult GetSummaryInfo(DatabaseInfo db, DateTime beginDate);

		ServiceQueryStringResult GetOption(int itemId);
		ServiceQueryResult SetOption(int itemId, string value);
		ServiceQueryBoolResult IsServiceHasSaPermission(string instance);
	}
}
