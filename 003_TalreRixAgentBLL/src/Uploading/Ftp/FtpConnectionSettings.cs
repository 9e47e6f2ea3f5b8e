/*
 * Holds the host, the credentials and the transfer modes for an FTP connection; the constructor
 * does not set TargetPathTemplate, so it stays null until it is assigned.
 */
namespace TalreRix.AgentBLL.Uploading.Ftp
{
    public class FtpConnectionSettings
    {
        public string Host;
        public string Login;
        public string Password;

        public bool UsePassive;
        public bool UseSsl;

        public string TargetPathTemplate;

        public FtpConnectionSettings(string host, string login, string password, bool passiveMode, bool useSsl)
        {
            Host = host;
            Login = login;
            Password = password;
            UsePassive = passiveMode;
            UseSsl = useSsl;
        }
    }
}
