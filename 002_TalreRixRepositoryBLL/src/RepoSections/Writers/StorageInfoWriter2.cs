/*
 * Writes one storage-info record into section 19. TransmitInfo stores the StorageInfo and sizes
 * the pass-phrase column to its hash. WriteServerInfo then writes the 20 values in column order
 * between StartWrite and EndWrite. If TransmitInfo has not run, WriteServerInfo throws.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    using TalreRix.RepositoryBLL;
    using TalreRix.RepositoryBLL.IO;
    using System;
    using System.IO;
    using TalreRix.RepositoryBLL.Interfaces;

    public class StorageInfoWriter2 : SectionWriter, IStorageInfoWriter
    {
        private StorageInfo Info;

        public StorageInfoWriter2(BinaryWriter writer, AutoGrowthSettings growthSettings, IErrorManager errorManager) :
            base(writer, false, growthSettings)
        {
            this._ErrorManager = errorManager;
        }

        protected override SectionFormat CreateSectionMetadata()
        {
            SectionFormat format = new SectionFormat(19);
            format.AddHeader("SI", 2, 20);
            format.AddMetadata(1, SectionDataType.String);
            format.AddMetadata(2, SectionDataType.String);
            format.AddMetadata(3, SectionDataType.String);
            format.AddMetadata(4, SectionDataType.String);
            // Column 5 receives the pass-phrase hash and is declared with length 0. TransmitInfo
            // replaces this entry when a hash is present.
            format.AddMetadata(5, SectionDataType.Binary, 0);
            format.AddMetadata(6, SectionDataType.String);
            format.AddMetadata(7, SectionDataType.String);
            format.AddMetadata(8, SectionDataType.String);
            format.AddMetadata(9, SectionDataType.Binary);
            format.AddMetadata(10, SectionDataType.String);
            format.AddMetadata(11, SectionDataType.TinyInt);
            format.AddMetadata(12, SectionDataType.TinyInt);
            format.AddMetadata(13, SectionDataType.TinyInt);
            format.AddMetadata(14, SectionDataType.TinyInt);
            format.AddMetadata(15, SectionDataType.TinyInt);
            format.AddMetadata(16, SectionDataType.TinyInt);
            format.AddMetadata(17, SectionDataType.TinyInt);
            format.AddMetadata(18, SectionDataType.Int);
            format.AddMetadata(19, SectionDataType.String);
            format.AddMetadata(20, SectionDataType.Binary);
            return format;
        }

        public void TransmitInfo(StorageInfo info, RevHeader revHeader)
        {
            if (info == null)
            {
                throw new NullReferenceException("info");
            }
            
            this.Info = info;

            // Finds the list position of column 5 so that its metadata entry can be replaced in
            // place, keeping the column order intact.
            int index = -1;
            foreach (var meta in this._SectionFormat.ListMetadata)
            {
                if (meta.ID == 5)
                {
                    index = this._SectionFormat.ListMetadata.IndexOf(meta);
                    break;
                }
            }
            if (info.PassPhraseHash != null)
            {
                // The replacement declares the Binary length as the hash length cast to byte.
                this._SectionFormat.ListMetadata[index] = new SectionMetadataValue(5, (byte)SectionDataType.Binary, (byte)info.PassPhraseHash.Length);
            }
        }

        public void WriteServerInfo()
        {
            if (this.Info == null)
            {
                throw new NullReferenceException("Info");
            }

            this.StartWrite();

            this.InitSection(19);

            // Values follow columns 1 to 20. A null hash becomes an empty array to match the
            // length-0 column. ChainNodes is cast to byte, a null PreviousFileName becomes an
            // empty string, and SingleRevisionInFile is written as 1 or 0.
            this.WriteRecord(Info.Instance, Info.Database, Info.DBMSEdition, Info.DBMSVersion
                    , Info.PassPhraseHash != null ? Info.PassPhraseHash : new byte[0], Info.ComputerName, Info.OSVersion, Info.NetVersion
                    , (byte)Info.ChainNodes, Info.CryptoOption.CryptoProvider, Info.CryptoOption.CryptoProviderType, Info.CryptoOption.CryptoAlgorithmID, Info.CryptoOption.HashAlgorithmID, Info.CryptoOption.Padding
                    , Info.CryptoOption.CipherMode, Info.CryptoOption.ModeBits, Info.CryptoOption.RC2EffectiveKeyLength, Info.CryptoOption.KeyGenMode
                    , Info.PreviousFileName ?? string.Empty, Info.SingleRevisionInFile ? (byte)1 : (byte)0
            );
            


            this.EndWrite();
        }
    }
}
