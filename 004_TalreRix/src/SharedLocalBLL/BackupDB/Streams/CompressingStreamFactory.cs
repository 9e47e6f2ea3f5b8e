using TalreRix.SharedLocalBLL.Compressing;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Пример:
    ///		Backup
    ///			LogStream (запись сжатого и не сжатого)
    ///			QuickLZ (сжатие кусков в 128k, добавляет ошибку)
    ///			ErrorImporterStream (учет ошибок, пустые блоки размером ".
    ///			CryptingStream (шифрует, добавляет ошибку)
    ///			RepositoryStream 
    ///		Restore
    ///			RepositoryStream (максимального размера блока 128к+ошибка)
    ///			CryptingStream (буферит до минимального размера блока + ошибка)
    ///			ErrorImporterStream (перехватывает ошибку инициализации, пишет guid ошибки диагноза)
    ///			QuickLZ
    ///			LogStream (пока не работает, всегда false)
    /// </summary>
    public static class CompressingStreamFactory
    {
        /// <summary>
        /// Any compression type other than QuickLZ, including unknown ones, is read as Gzip.
        /// </summary>
        public static BaseStream CreateReadAndDecompressStream(StreamCompressionType compressionType, BaseStream baseStream, LogStreamChainState state)
        {
            switch (compressionType)
            {
                case StreamCompressionType.Gzip:
                    return new GzipCompressingStream(baseStream, System.IO.Compression.CompressionMode.Decompress, state);

                case StreamCompressionType.QuickLz:
                    return new QuickLzReadAndDecompressStream(baseStream, state);
            }

            return new GzipCompressingStream(baseStream, System.IO.Compression.CompressionMode.Decompress, state);
        }

        /// <summary>
        /// SaveDestinationType.SqlServer
        /// </summary>
        public static BaseStream CreateWritingStream(BaseStream baseStream, LogStreamChainState state)
        {
            return new QuickLzCompressAndWriteStream(baseStream, state);
        }

        /// <summary>
        /// Gzip is again the fallback for any type other than QuickLZ.
        /// </summary>
        public static BaseStream CreateDecompressAndWriteStream(StreamCompressionType compressionType, BaseStream baseStream, LogStreamChainState state)
        {
            switch (compressionType)
            {
                case StreamCompressionType.Gzip:
                    return new GzipDecompressAndWriteStream(baseStream, state);

                case StreamCompressionType.QuickLz:
                    return new QuickLzDecompressAndWriteStream(baseStream, state);
            }

            return new GzipDecompressAndWriteStream(baseStream, state);
        }
    }
}
