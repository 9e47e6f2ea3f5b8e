// Stand-in for the vendor's error-reporting service (ErrorReportingService.asmx): keeps each report
// it gets as a file in the reports folder.
using System;
using System.IO;
using System.Xml.Serialization;
using TalreRix.ErrorReporter;

namespace CloudServices
{
	public class ErrorReportingService
	{
		private readonly string _Folder;
		private int _Count;

		public ErrorReportingService(string folder)
		{
			_Folder = Directory.CreateDirectory(folder).FullName;
		}

		public void SendReport(ErrorMessage message)
		{
			string name = String.Format("{0:yyyyMMdd-HHmmss}-{1}.xml", DateTime.UtcNow, System.Threading.Interlocked.Increment(ref _Count));
			using (var stream = File.Create(Path.Combine(_Folder, name)))
				new XmlSerializer(typeof(ErrorMessage)).Serialize(stream, message);
		}
	}
}
