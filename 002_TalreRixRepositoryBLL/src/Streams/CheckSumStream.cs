/*
 * A write-only sink that accumulates a checksum and a total length over every fragment written to
 * it. When it is given an error listener, it also logs each fragment's section, hash and length.
 * With a HashSetKeeper, it also looks the hash up among that section's known fragments. Fragments
 * that are not found are appended to a missing-data file, and their hash, length and offset go to
 * a companion text file. GetCheckSum returns the calculator's result and logs it.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.Streams
{
    public class CheckSumStream : IWritableStream
    {
        private ICheckSumCalculator _Calculator;
        private IErrorListener _ErrorListener;

        private BinaryWriter _MissingDataWriter;
        private StreamWriter _MissingHashesWriter;

        protected readonly HashCalculator _HashCalculator;
        private readonly HashSetKeeper _HashList;

        private readonly string MissingDataFilename;
        private readonly string MissingHashesFilename;

        public long DataLength { get; private set; }

        public CheckSumStream(IErrorListener errorListener, HashSetKeeper hashList, string missingDataFilename, string missingHashesFilename):
            this()
        {
            _HashList = hashList;
            MissingDataFilename = missingDataFilename;
            MissingHashesFilename = missingHashesFilename;
            _ErrorListener = errorListener;
            _HashCalculator = new HashCalculator();
        }

        /// <summary>
        /// With only this constructor there is no error listener, so the stream just computes the
        /// checksum and the length.
        /// </summary>
        public CheckSumStream()
        {
            _Calculator = CheckSumCalculatorFactory.GetCalculator();
        }

        public void WriteFragment(FragmentData dataSet)
        {
            // The checksum and length are updated for every fragment, whether or not diagnostics
            // are enabled.
            DataLength += dataSet.Length;
            _Calculator.AddData(dataSet.Data, 0, dataSet.Length);

            if (_ErrorListener != null)
            {
                try
                {
                    byte[] hash = _HashCalculator.ComputeHash(dataSet.Data, 0, dataSet.Length);
                    string message = string.Format("section={0}, hash={1}, len={2}", dataSet.BlockType, hash.BytesToString(), dataSet.Length);
                    _ErrorListener.Log(message);

                    if (_HashList != null)
                    {
                        // The section index is BlockType's numeric value minus one, so a BlockType
                        // with value 1 looks up index 0.
                        int sectionIndex = Convert.ToInt32(dataSet.BlockType) - 1;
                        int id = _HashList.GetFragmentID2(sectionIndex, hash);
                        // A negative id means the hash is not among the known fragments of that
                        // section.
                        if (id < 0)
                        {
                            WriteMissingData(dataSet.Data, dataSet.Length, hash);
                        }
                    }

                }
                catch (Exception exc)
                {
                    // Failures in the diagnostic steps are logged and not rethrown, so they never
                    // stop checksum accumulation.
                    _ErrorListener.Log(ErrorManager.PrepareErrorText(exc, string.Empty));
                }
            }
        }

        private void WriteMissingData(byte[] data, int count, byte[] hash)
        {
            // Both files are opened on the first missing fragment. If either file name is empty,
            // nothing is written, and the check is repeated for every later missing fragment.
            if (_MissingDataWriter == null)
            {
                if (string.IsNullOrEmpty(MissingDataFilename) || string.IsNullOrEmpty(MissingHashesFilename))
                    return;
                _MissingDataWriter = StreamCreator.GetBinaryWriter(MissingDataFilename);
                _MissingHashesWriter = new StreamWriter(StreamCreator.GetCreatingStream(MissingHashesFilename));
            }
            // The offset is taken before the bytes are written, so it marks where this fragment
            // starts in the data file; a first 100-byte fragment is at 0 and the next at 100.
            _MissingHashesWriter.WriteLine("hash={0}, len={1}, offset={2}", hash.BytesToString(), count, _MissingDataWriter.BaseStream.Position);
            _MissingDataWriter.Write(data, 0, count);
        }

        public void Dispose()
        {
            MemoryWorker.Dispose(ref _MissingDataWriter);
            MemoryWorker.Dispose(ref _MissingHashesWriter);
        }

        public byte[] GetCheckSum()
        {
            byte[] result = _Calculator.GetResult();
            if (_ErrorListener != null)
                _ErrorListener.Log(string.Format("Original SQL Server Backup checksum: {0}", result.BytesToString()));
            return result;
        }
    }
}
