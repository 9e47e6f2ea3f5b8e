/*
 * Maps three LINQ to SQL tables for scheduled restores: a task row, the source databases it reads
 * from and the target databases it restores into. Every entity raises PropertyChanging before and
 * PropertyChanged after a real value change, so a DataContext can record the original values and
 * track the edit. Each child holds a TaskId key column and an EntityRef to its task, and the task
 * holds an EntitySet of children. Setting the child's reference adds or removes the child in the
 * task's set, and the set's attach/detach callbacks set the reference back, so either side can be
 * changed and both stay in step. Once a child's reference is loaded or assigned, move it by
 * setting SchRestore_Task, because the TaskId setter then throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace LinqToSql
{
  /// <summary>
  /// One source database, named by SQL Server name and database name, that belongs to exactly one
  /// task through TaskId.
  /// </summary>
  [Table(Name = "SchRestore_SourceDatabases")]
  public class SchRestore_SourceDatabase : INotifyPropertyChanging, INotifyPropertyChanged
  {
    /// <summary>
    /// The changing event never names the property, so one shared instance with an empty name
    /// serves every change and nothing is allocated per change.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

    private int _Id;
    private DateTime _DateCreated;
    private int _TaskId;
    private string _SqlServerName;
    private string _DatabaseName;
    private int? _CloudDatabaseId;
    /// <summary>
    /// Starts unloaded, with HasLoadedOrAssignedValue false, until LINQ to SQL loads the task or
    /// code assigns SchRestore_Task.
    /// </summary>
    private EntityRef<SchRestore_Task> _SchRestore_Task;

    public event PropertyChangingEventHandler PropertyChanging;
    public event PropertyChangedEventHandler PropertyChanged;

    public SchRestore_SourceDatabase()
    {
      _SchRestore_Task = default(EntityRef<SchRestore_Task>);
    }

    /// <summary>
    /// The database generates the identity, and AutoSync.OnInsert reads the new value back into Id
    /// after the insert is submitted.
    /// </summary>
    [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
    public int Id
    {
      get { return _Id; }
      set
      {
        // Events fire only on an actual change, so assigning the current value adds nothing to
        // change tracking.
        if (_Id != value)
        {
          // Raised before the write so a tracker can still capture the old value.
          SendPropertyChanging();
          _Id = value;
          SendPropertyChanged("Id");
        }
      }
    }

    [Column(Storage = "_DateCreated", DbType = "DateTime NOT NULL")]
    public DateTime DateCreated
    {
      get { return _DateCreated; }
      set
      {
        if (_DateCreated != value)
        {
          SendPropertyChanging();
          _DateCreated = value;
          SendPropertyChanged("DateCreated");
        }
      }
    }

    [Column(Storage = "_TaskId", DbType = "Int NOT NULL")]
    public int TaskId
    {
      get { return _TaskId; }
      set
      {
        if (_TaskId != value)
        {
          // Once the reference is loaded or assigned, changing the key by itself would let TaskId
          // and SchRestore_Task point at different tasks, so this throws instead.
          if (_SchRestore_Task.HasLoadedOrAssignedValue)
          {
            throw new ForeignKeyReferenceAlreadyHasValueException();
          }
          SendPropertyChanging();
          _TaskId = value;
          SendPropertyChanged("TaskId");
        }
      }
    }

    [Column(Storage = "_SqlServerName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
    public string SqlServerName
    {
      get { return _SqlServerName; }
      set
      {
        if (_SqlServerName != value)
        {
          SendPropertyChanging();
          _SqlServerName = value;
          SendPropertyChanged("SqlServerName");
        }
      }
    }

    [Column(Storage = "_DatabaseName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
    public string DatabaseName
    {
      get { return _DatabaseName; }
      set
      {
        if (_DatabaseName != value)
        {
          SendPropertyChanging();
          _DatabaseName = value;
          SendPropertyChanged("DatabaseName");
        }
      }
    }

    /// <summary>
    /// Nullable column: a null here is written as SQL NULL.
    /// </summary>
    [Column(Storage = "_CloudDatabaseId", DbType = "Int")]
    public int? CloudDatabaseId
    {
      get { return _CloudDatabaseId; }
      set
      {
        if (_CloudDatabaseId != value)
        {
          SendPropertyChanging();
          _CloudDatabaseId = value;
          SendPropertyChanged("CloudDatabaseId");
        }
      }
    }

    /// <summary>
    /// Foreign-key side of the link: this row's TaskId matches the task's Id.
    /// </summary>
    [Association(Name = "SchRestore_Task_SchRestore_SourceDatabase", Storage = "_SchRestore_Task", ThisKey = "TaskId", OtherKey = "Id", IsForeignKey = true)]
    public SchRestore_Task SchRestore_Task
    {
      get { return _SchRestore_Task.Entity; }
      set
      {
        SchRestore_Task previousValue = _SchRestore_Task.Entity;
        // Also runs when the reference was never loaded, so assigning null to a fresh entity still
        // marks the reference as assigned and sets TaskId to 0.
        if (previousValue != value || !_SchRestore_Task.HasLoadedOrAssignedValue)
        {
          SendPropertyChanging();
          if (previousValue != null)
          {
            // The reference is cleared before Remove, because Remove runs the task's detach
            // callback, which sets SchRestore_Task to null. At that point previous and new are
            // both null and the reference counts as assigned, so the nested call does nothing and
            // the recursion ends.
            _SchRestore_Task.Entity = null;
            previousValue.SchRestore_SourceDatabases.Remove(this);
          }
          _SchRestore_Task.Entity = value;
          if (value != null)
          {
            // Add runs the task's attach callback, which assigns this same task back. Entity
            // already equals value, so the nested setter returns without doing anything.
            value.SchRestore_SourceDatabases.Add(this);
            // The field is written directly, skipping the TaskId setter that would throw now that
            // the reference is assigned.
            _TaskId = value.Id;
          }
          else
          {
            // With no task, the key is reset to 0.
            _TaskId = 0;
          }
          SendPropertyChanged("SchRestore_Task");
        }
      }
    }

    /// <summary>
    /// Does nothing when no one subscribes. It is virtual so a subclass can change how
    /// notifications are raised.
    /// </summary>
    protected virtual void SendPropertyChanging()
    {
      if (PropertyChanging != null)
      {
        PropertyChanging(this, emptyChangingEventArgs);
      }
    }

    protected virtual void SendPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        // Unlike the changing event, each changed event gets new args that carry the property
        // name.
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }

  /// <summary>
  /// One database the task restores into. It keeps the source server and database names, the target
  /// name and server, a status, an active flag and per-target Parameters. It links to its task and
  /// to the SchRestore_Rev2TargetDb rows that point at it.
  /// </summary>
  [Table(Name = "SchRestore_TargetDatabases")]
  public class SchRestore_TargetDatabase : INotifyPropertyChanging, INotifyPropertyChanged
  {
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

    private int _Id;
    /// <summary>
    /// Stored as an Int column and read back as the CommonStatus enum.
    /// </summary>
    private CommonStatus _Status;
    private DateTime _DateCreated;
    private int _SqlServerId;
    private int _TaskId;
    private string _SourceSqlServerName;
    private string _SourceDatabaseName;
    private string _DatabaseName;
    private int _IsActive;
    private int? _CloudDatabaseId;
    private string _Parameters;
    /// <summary>
    /// Rows whose TargetDatabaseId equals this Id, with back-references kept in step by the attach
    /// and detach callbacks below.
    /// </summary>
    private EntitySet<SchRestore_Rev2TargetDb> _SchRestore_Rev2TargetDbs;
    private EntityRef<SchRestore_Task> _SchRestore_Task;

    public event PropertyChangingEventHandler PropertyChanging;
    public event PropertyChangedEventHandler PropertyChanged;

    public SchRestore_TargetDatabase()
    {
      // The callbacks run whenever an item is added to or removed from the set. They set the
      // item's SchRestore_TargetDatabase reference.
      _SchRestore_Rev2TargetDbs = new EntitySet<SchRestore_Rev2TargetDb>(new Action<SchRestore_Rev2TargetDb>(attach_SchRestore_Rev2TargetDbs), new Action<SchRestore_Rev2TargetDb>(detach_SchRestore_Rev2TargetDbs));
      _SchRestore_Task = default(EntityRef<SchRestore_Task>);
    }

    [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
    public int Id
    {
      get { return _Id; }
      set
      {
        if (_Id != value)
        {
          SendPropertyChanging();
          _Id = value;
          SendPropertyChanged("Id");
        }
      }
    }

    [Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
    public CommonStatus Status
    {
      get { return _Status; }
      set
      {
        if (_Status != value)
        {
          SendPropertyChanging();
          _Status = value;
          SendPropertyChanged("Status");
        }
      }
    }

    [Column(Storage = "_DateCreated", DbType = "DateTime NOT NULL")]
    public DateTime DateCreated
    {
      get { return _DateCreated; }
      set
      {
        if (_DateCreated != value)
        {
          SendPropertyChanging();
          _DateCreated = value;
          SendPropertyChanged("DateCreated");
        }
      }
    }

    [Column(Storage = "_SqlServerId", DbType = "Int NOT NULL")]
    public int SqlServerId
    {
      get { return _SqlServerId; }
      set
      {
        if (_SqlServerId != value)
        {
          SendPropertyChanging();
          _SqlServerId = value;
          SendPropertyChanged("SqlServerId");
        }
      }
    }

    [Column(Storage = "_TaskId", DbType = "Int NOT NULL")]
    public int TaskId
    {
      get { return _TaskId; }
      set
      {
        if (_TaskId != value)
        {
          // Same rule as on the source database: after the reference is loaded or assigned, move
          // the row by setting SchRestore_Task, not TaskId.
          if (_SchRestore_Task.HasLoadedOrAssignedValue)
          {
            throw new ForeignKeyReferenceAlreadyHasValueException();
          }
          SendPropertyChanging();
          _TaskId = value;
          SendPropertyChanged("TaskId");
        }
      }
    }

    [Column(Storage = "_SourceSqlServerName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
    public string SourceSqlServerName
    {
      get { return _SourceSqlServerName; }
      set
      {
        if (_SourceSqlServerName != value)
        {
          SendPropertyChanging();
          _SourceSqlServerName = value;
          SendPropertyChanged("SourceSqlServerName");
        }
      }
    }

    [Column(Storage = "_SourceDatabaseName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
    public string SourceDatabaseName
    {
      get { return _SourceDatabaseName; }
      set
      {
        if (_SourceDatabaseName != value)
        {
          SendPropertyChanging();
          _SourceDatabaseName = value;
          SendPropertyChanged("SourceDatabaseName");
        }
      }
    }

    [Column(Storage = "_DatabaseName", DbType = "NVarChar(128)", CanBeNull = false)]
    public string DatabaseName
    {
      get { return _DatabaseName; }
      set
      {
        if (_DatabaseName != value)
        {
          SendPropertyChanging();
          _DatabaseName = value;
          SendPropertyChanged("DatabaseName");
        }
      }
    }

    /// <summary>
    /// Greater than 0 while the task still restores into this database; 0 once it was given up
    /// (for example after a name conflict).
    /// </summary>
    [Column(Storage = "_IsActive", DbType = "Int NOT NULL")]
    public int IsActive
    {
      get { return _IsActive; }
      set
      {
        if (_IsActive != value)
        {
          SendPropertyChanging();
          _IsActive = value;
          SendPropertyChanged("IsActive");
        }
      }
    }

    [Column(Storage = "_CloudDatabaseId", DbType = "Int")]
    public int? CloudDatabaseId
    {
      get { return _CloudDatabaseId; }
      set
      {
        if (_CloudDatabaseId != value)
        {
          SendPropertyChanging();
          _CloudDatabaseId = value;
          SendPropertyChanged("CloudDatabaseId");
        }
      }
    }

    /// <summary>
    /// Not part of the optimistic concurrency check, for the same reason as SchRestore_Task.Parameters.
    /// </summary>
    [Column(Storage = "_Parameters", DbType = "NText", UpdateCheck = UpdateCheck.Never)]
    public string Parameters
    {
      get { return _Parameters; }
      set
      {
        if (_Parameters != value)
        {
          SendPropertyChanging();
          _Parameters = value;
          SendPropertyChanged("Parameters");
        }
      }
    }

    [Association(Name = "SchRestore_TargetDatabase_SchRestore_Rev2TargetDb", Storage = "_SchRestore_Rev2TargetDbs", ThisKey = "Id", OtherKey = "TargetDatabaseId")]
    public EntitySet<SchRestore_Rev2TargetDb> SchRestore_Rev2TargetDbs
    {
      get { return _SchRestore_Rev2TargetDbs; }
      // Assign replaces the contents of the existing set rather than the set object, so the attach
      // and detach callbacks stay wired and run for each item added or removed.
      set { _SchRestore_Rev2TargetDbs.Assign(value); }
    }

    /// <summary>
    /// Works like SchRestore_SourceDatabase.SchRestore_Task, but updates the task's
    /// SchRestore_TargetDatabases set.
    /// </summary>
    [Association(Name = "SchRestore_Task_SchRestore_TargetDatabase", Storage = "_SchRestore_Task", ThisKey = "TaskId", OtherKey = "Id", IsForeignKey = true)]
    public SchRestore_Task SchRestore_Task
    {
      get { return _SchRestore_Task.Entity; }
      set
      {
        SchRestore_Task previousValue = _SchRestore_Task.Entity;
        // Proceeds on a new task or on a reference never loaded. The clear-before-Remove order
        // below ends the mutual recursion with the task's callbacks.
        if (previousValue != value || !_SchRestore_Task.HasLoadedOrAssignedValue)
        {
          SendPropertyChanging();
          if (previousValue != null)
          {
            _SchRestore_Task.Entity = null;
            previousValue.SchRestore_TargetDatabases.Remove(this);
          }
          _SchRestore_Task.Entity = value;
          if (value != null)
          {
            value.SchRestore_TargetDatabases.Add(this);
            _TaskId = value.Id;
          }
          else
          {
            _TaskId = 0;
          }
          SendPropertyChanged("SchRestore_Task");
        }
      }
    }

    protected virtual void SendPropertyChanging()
    {
      if (PropertyChanging != null)
      {
        PropertyChanging(this, emptyChangingEventArgs);
      }
    }

    protected virtual void SendPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Raises changing on this target for the set change, then points the child at this target so
    /// the child's own setter can update its key.
    /// </summary>
    private void attach_SchRestore_Rev2TargetDbs(SchRestore_Rev2TargetDb entity)
    {
      SendPropertyChanging();
      entity.SchRestore_TargetDatabase = this;
    }

    /// <summary>
    /// Clears the child's back-reference when it leaves this target's set.
    /// </summary>
    private void detach_SchRestore_Rev2TargetDbs(SchRestore_Rev2TargetDb entity)
    {
      SendPropertyChanging();
      entity.SchRestore_TargetDatabase = null;
    }
  }
  
  /// <summary>
  /// Root row of a scheduled restore. It holds the status, the SQL server id, the serialized
  /// Parameters and the name template, and it owns the revision, source database and target
  /// database rows keyed by its Id.
  /// </summary>
  [Table(Name = "SchRestore_Tasks")]
  public class SchRestore_Task : INotifyPropertyChanging, INotifyPropertyChanged
  {
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

    private int _Id;
    private DateTime _DateCreated;
    /// <summary>
    /// A plain int here, unlike the CommonStatus enum on target databases.
    /// </summary>
    private int _Status;
    private int _SqlServerId;
    private string _Parameters;
    private string _TargetDbNameTemplate;
    private EntitySet<SchRestore_Revision> _SchRestore_Revisions;
    private EntitySet<SchRestore_SourceDatabase> _SchRestore_SourceDatabases;
    private EntitySet<SchRestore_TargetDatabase> _SchRestore_TargetDatabases;

    public event PropertyChangingEventHandler PropertyChanging;
    public event PropertyChangedEventHandler PropertyChanged;

    public SchRestore_Task()
    {
      // Each set gets its own attach and detach callbacks, so adding a child through any set also
      // sets that child's SchRestore_Task.
      _SchRestore_Revisions = new EntitySet<SchRestore_Revision>(new Action<SchRestore_Revision>(attach_SchRestore_Revisions), new Action<SchRestore_Revision>(detach_SchRestore_Revisions));
      _SchRestore_SourceDatabases = new EntitySet<SchRestore_SourceDatabase>(new Action<SchRestore_SourceDatabase>(attach_SchRestore_SourceDatabases), new Action<SchRestore_SourceDatabase>(detach_SchRestore_SourceDatabases));
      _SchRestore_TargetDatabases = new EntitySet<SchRestore_TargetDatabase>(new Action<SchRestore_TargetDatabase>(attach_SchRestore_TargetDatabases), new Action<SchRestore_TargetDatabase>(detach_SchRestore_TargetDatabases));
    }

    [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
    public int Id
    {
      get { return _Id; }
      set
      {
        if (_Id != value)
        {
          SendPropertyChanging();
          _Id = value;
          SendPropertyChanged("Id");
        }
      }
    }

    [Column(Storage = "_DateCreated", DbType = "DateTime NOT NULL")]
    public DateTime DateCreated
    {
      get { return _DateCreated; }
      set
      {
        if (_DateCreated != value)
        {
          SendPropertyChanging();
          _DateCreated = value;
          SendPropertyChanged("DateCreated");
        }
      }
    }

    [Column(Storage = "_Status", DbType = "Int NOT NULL")]
    public int Status
    {
      get { return _Status; }
      set
      {
        if (_Status != value)
        {
          SendPropertyChanging();
          _Status = value;
          SendPropertyChanged("Status");
        }
      }
    }

    [Column(Storage = "_SqlServerId", DbType = "Int NOT NULL")]
    public int SqlServerId
    {
      get { return _SqlServerId; }
      set
      {
        if (_SqlServerId != value)
        {
          SendPropertyChanging();
          _SqlServerId = value;
          SendPropertyChanged("SqlServerId");
        }
      }
    }

    /// <summary>
    /// SQL Server cannot compare NText values in a WHERE clause, so this column is left out of the
    /// optimistic concurrency check that LINQ to SQL builds for updates.
    /// </summary>
    [Column(Storage = "_Parameters", DbType = "NText NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public string Parameters
    {
      get { return _Parameters; }
      set
      {
        if (_Parameters != value)
        {
          SendPropertyChanging();
          _Parameters = value;
          SendPropertyChanged("Parameters");
        }
      }
    }

    /// <summary>
    /// Copy of the task's target database name template (also kept in Parameters), so queries can
    /// compare target databases against it.
    /// </summary>
    [Column(Storage = "_TargetDbNameTemplate", DbType = "NVarChar(256)")]
    public string TargetDbNameTemplate
    {
      get { return _TargetDbNameTemplate; }
      set
      {
        if (_TargetDbNameTemplate != value)
        {
          SendPropertyChanging();
          _TargetDbNameTemplate = value;
          SendPropertyChanged("TargetDbNameTemplate");
        }
      }
    }

    [Association(Name = "SchRestore_Task_SchRestore_Revision", Storage = "_SchRestore_Revisions", ThisKey = "Id", OtherKey = "TaskId")]
    public EntitySet<SchRestore_Revision> SchRestore_Revisions
    {
      get { return _SchRestore_Revisions; }
      // Replaces the set's contents in place, so the callbacks run for each revision added or
      // removed.
      set { _SchRestore_Revisions.Assign(value); }
    }

    [Association(Name = "SchRestore_Task_SchRestore_SourceDatabase", Storage = "_SchRestore_SourceDatabases", ThisKey = "Id", OtherKey = "TaskId")]
    public EntitySet<SchRestore_SourceDatabase> SchRestore_SourceDatabases
    {
      get { return _SchRestore_SourceDatabases; }
      set { _SchRestore_SourceDatabases.Assign(value); }
    }

    [Association(Name = "SchRestore_Task_SchRestore_TargetDatabase", Storage = "_SchRestore_TargetDatabases", ThisKey = "Id", OtherKey = "TaskId")]
    public EntitySet<SchRestore_TargetDatabase> SchRestore_TargetDatabases
    {
      get { return _SchRestore_TargetDatabases; }
      set { _SchRestore_TargetDatabases.Assign(value); }
    }

    protected virtual void SendPropertyChanging()
    {
      if (PropertyChanging != null)
      {
        PropertyChanging(this, emptyChangingEventArgs);
      }
    }

    protected virtual void SendPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Points a revision added to the set back at this task; the revision's setter then takes care
    /// of its own key.
    /// </summary>
    private void attach_SchRestore_Revisions(SchRestore_Revision entity)
    {
      SendPropertyChanging();
      entity.SchRestore_Task = this;
    }

    /// <summary>
    /// Detaches a revision removed from the set by clearing its task reference.
    /// </summary>
    private void detach_SchRestore_Revisions(SchRestore_Revision entity)
    {
      SendPropertyChanging();
      entity.SchRestore_Task = null;
    }

    /// <summary>
    /// Runs on Add to SchRestore_SourceDatabases. The child's setter sees the reference is already
    /// this task and returns, which ends the round trip.
    /// </summary>
    private void attach_SchRestore_SourceDatabases(SchRestore_SourceDatabase entity)
    {
      SendPropertyChanging();
      entity.SchRestore_Task = this;
    }

    /// <summary>
    /// Runs on Remove. The child's setter has already cleared its reference, so setting it to null
    /// again does nothing.
    /// </summary>
    private void detach_SchRestore_SourceDatabases(SchRestore_SourceDatabase entity)
    {
      SendPropertyChanging();
      entity.SchRestore_Task = null;
    }

    /// <summary>
    /// Same handshake as for source databases, applied to target databases.
    /// </summary>
    private void attach_SchRestore_TargetDatabases(SchRestore_TargetDatabase entity)
    {
      SendPropertyChanging();
      entity.SchRestore_Task = this;
    }

    /// <summary>
    /// Clears the target's reference when it is removed from this task's set.
    /// </summary>
    private void detach_SchRestore_TargetDatabases(SchRestore_TargetDatabase entity)
    {
      SendPropertyChanging();
      entity.SchRestore_Task = null;
    }
  }
}
