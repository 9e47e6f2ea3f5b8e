using System;

namespace TalreRix.SharedLocalBLL
{
    /// <summary>
    /// Helper IL to validation instance name inputs.
    /// </summary>
    public class InstanceNameWorker
    {
        /// <summary>
        /// Normalizes given full instance name: a local host alias is replaced by the machine name (e.g. '.\Sql2012' => '{MachineName}\Sql2012').
        /// If no instance name is provided the method returns only host name (e.g. 'My-Awesome-Host{\Instance}' => 'My-Awesome-Host'). 
        /// </summary>
        /// <param name="instance"></param>
        /// <returns>Host name with optional instance name</returns>
        public static String GetProccessedLongInstanceName(String instance)
        {
            // Throws on a null input; only the part before the first backslash is treated as the
            // host.
            instance = instance.Trim();
            int indexOfSymbol = instance.IndexOf('\\');
            String host;
            String shortInstanceName;
            if (indexOfSymbol < 0)//if we dont have '\' in the parameter we dont have instance name (so it is default instance).
            {
                host = instance;
                shortInstanceName = String.Empty;
            }
            else
            {
                host = instance.Substring(0, indexOfSymbol);
                shortInstanceName = instance.Substring(indexOfSymbol + 1);
            }

            // Any local alias, including "host,port" forms, is replaced by the bare machine name,
            // so a port after a local alias is dropped.
            if (IsLocalHost(host))
            {
                host = Environment.MachineName;
            }
            // A trailing backslash with nothing after it also yields just the host name.
            if (String.IsNullOrEmpty(shortInstanceName))
            {
                return host;
            }
            return host + "\\" + shortInstanceName;
        }
        
        /// <summary>
        /// Takes instance name from given full instance name. Instance name is the part after the last '\' character (e.g. 'Sql2012' is instance name for 'Server01\Sql2012').
        /// Method returns empty string, if the full name is empty or contains no instance name.
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns>Instance Name or empty string</returns>
        public static String GetIstanceFromFullName(String fullName)
        {
            if (String.IsNullOrEmpty(fullName))
            {
                return String.Empty;
            }

            // The last backslash is used, so "a\b\c" gives "c".
            int slashIndex = fullName.LastIndexOf('\\');
            if (slashIndex < 0)
            {
                return String.Empty;
            }

            var instance = fullName.Substring(slashIndex + 1, fullName.Length - slashIndex - 1);
            return instance;
        }

        /// <summary>
        /// Validates whether is local machine as a member of master databases server.
        /// It exists multitude of ways from user affair to provide as a master instance settings as localhost machine so we have to be aware
        /// of this as is possible.
        /// </summary>
        /// <param name="hostName">Inputed master instance hostname.</param>
        /// <returns>True whether is local machine as a member of master database server.</returns>
        public static bool IsLocalHost(String hostName)
        {
            if (String.IsNullOrEmpty(hostName))
            {
                return false;
            }

            // Handle syntax like ,1343 or ,1234\InstName correctly.
            // We are searching only for the last , to separate the instance name from the port.
            // Inside a connectionstring values are separated with ;.
            var indexOfFirstComma = hostName.LastIndexOf(",");
            if (indexOfFirstComma > 0)
                hostName = hostName.Substring(0, indexOfFirstComma);

            // The "." check is case-sensitive only because "." has no case; all other names
            // compare ignoring case.
            if ((String.Compare(hostName, "(local)", true) == 0) ||
                (hostName == ".") ||
                (String.Compare(hostName, "admin:.", true) == 0) ||
                (String.Compare(hostName, "admin:(local)", true) == 0) ||
                (String.Compare(hostName, "localhost", true) == 0) ||
                (String.Compare(hostName, "admin:localhost", true) == 0) ||
                (String.Compare(hostName, System.Environment.MachineName, true) == 0))
            {
                return true;
            }

            return false;
        }
    }
}
