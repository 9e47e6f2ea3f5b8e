/*
 * Static helpers that read strings, numbers, booleans, dates and Guids either from the text of an
 * element found by XPath or from a named attribute. Overloads without a default throw when the
 * value is missing or fails to parse. Overloads with a default fall back to it when the element or
 * attribute is missing. The typed readers are built on the string readers, so their handling of
 * missing and empty values follows those.
 */
using System;
using System.Xml;

namespace TalreRix.SharedLocalBLL.Workers
{
	public static class XmlWorker
	{
		/// <summary>
		/// Returns the inner text of the first node matching xpath; when nothing matches it throws
		/// NullReferenceException whose message names the xpath and the node's XML.
		/// </summary>
		public static string GetXmlString(XmlNode node, string xpath)
		{
			XmlNode xmlNode = node != null ? node.SelectSingleNode(xpath) : null;
			if (xmlNode == null)
			{
				throw new NullReferenceException(
					string.Format("xpath {0} for node {1}", xpath, node.InnerXml));
			}
			return xmlNode.InnerText;
		}

		/// <summary>
		/// A null node, no match, or a matching element with empty text all return defaultValue.
		/// </summary>
		public static string GetXmlString(XmlNode node, string xpath, string defaultValue)
		{
			if (node == null) return defaultValue;
			XmlNode xmlNode = node.SelectSingleNode(xpath);
			if (xmlNode == null || string.IsNullOrEmpty(xmlNode.InnerText)) return defaultValue;
			return xmlNode.InnerText;
		}

		public static bool GetXmlBool(XmlNode node, string xpath, bool defaultValue)
		{
			// The default goes in as "True" or "False", so a missing value parses back to
			// defaultValue below.
			string value = GetXmlString(node, xpath, defaultValue.ToString());
			// Besides true and false in any letter case, the digits 0 and 1 are accepted; e.g. "1"
			// gives true, while "yes" gives defaultValue.
			if (value == "0" || value == "1")
			{
				return value == "1";
			}
			bool result;
			if (!bool.TryParse(value, out result))
			{
				return defaultValue;
			}
			return result;
		}

		public static DateTime GetXmlDateTime(XmlNode node, string xpath, IFormatProvider format, DateTime defaultValue)
		{
			// The fallback is defaultValue written with the same provider, so a missing value
			// comes back through Parse; that text uses the general pattern, so parts it leaves
			// out, such as milliseconds, are lost.
			string s = GetXmlString(node, xpath, defaultValue.ToString(format));
			DateTime result;
			try
			{
				result = DateTime.Parse(s, format);
			}
			catch
			{
				// Text that will not parse returns defaultValue itself, with nothing lost.
				return defaultValue;
			}
			return result;
		}

		/// <summary>
		/// Strict form: a missing element throws from GetXmlString, and non-integer or out-of-range
		/// text makes int.Parse throw.
		/// </summary>
		public static int GetXmlInt(XmlNode node, string xpath)
		{
			string s = GetXmlString(node, xpath);
			return int.Parse(s);
		}

		/// <summary>
		/// node is used directly, so it must not be null; a missing element or text that TryParse
		/// rejects, e.g. "12a" or "3000000000", returns defaultValue.
		/// </summary>
		public static int GetXmlInt(XmlNode node, string xpath, int defaultValue)
		{
			var xmlNode = node.SelectSingleNode(xpath);
			if (xmlNode == null) return defaultValue;
			int result;
			return int.TryParse(xmlNode.InnerText, out result) ? result : defaultValue;
		}

		/// <summary>
		/// Same rules as the int version with a default, over the 64-bit range.
		/// </summary>
		public static long GetXmlLong(XmlNode node, string xpath, long defaultValue)
		{
			var xmlNode = node.SelectSingleNode(xpath);
			if (xmlNode == null) return defaultValue;
			long result;
			return long.TryParse(xmlNode.InnerText, out result) ? result : defaultValue;
		}

		/// <summary>
		/// Reads from node.Attributes, which must be non-null, as it is on an element; a missing
		/// attribute or non-integer value returns defaultValue.
		/// </summary>
		public static int GetAttributeInt(XmlNode node, string attributeName, int defaultValue)
		{
			var xmlNode = node.Attributes[attributeName];
			if (xmlNode == null) return defaultValue;
			int result;
			return int.TryParse(xmlNode.Value, out result) ? result : defaultValue;
		}

		/// <summary>
		/// A missing attribute throws ArgumentNullException, with the attribute name and node XML
		/// carried as its parameter name.
		/// </summary>
		public static string GetAttributeString(XmlNode node, string attributeName)
		{
			var xmlNode = node.Attributes[attributeName];

			if (xmlNode == null)
			{
				throw new ArgumentNullException(
					string.Format("Attribute {0} for node {1}", attributeName, node.InnerXml));
			}
			return xmlNode.Value;
		}

		/// <summary>
		/// The value is returned as it is, so an attribute that is present but empty yields an
		/// empty string, not defaultValue.
		/// </summary>
		public static string GetAttributeString(XmlNode node, string attributeName, string defaultValue)
		{
			var xmlNode = node.Attributes[attributeName];
			return xmlNode == null ? defaultValue : xmlNode.Value;
		}

		/// <summary>
		/// Strict form built on GetAttributeString: a missing attribute or non-numeric text throws.
		/// </summary>
		public static int GetAttributeInt(XmlNode node, string attributeName)
		{
			string value = GetAttributeString(node, attributeName);
			return int.Parse(value);
		}

		/// <summary>
		/// Same as GetAttributeInt without a default, for long values.
		/// </summary>
		public static long GetAttributeLong(XmlNode node, string attributeName)
		{
			string value = GetAttributeString(node, attributeName);
			return long.Parse(value);
		}

		public static long GetAttributeLong(XmlNode node, string attributeName, long defaultValue)
		{
			// Asking for string.Empty makes a missing and an empty attribute both take
			// defaultValue; any other text must parse as a long or long.Parse throws.
			string value = GetAttributeString(node, attributeName, string.Empty);

			return string.IsNullOrEmpty(value)
				? defaultValue
				: long.Parse(value);
		}

		public static Guid GetAttributeGuid(XmlNode node, string attributeName)
		{
			// Text that is not a valid Guid makes the Guid constructor throw FormatException.
			var value = GetAttributeString(node, attributeName);
			return new Guid(value);
		}

		public static Guid GetAttributeGuid(XmlNode node, string attributeName, Guid defaultValue)
		{
			// A missing or empty attribute gives defaultValue; any other text must be a valid
			// Guid.
			var value = GetAttributeString(node, attributeName, String.Empty);

			return String.IsNullOrEmpty(value)
				? defaultValue
				: new Guid(value);
		}

		/// <summary>
		/// Tries Boolean.TryParse, then the integers 0 and 1; e.g. "TRUE" gives true and "0" gives
		/// false, while "2", "on", a missing attribute or an empty one give defaultValue.
		/// </summary>
		public static bool GetAttributeBool(XmlNode node, string attributeName, bool defaultValue)
		{
			var value = GetAttributeString(node, attributeName, String.Empty);

			if (String.IsNullOrEmpty(value))
			{
				return defaultValue;
			}

			bool b;
			if (Boolean.TryParse(value, out b))
			{
				return b;
			}

			int i;
			if (Int32.TryParse(value, out i))
			{
				if (i == 0) return false;
				if (i == 1) return true;
			}

			return defaultValue;
		}

		/// <summary>
		/// The element must exist and hold Guid text, or GetXmlString or the Guid constructor
		/// throws.
		/// </summary>
		public static Guid GetXmlGuid(XmlNode node, string xpath)
		{
			var value = GetXmlString(node, xpath);
			return new Guid(value);
		}
	}
}
