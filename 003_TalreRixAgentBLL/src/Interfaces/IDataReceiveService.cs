/*
 * Declares how data is received as Guid-tagged fragments and how a set is then fixed with its
 * expected total hash.
 */
using System;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Interfaces
{
    public interface IDataReceiveService
    {
        OperationResult SendFragment(byte[] data, Guid dataId);
        OperationResult FixFragmentSet(Guid sessionKey, Guid dataId, byte[] expectedTotalHash, TransmittedSectionType nextSection, long ticks);
    }
}
