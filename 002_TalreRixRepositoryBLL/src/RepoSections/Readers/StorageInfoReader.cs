/*
 * Reads storage information from section 19 of the sectioned record format, over a fixed range of
 * 8192 bytes at offset 0. ReadInfo saves the stream position, initializes the reader over that
 * range, selects the section and reads one record. It maps the record's numbered fields to a
 * StorageInfo, with crypto options taken from fields 10 to 18, and then restores the saved
 * position. Fields 19 and 20 are read only when the section's format version is above 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class StorageInfoReader : SectionDataReader, IStorageInfoReader
    {
        #region Constructors and Destructors

        public StorageInfoReader(BinaryReader reader, IErrorManager errorManager)
            : base(reader, 19, 2, errorManager)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Overrides the header mark used by the base reader with "SI".
        /// </summary>
        protected override string HeaderMark
        {
            get
            {
                return "SI";
            }
        }

        #endregion

        #region Public Methods and Operators

        public StorageInfo ReadInfo()
        {
            // Restored at the end of a successful read; the early null return below leaves it
            // unrestored.
            var curPos = _Reader.BaseStream.Position;

            // да, устанавливаем фиксировано.
            // это требование спецификации - StorageInfo должно быть расположено в самом  начале файла
            Initialize(0, 8192L);

            var success = SetSectionAsCurrent(19);
            // A file without section 19 yields null rather than an exception.
            if (!success) return null;

            _Reader.BaseStream.Position = StartPosition + _SectionFormat.Header.StartPosition;

            var record = ReadRecord();
            var instance = (string)record[1];
            var database = (string)record[2];
            var dbmsEdition = (string)record[3];
            var dbmsVersionStr = (string)record[4];
            var passPhrase = (byte[])record[5];
            var computerName = (string)record[6];
            var osVersion = (string)record[7];
            var netVersion = (string)record[8];
            var chainNodes = (byte)record[9];

            Version dbmsVersion;
            // An empty or unparsable version string becomes an empty Version, so StorageInfo
            // stores "0.0" instead of failing; "15.0.2000" parses normally.
            if (string.IsNullOrEmpty(dbmsVersionStr))
            {
                dbmsVersion = new Version();
            }
            else
            {
                try
                {
                    dbmsVersion = new Version(dbmsVersionStr);
                }
                catch
                {
                    dbmsVersion = new Version();
                }
            }

            var cryptoOption = ReadCryptoOptions(record);
            var res = new StorageInfo(instance, database, dbmsEdition, dbmsVersion,
                cryptoOption, passPhrase, computerName, osVersion, netVersion,
                (ChainNode)chainNodes);

            // Version 1 sections have no fields 19 and 20, so PreviousFileName stays null and
            // SingleRevisionInFile stays false.
            if (this.CurrentSection.Header.FormatVersion > 1)
            {
                res.PreviousFileName = (string)record[19];
                res.SingleRevisionInFile = (byte)record[20] == 1;
            }

            _Reader.BaseStream.Position = curPos;
            return res;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Field types are fixed: a string provider, seven uint sizes and an int iteration count;
        /// any other boxed type throws InvalidCastException.
        /// </summary>
        private CryptoOptions ReadCryptoOptions(Dictionary<byte, object> record)
        {
            string provider = (string)record[10];
            uint cryptoBlockSize = (uint)record[11];
            uint keySize = (uint)record[12];
            uint iVSize = (uint)record[13];
            uint macKeySize = (uint)record[14];
            uint macSize = (uint)record[15];
            uint minPadAddition = (uint)record[16];
            uint blockSizeForFragment = (uint)record[17];
            int keyIterations = (int)record[18];

            CheckReaderPos();
            return new CryptoOptions(provider, cryptoBlockSize,
                keySize, iVSize, macKeySize,
                macSize, minPadAddition, blockSizeForFragment, keyIterations);
        }

        /// <summary>
        /// Throws when reading has gone past EndPosition; the message gives the bounds and the
        /// position in hexadecimal.
        /// </summary>
        private void CheckReaderPos()
        {
            if (_Reader.BaseStream.Position > this.EndPosition)
            {
                throw new EndOfStreamException(string.Format("bounds=({0:X},{1:X}), pos={2:X}",
                    this.StartPosition, this.SectionLength, _Reader.BaseStream.Position));
            }
        }

        #endregion
    }
}
