using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// A revision as the revision lists and upload progress of the GUI carry it; it has the fields
    /// of TransRevisionInfo, so LocalRevisionInfo is built from it the same way.
    /// </summary>
    [Serializable]
    public class SerializableLocalRevisionInfo : TransRevisionInfo
    {
    }
}
