/*
 * LINQ to SQL context over the scheduled-restore tables: tasks, revisions, source and target
 * databases, and the links between revisions and targets. Constructors accept either a connection
 * string or an open connection. Without an explicit mapping source, they use one shared
 * attribute-based mapping read from the entity classes. Each constructor then calls the partial
 * OnCreated hook, which does nothing unless another part of the class implements it.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace LinqToSql
{
    public partial class SettingsStorageObjects : DataContext
    {
        /// <summary>
        /// Static, so every context made without its own mapping source reuses the same mapping
        /// metadata.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        partial void OnCreated();

        public SettingsStorageObjects(string connection) : 
            base(connection, mappingSource)
        {
            OnCreated();
        }

        /// <summary>
        /// Used by SettingsStorageSR.GetContext, so queries run on the storage's already open
        /// connection.
        /// </summary>
        public SettingsStorageObjects(IDbConnection connection) : 
            base(connection, mappingSource)
        {
            OnCreated();
        }

        public SettingsStorageObjects(string connection, MappingSource mappingSource) : 
            base(connection, mappingSource)
        {
            OnCreated();
        }

        public SettingsStorageObjects(IDbConnection connection, MappingSource mappingSource) : 
            base(connection, mappingSource)
        {
            OnCreated();
        }

        /// <summary>
        /// Each getter calls GetTable on every access rather than caching a field, letting the
        /// context hand back its table for that entity type.
        /// </summary>
        public Table<SchRestore_Rev2TargetDb> SchRestore_Rev2TargetDbs
        {
            get
            {
                return this.GetTable<SchRestore_Rev2TargetDb>();
            }
        }        
        
        public Table<SchRestore_Revision> SchRestore_Revisions
        {
            get
            {
                return this.GetTable<SchRestore_Revision>();
            }
        }        
        
        public Table<SchRestore_SourceDatabase> SchRestore_SourceDatabases
        {
            get
            {
                return this.GetTable<SchRestore_SourceDatabase>();
            }
        }        
        
        public Table<SchRestore_TargetDatabase> SchRestore_TargetDatabases
        {
            get
            {
                return this.GetTable<SchRestore_TargetDatabase>();
            }
        }        
        
        public Table<SchRestore_Task> SchRestore_Tasks
        {
            get
            {
                return this.GetTable<SchRestore_Task>();
            }
        }
    }
}
