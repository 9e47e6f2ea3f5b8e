/*
 * Hashes a file in a storage folder by streaming it in 64 KB chunks through a calculator from
 * CheckSumCalculatorFactory, then returns the calculator's result.
 */
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.Utils
{
	public static class FileHashCalculator
	{
		/// <summary>
		/// Расчет hash файла, например: для sdf-базы перед удалением последней резервной копии
		/// </summary>
		public static byte[] Calc(string storagePath, string filename, IErrorManager errorManager)
		{
			var calc = CheckSumCalculatorFactory.GetCalculator();

			byte[] data = new byte[64 * 1024];
			string path = Path.Combine(storagePath, filename);
			using (BinaryReader reader = StreamCreator.GetBinaryReader(path))
			{
				while (true)
				{
					// Read can return fewer bytes than requested, so only bytesRead bytes are
					// passed on; a return of 0 marks end of file.
					int bytesRead = reader.Read(data, 0, data.Length);
					if (bytesRead == 0)
						break;
					calc.AddData(data, 0, bytesRead);
				}
			}
			byte[] hash = calc.GetResult();
			return hash;
		}
	}	
}
