using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace TalreRix.ErrorReporter
{
	/// <summary>
	/// Client of the error-reporting web service (ErrorReportingService.asmx): posts one report per
	/// call, over SOAP, to the URL it is given.
	/// </summary>
	[WebServiceBinding(Name = "ErrorReportingServiceSoap", Namespace = ErrorReportSender.ServiceNamespace)]
	public class ErrorReportSender : SoapHttpClientProtocol
	{
		public const string ServiceNamespace = "http://tempuri.org/";

		public ErrorReportSender(string url)
		{
			this.Url = url;
		}

		[SoapDocumentMethod(ServiceNamespace + "SendReport", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void SendReport(ErrorMessage message)
		{
			// While the process ends (Mono then aborts the background threads, whose handlers
			// report the abort) no request can complete any more.
			if (Environment.HasShutdownStarted)
				return;
			this.Invoke("SendReport", new object[] { message });
		}
	}
}
