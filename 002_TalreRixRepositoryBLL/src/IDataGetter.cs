/*
 * A writable fragment stream that also exposes its data buffer, length and DeltaDataWriter.
 */
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL
{
	public interface IDataGetter : IWritableStream
	{
		byte[] Data { get; }
		int DataLength { get; }
		DeltaDataWriter Writer { get; }
	}
}
