/*
 * Holds a banner's id, severity, template text and an XML parameter string. The static helpers
 * each build such a string as an XML document with one empty root element, whose attributes carry
 * the values passed in.
 */
using System;


namespace TalreRix.SharedLocalBLL.DAL
{

	[Serializable]
	public class BannerMessage
	{
		public BannerId Id;
		public string TemplateMessage;
		public string XmlParameters;
		public BannerSeverity Severity;

		/// <summary>
		/// Attributes are written in the order percents, threshold, thresholdNonStrict, not in
		/// parameter order. Example: (85, 80, 90) gives &lt;?xml version="1.0"
		/// encoding="utf-16"?&gt;&lt;root percents="85" threshold="90" thresholdNonStrict="80"
		/// /&gt;. The encoding reads utf-16 because a StringWriter reports UTF-16.
		/// </summary>
		public static string GetXmlParametersForDiskOverdraft(int percents, int thresholdNonStrict, int threshold)
		{
			var stringBuilder = new System.Text.StringBuilder();
			using (var stringWriter = new System.IO.StringWriter(stringBuilder))
			{
				using (var xmlWriter = new System.Xml.XmlTextWriter(stringWriter))
				{
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("root");
					xmlWriter.WriteAttributeString("percents", percents.ToString());
					xmlWriter.WriteAttributeString("threshold", threshold.ToString());
					xmlWriter.WriteAttributeString("thresholdNonStrict", thresholdNonStrict.ToString());
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
				}
			}

			// The builder is read only after both using blocks end, because disposing the writers
			// flushes everything into it.
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Example: 7 gives a root element with days="7".
		/// </summary>
		public static string GetXmlParametersForSubscriptionEnds(int daysRemaining)
		{
			var stringBuilder = new System.Text.StringBuilder();
			using (var stringWriter = new System.IO.StringWriter(stringBuilder))
			{
				using (var xmlWriter = new System.Xml.XmlTextWriter(stringWriter))
				{
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("root");
					xmlWriter.WriteAttributeString("days", daysRemaining.ToString());
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
				}
			}

			return stringBuilder.ToString();
		}


		public static string GetXmlParametersForVersionApplicability(bool canBeDismissed, string url)
		{
			var stringBuilder = new System.Text.StringBuilder();
			using (var stringWriter = new System.IO.StringWriter(stringBuilder))
			{
				using (var xmlWriter = new System.Xml.XmlTextWriter(stringWriter))
				{
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("root");
					// The flag is written as "1" or "0" rather than True or False.
					xmlWriter.WriteAttributeString("canBeDismissed", canBeDismissed ? "1" : "0");
					xmlWriter.WriteAttributeString("url", url);
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
				}
			}

			return stringBuilder.ToString();
		}


	}


}
