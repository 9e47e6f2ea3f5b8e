/*
 * Declares a contract that builds transfer objects from base table states and database object
 * states.
 */
using System.Collections.Generic;
using TalreRix.SqlStorage.DataClasses;

namespace TalreRix.RepositoryBLL.RepoSections.Writers {
	public interface ITransferDatabaseInfo {
		List<TransferObject> GetTransferChecksums(List<StorageInfo.TableState> baseTableState, List<DatabaseObjectState> databaseObjectState);

	}
}
