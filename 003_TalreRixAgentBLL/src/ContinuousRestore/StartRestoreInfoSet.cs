/*
 * Bundles a target database record, a revision record and their link record, plus a restored flag,
 * a previous restore status and error text.
 */
using LinqToSql;
using TalreRix.SharedLocalBLL.DAL;


namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class StartRestoreInfoSet
    {
        public SchRestore_TargetDatabase TargetDb;
        public SchRestore_Revision Revision;
        public SchRestore_Rev2TargetDb Rev2Db;

        public bool WasRestored; 
        public RestoredRevisionStatus PrevRestoreStatus; 
        public string ErrorMessage;
    }
}
