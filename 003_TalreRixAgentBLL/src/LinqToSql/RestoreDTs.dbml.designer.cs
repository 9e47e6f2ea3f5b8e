namespace LinqToSql
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System;
	
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="SchRestore_Rev2TargetDbs")]
	public class SchRestore_Rev2TargetDb : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private System.DateTime _DateCreated;
		
		private System.Nullable<System.DateTime> _DateStarted;
		
		private System.Nullable<System.DateTime> _DateEnded;
		
		private TalreRix.SharedLocalBLL.DAL.RestoredRevisionStatus _RestoreStatus;
		
		private int _RevisionId;
		
		private int _TargetDatabaseId;

        public SchRestore_Rev2TargetDb()
        {
            _SchRestore_Revision = default(EntityRef<SchRestore_Revision>);
            _SchRestore_TargetDatabase = default(EntityRef<SchRestore_TargetDatabase>);
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateCreated", DbType="DateTime NOT NULL")]
		public System.DateTime DateCreated
		{
			get
			{
				return this._DateCreated;
			}
			set
			{
				if ((this._DateCreated != value))
				{
					this.SendPropertyChanging();
					this._DateCreated = value;
					this.SendPropertyChanged("DateCreated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateStarted", DbType="DateTime NULL")]
		public System.Nullable<System.DateTime> DateStarted
		{
			get
			{
				return this._DateStarted;
			}
			set
			{
				if ((this._DateStarted != value))
				{
					this.SendPropertyChanging();
					this._DateStarted = value;
					this.SendPropertyChanged("DateStarted");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateEnded", DbType="DateTime NULL")]
		public System.Nullable<System.DateTime> DateEnded
		{
			get
			{
				return this._DateEnded;
			}
			set
			{
				if ((this._DateEnded != value))
				{
					this.SendPropertyChanging();
					this._DateEnded = value;
					this.SendPropertyChanged("DateEnded");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RestoreStatus", DbType="Int NOT NULL", CanBeNull=false)]
		public TalreRix.SharedLocalBLL.DAL.RestoredRevisionStatus RestoreStatus
		{
			get
			{
				return this._RestoreStatus;
			}
			set
			{
				if ((this._RestoreStatus != value))
				{
					this.SendPropertyChanging();
					this._RestoreStatus = value;
					this.SendPropertyChanged("RestoreStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RevisionId", DbType="Int NOT NULL")]
		public int RevisionId
		{
			get
			{
				return this._RevisionId;
			}
			set
			{
				if ((this._RevisionId != value))
				{
					if (this._SchRestore_Revision.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._RevisionId = value;
					this.SendPropertyChanged("RevisionId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TargetDatabaseId", DbType="Int NOT NULL")]
		public int TargetDatabaseId
		{
			get
			{
				return this._TargetDatabaseId;
			}
			set
			{
				if ((this._TargetDatabaseId != value))
				{
					if (this._SchRestore_TargetDatabase.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._TargetDatabaseId = value;
					this.SendPropertyChanged("TargetDatabaseId");
				}
			}
		}

        private EntityRef<SchRestore_Revision> _SchRestore_Revision;

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="SchRestore_Revision_SchRestore_Rev2TargetDb", Storage="_SchRestore_Revision", ThisKey="RevisionId", OtherKey="Id", IsForeignKey=true)]
        public SchRestore_Revision SchRestore_Revision
        {
            get
            {
                return this._SchRestore_Revision.Entity;
            }
            set
            {
                SchRestore_Revision previousValue = this._SchRestore_Revision.Entity;
                if (((previousValue != value)
                   || (this._SchRestore_Revision.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != default(SchRestore_Revision)))
                    {
                        this._SchRestore_Revision.Entity = null;
                        previousValue.SchRestore_Rev2TargetDbs.Remove(this);
                    }
                    this._SchRestore_Revision.Entity = value;
                    if ((value != default(SchRestore_Revision)))
                    {
                        value.SchRestore_Rev2TargetDbs.Add(this);
                        this._RevisionId = value.Id;
                    }
                    else
                    {
                        this._RevisionId = default(int);
                    }
                    this.SendPropertyChanged("SchRestore_Revision");
                }
            }
        }

        private EntityRef<SchRestore_TargetDatabase> _SchRestore_TargetDatabase;

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="SchRestore_TargetDatabase_SchRestore_Rev2TargetDb", Storage="_SchRestore_TargetDatabase", ThisKey="TargetDatabaseId", OtherKey="Id", IsForeignKey=true)]
        public SchRestore_TargetDatabase SchRestore_TargetDatabase
        {
            get
            {
                return this._SchRestore_TargetDatabase.Entity;
            }
            set
            {
                SchRestore_TargetDatabase previousValue = this._SchRestore_TargetDatabase.Entity;
                if (((previousValue != value)
                   || (this._SchRestore_TargetDatabase.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != default(SchRestore_TargetDatabase)))
                    {
                        this._SchRestore_TargetDatabase.Entity = null;
                        previousValue.SchRestore_Rev2TargetDbs.Remove(this);
                    }
                    this._SchRestore_TargetDatabase.Entity = value;
                    if ((value != default(SchRestore_TargetDatabase)))
                    {
                        value.SchRestore_Rev2TargetDbs.Add(this);
                        this._TargetDatabaseId = value.Id;
                    }
                    else
                    {
                        this._TargetDatabaseId = default(int);
                    }
                    this.SendPropertyChanged("SchRestore_TargetDatabase");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="SchRestore_Revisions")]
	public class SchRestore_Revision : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private System.DateTime _DateCreated;
		
		private TalreRix.SharedLocalBLL.DAL.RestoredRevisionDownloadStatus _DownloadStatus;
		
		private int _TaskId;
		
		private System.Guid _Guid;
		
		private string _FileName;
		
		private System.DateTime _BackupCreationStarted;
		
		private short _RevBackupType;
		
		private short _RevStorageType;
		
		private long _RevisionSize;
		
		private long _SizeToDownload;
		
		private System.Nullable<int> _SourceDatabaseId;
		
		private bool _IsGoingToBeDeleted;

        public SchRestore_Revision()
        {
            _Database = default(EntityRef<SchRestore_SourceDatabase>);
            _SchRestore_Rev2TargetDbs = new EntitySet<SchRestore_Rev2TargetDb>(new Action<SchRestore_Rev2TargetDb>(attach_SchRestore_Rev2TargetDbs), new Action<SchRestore_Rev2TargetDb>(detach_SchRestore_Rev2TargetDbs));
            _SchRestore_Task = default(EntityRef<SchRestore_Task>);
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateCreated", DbType="DateTime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public System.DateTime DateCreated
		{
			get
			{
				return this._DateCreated;
			}
			set
			{
				if ((this._DateCreated != value))
				{
					this.SendPropertyChanging();
					this._DateCreated = value;
					this.SendPropertyChanged("DateCreated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DownloadStatus", DbType="Int NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public TalreRix.SharedLocalBLL.DAL.RestoredRevisionDownloadStatus DownloadStatus
		{
			get
			{
				return this._DownloadStatus;
			}
			set
			{
				if ((this._DownloadStatus != value))
				{
					this.SendPropertyChanging();
					this._DownloadStatus = value;
					this.SendPropertyChanged("DownloadStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TaskId", DbType="Int NOT NULL")]
		public int TaskId
		{
			get
			{
				return this._TaskId;
			}
			set
			{
				if ((this._TaskId != value))
				{
					if (this._SchRestore_Task.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._TaskId = value;
					this.SendPropertyChanged("TaskId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Guid", DbType="UniqueIdentifier NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public System.Guid Guid
		{
			get
			{
				return this._Guid;
			}
			set
			{
				if ((this._Guid != value))
				{
					this.SendPropertyChanging();
					this._Guid = value;
					this.SendPropertyChanged("Guid");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FileName", DbType="NVarChar(256) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string FileName
		{
			get
			{
				return this._FileName;
			}
			set
			{
				if ((this._FileName != value))
				{
					this.SendPropertyChanging();
					this._FileName = value;
					this.SendPropertyChanged("FileName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BackupCreationStarted", DbType="DateTime", UpdateCheck=UpdateCheck.Never)]
		public System.DateTime BackupCreationStarted
		{
			get
			{
				return this._BackupCreationStarted;
			}
			set
			{
				if ((this._BackupCreationStarted != value))
				{
					this.SendPropertyChanging();
					this._BackupCreationStarted = value;
					this.SendPropertyChanged("BackupCreationStarted");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RevBackupType", DbType="tinyint", UpdateCheck=UpdateCheck.Never)]
		public short RevBackupType
		{
			get
			{
				return this._RevBackupType;
			}
			set
			{
				if ((this._RevBackupType != value))
				{
					this.SendPropertyChanging();
					this._RevBackupType = value;
					this.SendPropertyChanged("RevBackupType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RevStorageType", DbType="tinyint", UpdateCheck=UpdateCheck.Never)]
		public short RevStorageType
		{
			get
			{
				return this._RevStorageType;
			}
			set
			{
				if ((this._RevStorageType != value))
				{
					this.SendPropertyChanging();
					this._RevStorageType = value;
					this.SendPropertyChanged("RevStorageType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RevisionSize", DbType="bigint", UpdateCheck=UpdateCheck.Never)]
		public long RevisionSize
		{
			get
			{
				return this._RevisionSize;
			}
			set
			{
				if ((this._RevisionSize != value))
				{
					this.SendPropertyChanging();
					this._RevisionSize = value;
					this.SendPropertyChanged("RevisionSize");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SizeToDownload", DbType="bigint", UpdateCheck=UpdateCheck.Never)]
		public long SizeToDownload
		{
			get
			{
				return this._SizeToDownload;
			}
			set
			{
				if ((this._SizeToDownload != value))
				{
					this.SendPropertyChanging();
					this._SizeToDownload = value;
					this.SendPropertyChanged("SizeToDownload");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SourceDatabaseId", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> SourceDatabaseId
		{
			get
			{
				return this._SourceDatabaseId;
			}
			set
			{
				if ((this._SourceDatabaseId != value))
				{
					this.SendPropertyChanging();
					this._SourceDatabaseId = value;
					this.SendPropertyChanged("SourceDatabaseId");
				}
			}
		}
		
		/// <summary>
		/// Set when the cloud reports the revision deleted; the row is kept until the history cleanup.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsGoingToBeDeleted", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsGoingToBeDeleted
		{
			get
			{
				return this._IsGoingToBeDeleted;
			}
			set
			{
				if ((this._IsGoingToBeDeleted != value))
				{
					this.SendPropertyChanging();
					this._IsGoingToBeDeleted = value;
					this.SendPropertyChanged("IsGoingToBeDeleted");
				}
			}
		}

        private EntityRef<SchRestore_SourceDatabase> _Database;

        /// <summary>
        /// The source database the revision was made from (through SourceDatabaseId); null for a
        /// revision with no source row.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="SchRestore_SourceDatabase_SchRestore_Revision", Storage="_Database", ThisKey="SourceDatabaseId", OtherKey="Id", IsForeignKey=true)]
        public SchRestore_SourceDatabase Database
        {
            get
            {
                return this._Database.Entity;
            }
            set
            {
                SchRestore_SourceDatabase previousValue = this._Database.Entity;
                if (((previousValue != value)
                   || (this._Database.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    this._Database.Entity = value;
                    if ((value != default(SchRestore_SourceDatabase)))
                    {
                        this._SourceDatabaseId = value.Id;
                    }
                    else
                    {
                        this._SourceDatabaseId = default(System.Nullable<int>);
                    }
                    this.SendPropertyChanged("Database");
                }
            }
        }

        private EntitySet<SchRestore_Rev2TargetDb> _SchRestore_Rev2TargetDbs;

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="SchRestore_Revision_SchRestore_Rev2TargetDb", Storage="_SchRestore_Rev2TargetDbs", ThisKey="Id", OtherKey="RevisionId")]
        public EntitySet<SchRestore_Rev2TargetDb> SchRestore_Rev2TargetDbs
        {
            get
            {
                return this._SchRestore_Rev2TargetDbs;
            }
            set
            {
                this._SchRestore_Rev2TargetDbs.Assign(value);
            }
        }

        private EntityRef<SchRestore_Task> _SchRestore_Task;
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="SchRestore_Task_SchRestore_Revision", Storage="_SchRestore_Task", ThisKey="TaskId", OtherKey="Id", IsForeignKey=true)]
        public SchRestore_Task SchRestore_Task
        {
            get
            {
                return this._SchRestore_Task.Entity;
            }
            set
            {
                SchRestore_Task previousValue = this._SchRestore_Task.Entity;
                if (((previousValue != value)
                   || (this._SchRestore_Task.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != default(SchRestore_Task)))
                    {
                        this._SchRestore_Task.Entity = null;
                        previousValue.SchRestore_Revisions.Remove(this);
                    }
                    this._SchRestore_Task.Entity = value;
                    if ((value != default(SchRestore_Task)))
                    {
                        value.SchRestore_Revisions.Add(this);
                        this._TaskId = value.Id;
                    }
                    else
                    {
                        this._TaskId = default(int);
                    }
                    this.SendPropertyChanged("SchRestore_Task");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void attach_SchRestore_Rev2TargetDbs(SchRestore_Rev2TargetDb entity)
        {
            this.SendPropertyChanging();
            entity.SchRestore_Revision = this;
        }
        
        private void detach_SchRestore_Rev2TargetDbs(SchRestore_Rev2TargetDb entity)
        {
            this.SendPropertyChanging();
            entity.SchRestore_Revision = null;
        }
    }
}
#pragma warning restore 1591
