/*
 * A two-slot handoff between one writer thread and one reader thread. The writer fills slots
 * alternately, copying each fragment into that slot's buffer. Each slot has a pair of
 * AutoResetEvents: the slot can be written only after the reader has released it, and read only
 * after it has been written. The reader must call ReleaseBuffer after every ReadFragment, because
 * that call both frees the slot and advances the read index. Dispose sets all events so that
 * blocked callers wake.
 */
using System;
using System.Text;
using System.Threading;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.Streams
{
    public class BufferStream : IReadableStream, IWritableStream
    {
        private bool _WasDisposed;
        /// <summary>
        /// Start unsignaled: nothing can be read until a write completes, and each Set admits
        /// exactly one WaitOne.
        /// </summary>
        private AutoResetEvent[] _CanRead;
        /// <summary>
        /// Start signaled, so both slots are free and the writer can fill two fragments ahead of
        /// the reader.
        /// </summary>
        private AutoResetEvent[] _CanWrite;

        public readonly byte[][] Buffers;
        private readonly BackupSectionType[] SectionTypes;
        private int[] BufferSizes;

        private readonly byte[][] BuffersOriginal;
        /// <summary>
        /// Only the array references and sizes of the original data are kept here; those bytes are
        /// not copied into the slot.
        /// </summary>
        private int[] BufferSizesOriginal;

        private int WriteIndex;
        private int ReadIndex;

        private readonly string Name;

        private IOutputListener _LogListener;

        public BufferStream(int bufferSize, string name)
        {
            Name = name;
            Buffers = new byte[2][];
            Buffers[0] = new byte[bufferSize];
            Buffers[1] = new byte[bufferSize];
            SectionTypes = new BackupSectionType[2];
            BufferSizes = new int[2];
            BuffersOriginal = new byte[2][];
            BufferSizesOriginal = new int[2];

            _CanRead = new AutoResetEvent[2];
            _CanRead[0] = new AutoResetEvent(false);
            _CanRead[1] = new AutoResetEvent(false);

            _CanWrite = new AutoResetEvent[2];
            _CanWrite[0] = new AutoResetEvent(true);
            _CanWrite[1] = new AutoResetEvent(true);
        }

        public void WriteFragment(FragmentData dataSet)
        {
            if (_WasDisposed)
                return;
            
            // Blocks until the reader has released this slot, or until Dispose sets the event.
            _CanWrite[WriteIndex].WaitOne();

            //Debug
            if (_LogListener != null)
            {
                var sb = new StringBuilder();
                if (dataSet.Length == 0)
                    sb.Append("{}");
                else
                {
                    for (int index = 0; index < dataSet.Length; index++)
                    {
                        sb.Append(dataSet.Data[index]);
                    }
                }
                _LogListener.WriteLine("write {0}", sb);
            }

            // A fragment larger than the slot gets a new array from ExpandBuffer that replaces the
            // slot's array. For example, with bufferSize 65536, a 70000-byte fragment gets an
            // array sized by ExpandBuffer(null, 70000, false).
            if (dataSet.Length > Buffers[WriteIndex].Length)
            {
                Buffers[WriteIndex] = Utils.MemoryWorker.ExpandBuffer(null, dataSet.Length, false);
            }
            
            byte[] buffer = Buffers[WriteIndex];
            Buffer.BlockCopy(dataSet.Data, 0, buffer, 0, dataSet.Length);

            BufferSizes[WriteIndex] = dataSet.Length;
            BufferSizesOriginal[WriteIndex] = dataSet.OriginalDataLength;
            BuffersOriginal[WriteIndex] = dataSet.OriginalData;
            SectionTypes[WriteIndex] = dataSet.BlockType;

            // Signalled only after the data, sizes, original data and section type are all stored,
            // so the reader never sees a half-filled slot.
            _CanRead[WriteIndex].Set();

            // Toggles between 0 and 1.
            WriteIndex = WriteIndex != 0 ? 0 : 1;
        }

        public FragmentData ReadFragment()
        {
            if (_WasDisposed)
                return null;

            _CanRead[ReadIndex].WaitOne();
            int bytesRead = BufferSizes[ReadIndex];
            //Debug
            if (_LogListener != null)
            {
                var sb = new StringBuilder();
                byte[] data = Buffers[ReadIndex];
                for (int index = 0; index < bytesRead; index++)
                {
                    sb.Append(data[index]);
                }
                if (sb.Length == 0)
                    sb.Append("{}");
                _LogListener.WriteLine("read {0}", sb);
            }
            
            BufferSizes[ReadIndex] = 0;

            // The slot's own array goes into the FragmentData, and after ReleaseBuffer the writer
            // may copy new data into it; the data must be used before release.
            return new FragmentData(Buffers[ReadIndex], bytesRead, BuffersOriginal[ReadIndex], BufferSizesOriginal[ReadIndex], SectionTypes[ReadIndex]);
        }

        public void ReleaseBuffer()
        {
            // Frees the slot that was just read and moves to the other one; calling this without a
            // matching ReadFragment would skip a slot.
            _CanWrite[ReadIndex].Set();

            ReadIndex = ReadIndex != 0 ? 0 : 1;
        }

        public void AttachListener(IOutputListener logListener)
        {
            _LogListener = logListener;
        }

        public void Dispose()
        {
            _WasDisposed = true;
            for (int index = 0; index < 2; index++)
            {
                _CanRead[index].Set();
                _CanWrite[index].Set();
            }
        }
    }
}
