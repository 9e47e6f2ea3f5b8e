/*
 * Serializable service result carrying upload progress information in Progress.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class UploadProgressQueryResult : ServiceQueryResult
    {
        public UploadProgressInfo Progress;
    }
}
