/*
 * Reads and writes typed settings under an InternalVariables registry key, each property passing a
 * fallback literal that is returned when the value or the key is absent. Most settings use the
 * machine key; WarnDeleteDownloadListItem uses the per-user key. The key is opened through
 * RegistryWorker.Instance for every call and disposed afterwards, while the value itself is read
 * or written through the worker given to the constructor. Reads and writes dispatch on the runtime
 * type to the worker's Int32, String and Boolean methods; any other type throws
 * NotSupportedException.
 */
using System;
using System.ComponentModel;

using Microsoft.Win32;

namespace TalreRix.SharedLocalBLL
{
    public class InternalVariablesProvider
    {
        protected readonly RegistryWorker _Worker;
        /// <summary>
        /// Bounds used by the HeartBeatPeriod setter: values above the maximum are capped, and the
        /// default replaces values below 5.
        /// </summary>
        private const int MAX_HEART_BEAT_PERIOD = 1440;
        private const int DEFAULT_HEART_BEAT_PERIOD = 720;

        /// <summary>
        /// Each DefaultValue attribute repeats the literal its getter passes as fallback; only the
        /// literal affects what is read, so change both together.
        /// </summary>
        [DefaultValue(1024)]
        public int MaxDbSize
        {
            get
            {
                return GetInternalVariable("MaxDbSize", 1024);
            }
            set 
            {
                SetInternalVariable("MaxDbSize", value);
            }
        }

        [DefaultValue(300)]
        public int Timeout_WebException
        {
            get { return GetInternalVariable("Timeout_WebException", 300); }
            set { SetInternalVariable("Timeout_WebException", value); }
        }

        [DefaultValue( true ), Category( "Logging" )]
        public bool LoggingEnabled
        {
            get
            {
                return GetInternalVariable( "LoggingEnabled", true );
            }
            set
            {
                SetInternalVariable( "LoggingEnabled", value );
            }
        }

        [DefaultValue( 7 ), Category( "Logging" )]
        public int DaysToStoreLogs
        {
            get
            {
                return GetInternalVariable( "DaysToStoreLogs", 7 );
            }
            set
            {
                SetInternalVariable( "DaysToStoreLogs", value );
            }
        }

        [DefaultValue( false ), Category( "Debugging" )]
        public bool ChecksumLogging
        {
            get
            {
                return GetInternalVariable( "ChecksumLogging", false );
            }
            set
            {
                SetInternalVariable( "ChecksumLogging", value );
            }
        }

        [DefaultValue( 5 )]
        public int Timeout_VirtualDevice
        {
            get
            {
                return GetInternalVariable( "Timeout_VirtualDevice", 5 );
            }
            set
            {
                SetInternalVariable( "Timeout_VirtualDevice", value );
            }
        }

        [Category( "Debugging" ), DefaultValue( false )]
        public bool RawDataLogging
        {
            get
            {
                return GetInternalVariable( "RawDataLogging", false );
            }
            set
            {
                SetInternalVariable( "RawDataLogging", value );
            }
        }

        [Category( "Debugging" ), DefaultValue( false )]
        public bool CheckAfterWrite
        {
            get
            {
                return GetInternalVariable( "CheckAfterWrite", false );
            }
            set
            {
                SetInternalVariable( "CheckAfterWrite", value );
            }
        }

        /// <summary>
        /// Methods taking defaultValue let each caller choose the fallback used when the registry
        /// value is absent.
        /// </summary>
        public Int32 GetMaxUploadThreadCount( Int32 defaultValue )
        {
            return GetInternalVariable( "MaxUploadThreadCount", defaultValue );
        }

        public Int32 GetMaxUploadRevTime(Int32 defaultValue)
        {
            return GetInternalVariable("MaxUploadRevTime", defaultValue);
        }

        /// <summary>
        /// Stored as an Int32: the default 120 makes the read an int read, and the setter converts
        /// with Convert.ToInt32, which rounds to nearest even, so 90.5 is saved as 90 and 91.5 as
        /// 92.
        /// </summary>
        public double UploadErrorTimeout
        {
            get { return GetInternalVariable(nameof(UploadErrorTimeout), 120); }
            set { SetInternalVariable(nameof(UploadErrorTimeout), Convert.ToInt32(value)); }
        }

        public Int32 GetMaxDownloadThreadCount( Int32 defaultValue )
        {
            return GetInternalVariable( "MaxDownloadThreadCount", defaultValue );
        }

        public Int32 GetMaxBlockUploadCommitAttempts( Int32 defaultValue )
        {
            return GetInternalVariable( "MaxBlockUploadCommitAttempts", defaultValue );
        }

        [DefaultValue( false )]
        public bool ShowPasswords
        {
            get
            {
                return GetInternalVariable( "ShowPasswords", false );
            }
            set
            {
                SetInternalVariable( "ShowPasswords", value );
            }
        }

        /// <summary>
        /// Kept under the per-user key, unlike the machine-wide settings around it.
        /// </summary>
        [DefaultValue(true)]
        public Boolean WarnDeleteDownloadListItem
        {
            get
            {
                return GetInternalVariableForUser( "WarnDeleteDownloadListItem", true );
            }
            set
            {
                SetInternalVariableForUser( "WarnDeleteDownloadListItem", value );
            }
        }


        public Int32 SendPacketTimeout
        {
            get
            {
                return GetInternalVariable("SendPacketTimeout", 200000);
            }
            set
            {
                SetInternalVariable("SendPacketTimeout", value);
            }
        }

        public Boolean SaveCorruptedFile
        {
            get
            {
                return GetInternalVariable("SaveCorruptedFile", false);
            }
            set
            {
                SetInternalVariable("SaveCorruptedFile", value);
            }
        }

        /// <summary>
        /// A null defaultValue fails every type check in the typed reader and ends in
        /// NotSupportedException.
        /// </summary>
        public String GetAuthenticationServiceUrl(String defaultValue)
        {
            return GetInternalVariable("AuthenticationServiceUrl", defaultValue);
        }


        [DefaultValue(true)]
        public bool EnableBackupPipeline
        {
            get { return GetInternalVariable("EnableBackupPipeline", true); }
            set { SetInternalVariable("EnableBackupPipeline", value); }
        }

        [DefaultValue(DEFAULT_HEART_BEAT_PERIOD)]
        public int HeartBeatPeriod
        {
            get { return GetInternalVariable("HeartBeatPeriod", DEFAULT_HEART_BEAT_PERIOD); }
            set
            {
                // Examples: 3 is saved as 720, 2000 as 1440, 60 as 60. The getter does not clamp,
                // so a value placed in the registry by other means is returned as it is.
                if (value < 5) //hard limit..
                {
                    value = DEFAULT_HEART_BEAT_PERIOD;
                }
                else if (value > MAX_HEART_BEAT_PERIOD)
                {
                    value = MAX_HEART_BEAT_PERIOD;
                }
                SetInternalVariable("HeartBeatPeriod", value);
            }
        }

        public Int32 FtpReadTimeout
        {
            get
            {
                return GetInternalVariable("FtpReadTimeout", 60000);
            }
            set
            {
                SetInternalVariable("FtpReadTimeout", value);
            }
        }

        public Int32 FtpConnectTimeout
        {
            get
            {
                return GetInternalVariable("FtpConnectTimeout", 60000);
            }
            set
            {
                SetInternalVariable("FtpConnectTimeout", value);
            }
        }

        [Category( "Debugging" ), DefaultValue( false )]
        public bool LogConfDBQueries
        {
            get
            {
                return GetInternalVariable( "LogConfDBQueries", false );
            }
            set
            {
                SetInternalVariable( "LogConfDBQueries", value );
            }
        }

        public InternalVariablesProvider(RegistryWorker worker)
        {
            _Worker = worker;
        }

        protected T GetInternalVariable<T>(String variableName, T defaultValue)
        {
            // The key is opened read-only; when it is absent the default is returned without
            // consulting the worker.
            using (var registryKey = RegistryWorker.Instance.GetRegistryKeyForMachine("InternalVariables", false))
            {
                if (registryKey == null)
                {
                    return defaultValue;
                }

                return GetInternalVariable(variableName, registryKey, defaultValue);
            }
        }

        protected T GetInternalVariableForUser<T>( String variableName, T defaultValue )
        {
            // Per-user counterpart of the machine reader, with the same fallback when the key is
            // missing.
            using ( var registryKey = RegistryWorker.Instance.GetRegistryKeyForUser( "InternalVariables" ) )
            {
                if ( registryKey == null )
                {
                    return defaultValue;
                }

                return GetInternalVariable( variableName, registryKey, defaultValue );
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of defaultValue rather than on T. Convert.ChangeType is
        /// needed because the compiler cannot cast an int, string or bool straight to an open T.
        /// </summary>
        protected T GetInternalVariable<T>(String variableName, RegistryKey key, T defaultValue)
        {
            if (defaultValue is Int32)
            {
                Int32 def = Convert.ToInt32(defaultValue);
                Int32 value = _Worker.GetInt(key, variableName, def);
                return (T)Convert.ChangeType(value, typeof(T));
            }
            else if (defaultValue is String)
            {
                String def = Convert.ToString(defaultValue);
                String value = _Worker.GetStringValue(key, variableName, def);
                return (T)Convert.ChangeType(value, typeof(T));
            }
            else if (defaultValue is Boolean)
            {
                Boolean def = Convert.ToBoolean(defaultValue);
                Boolean value = _Worker.GetBoolValue(key, variableName, def);
                return (T)Convert.ChangeType(value, typeof(T));
            }
            else throw new NotSupportedException(typeof(T).ToString());
        }

        public void SetInternalVariable<T>(String variableName, T value)
        {
            // The key is opened writable and disposed once SetVariableBody has written the value.
            using (RegistryKey key = RegistryWorker.Instance.GetRegistryKeyForMachine("InternalVariables", true))
            {
                SetVariableBody( variableName, value, key );
            }
        }

        public void SetInternalVariableForUser<T>( String variableName, T value )
        {
            using ( var key = RegistryWorker.Instance.GetRegistryKeyForUser( "InternalVariables" ) )
            {
                SetVariableBody( variableName, value, key );
            }
        }

        /// <summary>
        /// Same type dispatch as the reader but on the value; a null string also fails the String
        /// check and throws NotSupportedException.
        /// </summary>
        private void SetVariableBody<T>( String variableName, T value, RegistryKey key )
        {
            if ( value is Int32 )
            {
                Int32 convVal = Convert.ToInt32( value );
                _Worker.SetValue( key, variableName, convVal );
            }
            else if ( value is String )
            {
                String convVal = Convert.ToString( value );
                _Worker.SetValue( key, variableName, convVal );
            }
            else if ( value is Boolean )
            {
                Boolean convVal = Convert.ToBoolean( value );
                _Worker.SetValue( key, variableName, convVal );
            }
            else throw new NotSupportedException( typeof( T ).ToString() );
        }        
    }
}
