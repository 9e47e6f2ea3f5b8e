/*
 * Holds fixed service endpoints, a default CPU usage value and the integer keys that identify
 * agent settings, plus two URLs that are resolved once on first read. The two lazy properties
 * consult DebugConfig so that a debug setup can redirect the customer portal and the
 * error-reporting service. Each caches its chosen value in a static field for the rest of the
 * process. Nothing clears those fields, so later changes to the debug settings are not picked up.
 */
using TalreRix.AgentBLL;

namespace TalreRix.SharedLocalBLL
{
    public static class ConfigItems
    {
        // public URL
        public const string PUBLIC_SITE_URL = "http://www.product.example/";
        
        // service URL
        public const string DF_AUTH_SERVICE_URL = "https://login.product.example/AuthenticationService.asmx";
        public const string DF_PUBLIC_SERVICE_URL = "https://ums.product.example/PublicService.asmx";
        public const string DF_TELEMETRY_SERVICE_URL = "https://ums.product.example/TelemetryService.asmx";
        public const string DF_CUSTOMER_PORTAL_USERINFO_URL = "https://account.product.example/UserInfo.aspx";

        // value for config items
        public const int DF_VALIDATION_CPU_USAGE = 100;

   
        // agent config keys
        public const int I_KEY_AGENT_ID                         = 0;
        public const int I_KEY_AUTH_SERVICE_URL                 = 1;
        public const int I_KEY_UPLOAD_ONLY_LAST_REVISON         = 2;
        public const int I_KEY_WANTED_UPLOAD_SPEED              = 3;
        public const int I_KEY_LOGIN                            = 4;
        public const int I_KEY_PASSWORD                         = 5;
        public const int I_KEY_SERVICE_EXCEPTION_TIMEOUT        = 6;
        public const int I_KEY_ATTEMPT_COUNT                    = 7;
        public const int I_KEY_FORMAT_VERSION                   = 8;
        public const int I_KEY_VALIDATE_INTEGRITY               = 9;
        public const int I_KEY_SEND_REPORTS_FROM_AGENT          = 10;
        public const int I_KEY_SLA_CONTRACT_CONFIRM             = 11;
        public const int I_KEY_PRODUCT_INFO                     = 12;
        public const int I_KEY_TOKEN_SOLT                       = 13;
        public const int I_KEY_ACCOUNT_ID                       = 14;
        public const int I_KEY_SERVERS_AND_LOGINS               = 15;
        public const int I_KEY_DOWNLOAD_REV_FILE_TEMPLATE       = 16;
        public const int I_KEY_DOWNLOAD_REV_FOLDER_TEMPLATE     = 17;
        public const int I_KEY_ENABLE_FILE_BACKUP               = 18;
        public const int I_KEY_CLOUD_STORAGE_LIST               = 19;
        public const int I_KEY_DISABLE_AD                       = 20;
        public const int I_KEY_STORAGE_TYPE                     = 21;
        public const int I_KEY_STORAGE_ID                       = 22;
        public const int I_KEY_VALIDATION_CPU_USAGE             = 23; // validation process CPU usage
        public const int I_KEY_LAST_HISTORY_CLEANING            = 25;
        public const int I_KEY_STORED_HISTORY_LENGTH            = 26;
        public const int I_KEY_NEED_COMPACT_DB                  = 27;

        /// <summary>
        /// Quota keys occupy their own block, from 41 to 45.
        /// </summary>
        public const int I_KEY_QUOTA_SQL_SERVER_COUNT           = 41;
        public const int I_KEY_QUOTA_DB_COUNT                   = 42;
        public const int I_KEY_QUOTA_REV_FREQUENCY              = 43;
        public const int I_KEY_QUOTA_UPLOAD_SPEED               = 44;
        public const int I_KEY_QUOTA_REV_FREQUENCY_MEASURE      = 45;

        /// <summary>
        /// Backing cache for DF_CUSTOMER_PORTAL_DEFAULT_URL; null or empty means it has not been
        /// resolved yet.
        /// </summary>
        private static string _DF_CUSTOMER_PORTAL_DEFAULT_URL;
        public static string DF_CUSTOMER_PORTAL_DEFAULT_URL
        {
            get
            {
                // Every branch below assigns a non-empty string, so DebugConfig is read only on
                // the first call.
                if (string.IsNullOrEmpty(_DF_CUSTOMER_PORTAL_DEFAULT_URL))
                {
                    DebugConfig config = new DebugConfig();
                    // The debug path is taken only when debugging is on and at least one of CPUrl
                    // or CPDomain is set. CPUrl wins over CPDomain, and CPDomain alone becomes the
                    // host of an https URL ending in /Default.aspx. In every other case the
                    // production default is used.
                    if (config.IsDebugActiveted && !(string.IsNullOrEmpty(config.CPUrl) && string.IsNullOrEmpty(config.CPDomain)))
                    {
                        if (!string.IsNullOrEmpty(config.CPUrl))
                            _DF_CUSTOMER_PORTAL_DEFAULT_URL = config.CPUrl;
                        else
                            _DF_CUSTOMER_PORTAL_DEFAULT_URL = string.Format("https://{0}/Default.aspx", config.CPDomain);
                    }
                    else
                        _DF_CUSTOMER_PORTAL_DEFAULT_URL = "https://account.product.example/Default.aspx";
                }
                return _DF_CUSTOMER_PORTAL_DEFAULT_URL;
            }
        }

        /// <summary>
        /// Backing cache for DF_AER_SERVICE_URL, resolved once on first read like the portal URL.
        /// </summary>
        private static string _DF_AER_SERVICE_URL;
        public static string DF_AER_SERVICE_URL
        {
            get
            {
                if (string.IsNullOrEmpty(_DF_AER_SERVICE_URL))
                {
                    DebugConfig config = new DebugConfig();
                    // Unlike the portal URL, debugging on never yields the production address:
                    // without an AerServiceURL override it falls back to a local endpoint.
                    if (config.IsDebugActiveted)
                    {
                        if (!string.IsNullOrEmpty(config.AerServiceURL))
                            _DF_AER_SERVICE_URL = config.AerServiceURL;
                        else
                            _DF_AER_SERVICE_URL = "http://localhost:13229/ErrorReportingService.asmx";
                    }
                    else
                        _DF_AER_SERVICE_URL = "https://aer.product.example/ErrorReportingService.asmx";
                }
                return _DF_AER_SERVICE_URL;
            }
        }
    }
}
