/*
 * Holds the outcome of metadata thinning as read-only fields that the constructor sets once.
 */
namespace TalreRix.AgentBLL.Uploading
{
	/// <summary>Результаты прореживания метаданных</summary>
	public class ThinningResult
	{
		public readonly bool NeedRollback;
		public readonly long DataSizeForSending;
		public readonly long EstimatedDataSize;
		public readonly int TotalCountChunksForSending;
		public readonly bool MetadataWasRecreated;

		/// <summary>
		/// The parameters come in a different order from the fields: chunkCount fills
		/// TotalCountChunksForSending, and estimatedDataSize comes before dataSizeForSending.
		/// </summary>
		public ThinningResult(bool metadataWasRecreated, bool needRollback, 
				long estimatedDataSize, long dataSizeForSending,
				int chunkCount)
		{
			NeedRollback = needRollback;
			MetadataWasRecreated = metadataWasRecreated;
			TotalCountChunksForSending = chunkCount;
			DataSizeForSending = dataSizeForSending;
			EstimatedDataSize = estimatedDataSize;
		}
	}
}
