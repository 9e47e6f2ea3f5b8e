// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): the parameters of a
// command. Names match with or without the leading '@' and regardless of case, as in SQL CE.
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();
        private readonly object syncRoot = new object();

        internal SqlCeParameterCollection()
        {
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlCeParameter(parameterName, value);
            items.Add(parameter);
            return parameter;
        }

        internal SqlCeParameter Find(string canonicalName)
        {
            return items.Find(p => p.CanonicalName == canonicalName);
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override object SyncRoot
        {
            get { return syncRoot; }
        }

        public override bool IsFixedSize
        {
            get { return false; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// The SQL Server type is not kept: SQLite stores the value by what it is.
        /// </summary>
        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            // The returned parameter has a null value, so its DbType reads as String until a value
            // or type is set, whereas in SQL Server Compact it follows the SqlDbType given here.
            return AddWithValue(parameterName, null);
        }

        public override int Add(object value)
        {
            items.Add(Cast(value));
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear()
        {
            items.Clear();
        }

        public override bool Contains(object value)
        {
            return items.Contains(value as SqlCeParameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        protected override DbParameter GetParameter(int index)
        {
            return items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
                throw new IndexOutOfRangeException(String.Format("An SqlCeParameter with ParameterName '{0}' is not contained by this SqlCeParameterCollection.", parameterName));
            return items[index];
        }

        public override int IndexOf(object value)
        {
            return items.IndexOf(value as SqlCeParameter);
        }

        public override int IndexOf(string parameterName)
        {
            string name = (parameterName ?? String.Empty).TrimStart('@').ToLowerInvariant();
            return items.FindIndex(p => p.CanonicalName == name);
        }

        public override void Insert(int index, object value)
        {
            items.Insert(index, Cast(value));
        }

        public override void Remove(object value)
        {
            items.Remove(value as SqlCeParameter);
        }

        public override void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            items.RemoveAt(IndexOf(parameterName));
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            items[index] = Cast(value);
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            items[IndexOf(parameterName)] = Cast(value);
        }

        private static SqlCeParameter Cast(object value)
        {
            var parameter = value as SqlCeParameter;
            if (parameter == null)
                throw new InvalidCastException(String.Format("The SqlCeParameterCollection only accepts non-null SqlCeParameter type objects, not {0} objects.", value == null ? "null" : value.GetType().Name));
            return parameter;
        }
    }
}
