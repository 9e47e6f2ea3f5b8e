namespace TalreRix.SharedLocalBLL.UmsLight
{
    /// <summary>
    /// Client-side timeouts of web service requests, in milliseconds.
    /// </summary>
    public static class WebRequestTimeout
    {
        public const int MsecPerHour = 60 * 60 * 1000;
    }
}
