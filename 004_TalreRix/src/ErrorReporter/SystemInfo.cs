using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace TalreRix.ErrorReporter.BLL
{
	/// <summary>
	/// Describes the operating system for error reports.
	/// </summary>
	public static class OSVersionInfo
	{
		public static string FullDescription
		{
			get { return String.Format("{0} ({1}-bit)", Environment.OSVersion.VersionString, Environment.Is64BitOperatingSystem ? 64 : 32); }
		}
	}

	/// <summary>
	/// Lists the .NET Framework versions installed, as the NDP registry key records them.
	/// </summary>
	public static class NETVersionChecker
	{
		public static string InstalledVersions
		{
			get
			{
				List<string> versions = new List<string>();
				try
				{
					using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
					{
						if (ndp != null)
							foreach (string name in ndp.GetSubKeyNames())
								if (name.StartsWith("v"))
									versions.Add(name);
					}
				}
				catch (Exception)
				{
				}
				if (versions.Count == 0)
					versions.Add(Environment.Version.ToString());
				return String.Join(", ", versions.ToArray());
			}
		}
	}
}
