/*
 * Decompresses a stream of compressed blocks as it is written and passes the plain bytes to the
 * wrapped stream. Incoming bytes collect in _InputData. A MemoryStream over that array tracks how
 * full it is. After each write, every complete block at the front of the buffer is decompressed
 * through _Compressor and written to _BaseStream. The unused tail is then moved to the front.
 * Reading is not supported.
 */
using System;
using TalreRix.RepositoryBLL;
using System.IO;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    public class QuickLzDecompressAndWriteStream : QuickLzBaseStream
    {
        /// <summary>
        /// At least this many bytes must be buffered before _Compressor is asked for a block's
        /// lengths.
        /// </summary>
        const int HEADER_SIZE = 9;
        int BufferSize;
        MemoryStream _BufferStream;
        byte[] _InputData;
        byte[] _ProcessedData;

        public QuickLzDecompressAndWriteStream(BaseStream stream, LogStreamChainState state)
            : base(stream, state)
        {
        }

        /// <summary>
        /// The position of _BufferStream is the count of valid bytes in _InputData, and is zero
        /// before the first write.
        /// </summary>
        int InputDataLength 
        {   
            get 
            {
                if (_BufferStream != null)
                {
                    return (int)(_BufferStream.Position);
                }

                return 0;
            } 
        }

        /// <summary>
        /// A MemoryStream over a fixed array cannot grow, so this swaps in an array of exactly
        /// bufferSize bytes. It copies the buffered bytes across and positions the new stream after
        /// them so the next write appends.
        /// </summary>
        void AllocMemory(int bufferSize)
        {
            BufferSize = bufferSize;

            int bytesInBuffer = this.InputDataLength;

            byte[] newInputData = new byte[BufferSize];            
                        
            if (_BufferStream != null)
            {
                if (_BufferStream.Position > 0)
                {
                    Buffer.BlockCopy(_InputData, 0, newInputData, 0, bytesInBuffer);
                }
            }

            _InputData = newInputData;

            _BufferStream = new MemoryStream(_InputData);
            _BufferStream.Position = bytesInBuffer;                        
        }

        public override void Write(byte[] buffer, int offset, int count)
        {  
            int bytesInBufferInitially = InputDataLength;

            // For example, with 5 bytes buffered and a count of 10, the array is grown to exactly
            // 15 bytes.
            int requiredBufferSize = bytesInBufferInitially + count;

            if ((_InputData == null) || (_InputData.Length < requiredBufferSize))
            {                
                AllocMemory(requiredBufferSize);
            }

            _BufferStream.Write(buffer, offset, count);
            
            while (true)
            {
                int bytesInBuffer = InputDataLength;

                if (bytesInBuffer < HEADER_SIZE)
                {
                    return;
                }

                
                // The lengths are read from the start of _InputData, which relies on every pending
                // block beginning at index 0.
                int requiredCompressedDataLength = _Compressor.GetCompressedDataLength(_InputData);

                if (bytesInBuffer < requiredCompressedDataLength)
                {
                    return;
                }

                int requiredDecompressedLength = _Compressor.GetDecompressedDataLength(_InputData);

                // _ProcessedData only grows and is reused across blocks.
                if ((_ProcessedData == null) || (_ProcessedData.Length < requiredDecompressedLength))
                {
                    _ProcessedData = new byte[requiredDecompressedLength];                
                }                

                int restBytesCount = bytesInBuffer - requiredCompressedDataLength;
                int decompressedCount = _Compressor.Decompress(_InputData, _ProcessedData);

                // On a mismatch the exception leaves the block still buffered.
                if (decompressedCount != requiredDecompressedLength)
                {
                    throw new ArgumentException(string.Format("Expected decompressed data length={0} but was {1}", requiredDecompressedLength, decompressedCount));
                }

                _BaseStream.Write(_ProcessedData, 0, decompressedCount);

                // For example, with 30 bytes buffered and a 20-byte block, the 10 leftover bytes
                // move to index 0 and the position becomes 10. The loop then checks for another
                // full block.
                Buffer.BlockCopy(_InputData, requiredCompressedDataLength, _InputData, 0, restBytesCount);

                _BufferStream.Position = restBytesCount;                
            }

            
        }


        

        public override void FlushData()
        {
           // Nothing to do here
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the wrapped stream is closed, so an incomplete block still held in _InputData is
        /// not written.
        /// </summary>
        public override void Close()
        {
            _BaseStream.Close();
        }

        public override void BeforeWrite(BackupSectionType sectionType)
        {
            
        }
    }




    
}
