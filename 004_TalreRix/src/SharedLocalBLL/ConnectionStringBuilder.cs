/*
 * Builds SQL Server connection strings through SqlConnectionStringBuilder, always with pooling
 * disabled and a 10-second connect timeout. The overloads choose Windows authentication either
 * from a server info flag or from an empty login, and the shorter ones default to the master
 * database.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;
using System.Data.SqlClient;



namespace TalreRix.SharedLocalBLL
{
    public class ConnectionStringBuilder
    {
        public static string GetConnectionString(SqlServerInfo serverInfo)
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
            b.Pooling = false;
            b.DataSource = serverInfo.Name; 
            
            // With WinAuth set, the login and password in serverInfo are not used.
            if (serverInfo.WinAuth)
            {
                b.IntegratedSecurity = true;
            }
            else
            {
                b.IntegratedSecurity = false;
                b.UserID = serverInfo.Login;
                b.Password = serverInfo.Password;
            }


            // This overload always connects to master.
            b.InitialCatalog = "master";
            b.ConnectTimeout = 10;

            return b.ConnectionString;
        }



        public static string GetConnectionString(string instance, string database, string login, string password)
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
            b.Pooling = false;
            b.DataSource = instance;


            // A null or empty login selects integrated security and the password is then ignored;
            // for example, GetConnectionString(instance) passes empty strings and so yields
            // Windows authentication against master.
            if (String.IsNullOrEmpty(login))
            {
                b.IntegratedSecurity = true;
            }
            else
            {
                b.IntegratedSecurity = false;
                b.UserID = login;
                b.Password = password;
            }


            b.InitialCatalog = database;
            b.ConnectTimeout = 10;

            return b.ConnectionString;
        }



        public static string GetConnectionString(string instance, string login, string password)
        {
            return GetConnectionString(instance, "master", login, password);
        }

        public static string GetConnectionString(string instance)
        {
            return GetConnectionString(instance, "master", String.Empty, String.Empty);
        }
    }
}
