/*
 * Transforms data given its length and exposes the result length.
 */
namespace TalreRix.AgentBLL.Uploading.DataSending
{
    public interface IDataTransformer
    {
        int ResultLength { get; }
        byte[] Transform(byte[] data, int length);
    }
}
