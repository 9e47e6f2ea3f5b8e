namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Overall problem state shown in the GUI summary.
    /// </summary>
    [System.Serializable]
    public enum CurrentProblemStatus
    {
        OK = 0,
        Error = 1,
        Serios = 2
    }
}
