namespace TalreRix.AgentBLL
{
    /// <summary>
    /// Represents version of server interface.
    /// </summary>
    class ServerInterfaceVersion
    {
        /// <summary>
        /// Current version of server interface.
        /// </summary>
        public static int Current = 28;

        /// <summary>
        /// Backward version of server interface.
        /// </summary>
        public static int Backward = 28;
    }
}
