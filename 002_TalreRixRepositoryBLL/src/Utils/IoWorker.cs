using System;
using System.Linq;
using System.IO;

namespace TalreRix.RepositoryBLL.Utils
{
	public static class IoWorker
	{
		public static string CorrectFileName(string fileName)
		{
			char[] invalidChars = Path.GetInvalidFileNameChars();
			foreach (char c in invalidChars)
			{
				if (fileName.IndexOf(c) >= 0)
				{
					// Each invalid character becomes its code between underscores, e.g. ':' (58)
					// becomes "_58_".
					fileName = fileName.Replace(new string(c, 1), String.Format("_{0}_", (byte)c));
				}
			}
			return fileName;
		}

		public static string CorrectPath(string path)
		{
			foreach (char c in Path.GetInvalidPathChars())
			{
				if (path.IndexOf(c) >= 0)
				{
					path = path.Replace(new string(c, 1), String.Format("_{0}_", (byte)c));
				}
			}

			return path;
		}

		/// <summary>
		/// Получает корректное имя для файла
		/// </summary>
		/// <param name="replaceInvalidSymbol">Символ, котоыми заменит некорректные элементы в строке</param>
		public static string CorrectFileName(string fileName, string replaceInvalidSymbol)
		{
			char[] invalidChars = Path.GetInvalidFileNameChars();
			foreach (char c in invalidChars)
			{
				if (fileName.IndexOf(c) >= 0)
				{
					fileName = fileName.Replace(new string(c, 1), replaceInvalidSymbol);
				}
			}
			return fileName;
		}

		/// <summary>
		/// If folder exists - do nothing otherwise create it
		/// </summary>
		/// <returns>Empty - folder created or already exists. Filled - error occured</returns>
		public static string CreateFolderIfNotExists(string folder, bool allowNetwork)
		{
			string error = CanCreateFolder(folder, allowNetwork);
			if (!string.IsNullOrEmpty(error))
				return error;

			error = ProcessFolder(folder, () =>
			{
				if (!Directory.Exists(folder))
					Directory.CreateDirectory(folder);
				return string.Empty;
			}
			);

			return error;
		}

		/// <returns>Empty - folder can be created. Filled - error occured</returns>
		public static string CanCreateFolder(string folder, bool allowNetwork)
		{

			//Assume that access to the volume is properly configured.
			//Therefore, the application only has to determine whether the volume is ready
			//to participate in the file system.
            try
            {
				if (string.IsNullOrEmpty(folder))
					return "Path is empty.";

				//Prevent UNC paths.
				if (!allowNetwork && folder.StartsWith("\\"))
				{
					return string.Format("В данном случае нельзя использовать сетевой путь {0}", folder);
				}

				//Parse the path to obtain the volume.
				if (!IsValidFolderPath(folder))
				{
					return string.Format("Имя {0} содержит некорректные символы.", folder);
				}

				// Only local paths have their root matched, case-insensitively, against the
				// logical drives.
				if (!folder.StartsWith("\\"))
				{// можно не выполнять эту проверку для сетевых путей
					string root = Path.GetPathRoot(folder);
					string[] drives = Environment.GetLogicalDrives();
					bool isDriveValid = false;
					foreach (string drive in drives)
					{
						if (string.Compare(drive, root, true) == 0)
						{
							isDriveValid = true;
							break;
						}
					}
					if (!isDriveValid)
					{
						return string.Format("Диск {0} не зарегистрирован в системе", root);
					}
				}

				return "";
            }
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		public static string DeleteFolder(string folder, bool recursive)
		{
			string result = ProcessFolder(folder,
				() =>
				{
					if (!Directory.Exists(folder))
						return string.Empty;

					Directory.Delete(folder, recursive);
					return string.Empty;
				}
			);
			return result;
		}

		public static string DeleteFile(string fileName)
		{
			string result = ProcessFile(fileName,
				() =>
				{
					if (!File.Exists(fileName))
						return string.Empty;

					File.Delete(fileName);
					return string.Empty;
				}
			);
			return result;
		}

		private delegate string StringVoidDel();

		private static string ProcessFile(string fileName, StringVoidDel del)
		{
			string error;

			string shortFileName = string.Empty;
			try
			{
				if (!string.IsNullOrEmpty(fileName))
				{
					shortFileName = Path.GetFileName(fileName);
				}
				error = del();
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}

			// далее мы добавляем имя файла к ошибкам из-за совместимости сообщений об ошибках
			// if no error place have happened then nothing need be
			if (!string.IsNullOrEmpty(error) && 
				!string.IsNullOrEmpty(shortFileName) && 
				!error.Contains(shortFileName))	// this will be if error occured with create file
			{
				// The path is prefixed only if the message does not already name the file.
				error = string.Format("{0}: {1}", fileName, error);
			}

			return error;
		}

		private static string ProcessFolder(string folder, StringVoidDel del)
		{
			string error;
			try
			{
				error = del();
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}

			if (!string.IsNullOrEmpty(error) &&
				!string.IsNullOrEmpty(folder) &&
				!error.Contains(folder))	// this will be if error occured with create file
			{
				error = string.Format("{0}: {1}", folder, error);
			}

			return error;
		}
		
		public static bool IsValidFolderPath(string folderName)
		{
			if (string.IsNullOrEmpty(folderName))
				return false;

			if (folderName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return false;

			return true;
		}

		public static bool CanWriteToFolder(string folder)
		{
			if (folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return false;

			// папки может не существовать - как минимум на 1 уровне вверх, может 
			// не существовать
			while (true)
			{
				if (string.IsNullOrEmpty(folder))
					return false;

				if (Directory.Exists(folder))
					break;

				folder = Path.GetDirectoryName(folder);
			}

			string testFile;
			// создаем уникальный файл
			do
			{
				// Retries until the random name is unused so no existing file is overwritten.
				testFile = Path.Combine(folder, Path.GetRandomFileName());
			}
			while (File.Exists(testFile));

			// пробуем записать данные в папку
			try
			{
				// Any failure to write or delete the test file means the folder is not writable.
				File.WriteAllText(testFile, "1");
				File.Delete(testFile);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public static bool FileExists(string filename)
		{
			try
			{
				return File.Exists(filename);
			}
			catch
			{
				return false;
			}
		}
		
		public static string CombinePath(string dir, string filename)
		{
			// если это имя сервера или папки 
			if (string.IsNullOrEmpty(dir) == true)
				return filename;
			else if (dir.IndexOf('\\') >= 0)
				return Path.Combine(dir, filename);
			else
				return Path.Combine(dir + "\\", filename);
		}

	}
}
