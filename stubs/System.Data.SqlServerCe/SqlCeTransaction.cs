// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): a transaction on a
// connection. The outermost one is an SQLite transaction, one begun inside it a savepoint;
// Rollback undoes every statement run since Begin, also after one of them failed.
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;
        private readonly IsolationLevel isolationLevel;

        internal readonly string SavepointName;
        internal bool Completed;

        internal SqlCeTransaction(SqlCeConnection connection, IsolationLevel isolationLevel, string savepointName)
        {
            this.connection = connection;
            this.isolationLevel = isolationLevel;
            SavepointName = savepointName;
        }

        internal SqlCeConnection Owner
        {
            get { return connection; }
        }

        protected override DbConnection DbConnection
        {
            get { return Completed ? null : connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return isolationLevel; }
        }

        public override void Commit()
        {
            if (Completed)
                throw new InvalidOperationException("This SqlCeTransaction has completed; it is no longer usable.");
            connection.CommitTransaction(this);
        }

        public override void Rollback()
        {
            if (Completed)
                throw new InvalidOperationException("This SqlCeTransaction has completed; it is no longer usable.");
            connection.RollbackTransaction(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !Completed && connection.State == ConnectionState.Open)
                connection.RollbackTransaction(this);
            base.Dispose(disposing);
        }
    }
}
