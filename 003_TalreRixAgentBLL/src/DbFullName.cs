/*
 * Holds a SQL Server name, the name shown for that server and a database name, and builds a label
 * for the server.
 */
namespace TalreRix.AgentBLL
{
    public class DbFullName
    {
        public string SqlServerName = string.Empty;
        public string DisplayedSqlServerName = string.Empty;
        public string Database = string.Empty;

        /// <summary>
        /// Shows both names when they differ without regard to case and neither is empty, for
        /// example "Main (srv01)". Otherwise it shows the displayed name, or the server name when
        /// the displayed name is empty.
        /// </summary>
        public string GetExtendedSqlServerName()
        {
            string result;
            if ((string.Compare(DisplayedSqlServerName, SqlServerName, true)!=0) && 
                !string.IsNullOrEmpty(DisplayedSqlServerName) &&
                !string.IsNullOrEmpty(SqlServerName))
                result = string.Format("{0} ({1})", DisplayedSqlServerName, SqlServerName);
            else
            {
                if (!string.IsNullOrEmpty(DisplayedSqlServerName))
                    result = DisplayedSqlServerName;
                else
                    result = SqlServerName;
            }
            return result;
        }
    }
}
