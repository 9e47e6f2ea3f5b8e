using System;

using Microsoft.Win32;

namespace TalreRix.SharedLocalBLL
{
    /// <summary>
    /// Reads and writes the product's registry settings: per-user keys under
    /// HKEY_CURRENT_USER\Software\&lt;product&gt; and machine keys (InternalVariables) under
    /// HKEY_LOCAL_MACHINE\SOFTWARE\&lt;product&gt;. A value that is absent or of the wrong kind reads
    /// as the given default.
    /// </summary>
    public class RegistryWorker
    {
        private static readonly RegistryWorker _Instance = new RegistryWorker();

        private readonly string _ProductKeyPath;
        private readonly InternalVariablesProvider _InternalVariables;

        public static RegistryWorker Instance
        {
            get { return _Instance; }
        }

        public InternalVariablesProvider InternalVariables
        {
            get { return _InternalVariables; }
        }

        private RegistryWorker()
        {
            _ProductKeyPath = @"Software\" + AppInfo.NameForEnvironment;
            _InternalVariables = new InternalVariablesProvider(this);
        }

        /// <summary>
        /// The product's own key of the current user, created when it is missing. The caller
        /// disposes it.
        /// </summary>
        public RegistryKey GetRegistryKeyForUser()
        {
            return Registry.CurrentUser.CreateSubKey(_ProductKeyPath);
        }

        /// <summary>
        /// A subkey of the product's key of the current user, created when it is missing.
        /// </summary>
        public RegistryKey GetRegistryKeyForUser(string subKeyName)
        {
            return Registry.CurrentUser.CreateSubKey(_ProductKeyPath + @"\" + subKeyName);
        }

        /// <summary>
        /// A subkey of the product's machine key. Opened for writing it is created when missing;
        /// opened for reading it is null when missing.
        /// </summary>
        public RegistryKey GetRegistryKeyForMachine(string subKeyName, bool writable)
        {
            string path = _ProductKeyPath + @"\" + subKeyName;
            if (writable)
            {
                return Registry.LocalMachine.CreateSubKey(path);
            }
            return Registry.LocalMachine.OpenSubKey(path, false);
        }

        /// <summary>
        /// A value of the machine's InternalVariables key; only Int32, String and Boolean are read.
        /// </summary>
        public T GetInternalVariable<T>(string variableName, T defaultValue)
        {
            using (RegistryKey key = GetRegistryKeyForMachine("InternalVariables", false))
            {
                object value;
                if (defaultValue is Int32)
                {
                    value = GetInt(key, variableName, Convert.ToInt32(defaultValue));
                }
                else if (defaultValue is String)
                {
                    value = GetStringValue(key, variableName, Convert.ToString(defaultValue));
                }
                else if (defaultValue is Boolean)
                {
                    value = GetBoolValue(key, variableName, Convert.ToBoolean(defaultValue));
                }
                else throw new NotSupportedException(typeof(T).ToString());

                return (T)value;
            }
        }

        public int GetInt(RegistryKey key, string name, int defaultValue)
        {
            object value = GetValue(key, name);
            if (value is int)
            {
                return (int)value;
            }

            int result;
            if (value is string && Int32.TryParse((string)value, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public string GetStringValue(RegistryKey key, string name, string defaultValue)
        {
            object value = GetValue(key, name);
            return value == null ? defaultValue : value.ToString();
        }

        /// <summary>
        /// A boolean is kept as a DWORD (0 or 1); the texts "True"/"False" are read as well.
        /// </summary>
        public bool GetBoolValue(RegistryKey key, string name, bool defaultValue)
        {
            object value = GetValue(key, name);
            if (value is int)
            {
                return (int)value != 0;
            }

            bool result;
            if (value is string && Boolean.TryParse((string)value, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public void SetValue(RegistryKey key, string name, int value)
        {
            key.SetValue(name, value, RegistryValueKind.DWord);
        }

        public void SetValue(RegistryKey key, string name, string value)
        {
            key.SetValue(name, value ?? String.Empty, RegistryValueKind.String);
        }

        public void SetValue(RegistryKey key, string name, bool value)
        {
            key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes a value into a subkey of the product's key of the current user.
        /// </summary>
        public void SetValue(string name, string subKeyName, int value)
        {
            using (RegistryKey key = GetRegistryKeyForUser(subKeyName))
            {
                SetValue(key, name, value);
            }
        }

        private static object GetValue(RegistryKey key, string name)
        {
            if (key == null)
            {
                return null;
            }
            return key.GetValue(name);
        }
    }
}
