using System;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.SharedLocalBLL.Verification
{
    /// <summary>
    /// Checks the integrity of backup files and reads the header of a downloaded revision.
    /// </summary>
    public interface IVerificationExecutor
    {
        ServiceQueryResult ValidateRevision(string filename, string passphrase);

        ServiceQueryResult<VerifyAfterDownloadRevInfo> GetRevFileInfo(string path, Guid revisionId);
    }
}
