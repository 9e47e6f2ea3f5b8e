/*
 * Process-wide settings object whose LoggingEnabled and DaysToStoreLogs are read once from
 * RegistryWorker.Instance.InternalVariables when Inst is created, so later registry changes are
 * not seen through those fields.
 */
namespace TalreRix.SharedLocalBLL
{
    public class LightweightSettings
    {
        public static readonly LightweightSettings Inst = new LightweightSettings();

        public readonly bool LoggingEnabled;
        public readonly int DaysToStoreLogs;
        public int Timeout_WebException_InSeconds
        {
            get
            {
                // Read lazily and cached; while the stored value is 0 or negative the registry is
                // read again on every access.
                if ( _Timeout_WebException <= 0 )
                {
                    _Timeout_WebException = RegistryWorker.Instance.InternalVariables.Timeout_WebException;
                }

                return _Timeout_WebException;
            }
        }
        private int _Timeout_WebException;

        private LightweightSettings()
        {
            this.LoggingEnabled = RegistryWorker.Instance.InternalVariables.LoggingEnabled;
            this.DaysToStoreLogs = RegistryWorker.Instance.InternalVariables.DaysToStoreLogs;
        }
    }
}
