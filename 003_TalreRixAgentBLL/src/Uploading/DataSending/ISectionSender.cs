/*
 * Declares a disposable section sender that writes bytes directly or uploads from a presenter with
 * an accumulator and transformer; it also has Break and WasBroken.
 */
using System;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
    public interface ISectionSender : IDisposable
    {
        void Break();
        OperationResult WriteData(byte[] bytes, int dataLength);
        OperationResult UploadData(IDataForSendingPresenter dataPresenter, FragmentsAccumulator fragmentAccumulator, DataTransformer dataTransformer);
        bool WasBroken { get; }
    }
}
