using System.IO;

namespace TalreRix.RepositoryBLL.RepoSections
{
	public struct SectionStartMarker
	{
		/// <summary>
		/// The marker is 3 bytes: a 2-byte name and a 1-byte version.
		/// </summary>
		public const int LengthInBytes = 3;		// 2 bytes for Name + 1 byte for FormatVersion
		
		/// <summary> Имя секции. </summary>
		/// <remarks> Состоит из двух символов ASCII кода. </remarks>
		public byte[] Name;

		/// <summary> Версия формата секции. </summary>
		public byte FormatVersion;

		public SectionStartMarker(byte[] name, byte version)
		{			
			Name = name;
			FormatVersion = version;
		}

		/// <summary>
		/// Name is null here. WriteTo or WriteHeader would fail on this value, so the markerless
		/// writers never write it.
		/// </summary>
		public static SectionStartMarker Empty
		{
			get
			{
				return new SectionStartMarker();
			}
		}

		/// <summary>
		/// Считывает заголовок секции с заданным <see cref="BinaryReader"/>.
		/// </summary>
		public static SectionStartMarker ReadFrom(BinaryReader binaryReader)
		{
			return new SectionStartMarker
			{
				Name = binaryReader.ReadBytes(2),
				FormatVersion = binaryReader.ReadByte()
			};
		}

		/// <summary>
		/// Записывает заголовок секции в заданный <see cref="BinaryWriter"/>.
		/// </summary>
		public void WriteTo(BinaryWriter binaryWriter)
		{
			binaryWriter.Write(Name);
			binaryWriter.Write(FormatVersion);
		}
	}
}
