// Stand-in for the vendor's SOAP services: reads a SOAP 1.1 document/literal request and writes
// the answer with the same XML mapping the product's proxies (TalreRix.dll) use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace CloudServices
{
	/// <summary>
	/// Finds the proxy method of a SOAPAction, reads its parameters into objects, calls the
	/// handler's method of the same name and serializes what it returns.
	/// </summary>
	public class Soap
	{
		private const string EnvelopeNs = "http://schemas.xmlsoap.org/soap/envelope/";
		/// <summary>
		/// The session key of the request this thread answers (Guid.Empty without an AuthHeader).
		/// </summary>
		[ThreadStatic]
		public static Guid SessionKey;

		private readonly Dictionary<string, KeyValuePair<MethodInfo, object>> _Actions = new Dictionary<string, KeyValuePair<MethodInfo, object>>();

		/// <summary>
		/// The handler serves each method of the proxy type that it has under the same name.
		/// </summary>
		public void Serve(Type proxyType, object handler)
		{
			foreach (MethodInfo method in proxyType.GetMethods())
			{
				var attribute = (SoapDocumentMethodAttribute)Attribute.GetCustomAttribute(method, typeof(SoapDocumentMethodAttribute));
				if (attribute != null && handler.GetType().GetMethod(method.Name) != null)
					_Actions[attribute.Action] = new KeyValuePair<MethodInfo, object>(method, handler);
			}
		}

		/// <summary>
		/// Answers one request; the session key of its AuthHeader, if any, goes to the handler.
		/// </summary>
		public string Handle(string soapAction, Stream body)
		{
			KeyValuePair<MethodInfo, object> action;
			if (!_Actions.TryGetValue(soapAction.Trim('"'), out action))
				throw new InvalidOperationException("Unknown SOAPAction " + soapAction);
			MethodInfo proxy = action.Key;
			var attribute = (SoapDocumentMethodAttribute)Attribute.GetCustomAttribute(proxy, typeof(SoapDocumentMethodAttribute));
			var document = new XmlDocument();
			document.Load(body);
			XmlElement key = document.GetElementsByTagName("SessionKey", "*").OfType<XmlElement>().FirstOrDefault();
			XmlElement call = document.GetElementsByTagName("Body", EnvelopeNs).OfType<XmlElement>().Single().ChildNodes.OfType<XmlElement>().Single();

			ParameterInfo[] parameters = proxy.GetParameters();
			var members = parameters.Select(p => new XmlReflectionMember { MemberName = p.Name, MemberType = p.ParameterType, XmlAttributes = new XmlAttributes(p) }).ToArray();
			var request = XmlSerializer.FromMappings(new[] { new XmlReflectionImporter().ImportMembersMapping(proxy.Name, attribute.RequestNamespace, members, true) })[0];
			var args = (object[])request.Deserialize(new XmlNodeReader(call));

			object handler = action.Value;
			MethodInfo target = handler.GetType().GetMethod(proxy.Name);
			object result;
			SessionKey = key != null ? new Guid(key.InnerText) : Guid.Empty;
			try
			{
				result = target.Invoke(handler, args);
			}
			catch (TargetInvocationException ex)
			{
				throw new InvalidOperationException(ex.InnerException.Message, ex.InnerException);
			}

			var resultMembers = proxy.ReturnType == typeof(void) ? new XmlReflectionMember[0] : new[] { new XmlReflectionMember { MemberName = proxy.Name + "Result", MemberType = proxy.ReturnType, XmlAttributes = new XmlAttributes(proxy.ReturnTypeCustomAttributes) } };
			var response = XmlSerializer.FromMappings(new[] { new XmlReflectionImporter().ImportMembersMapping(proxy.Name + "Response", attribute.ResponseNamespace, resultMembers, true) })[0];
			return Envelope(writer => response.Serialize(writer, proxy.ReturnType == typeof(void) ? new object[0] : new[] { result }));
		}

		private static string Envelope(Action<XmlWriter> body)
		{
			var text = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement("soap", "Envelope", EnvelopeNs);
				writer.WriteStartElement("soap", "Body", EnvelopeNs);
				body(writer);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + text;
		}

		public static string Fault(string message)
		{
			return Envelope(writer =>
			{
				writer.WriteStartElement("soap", "Fault", EnvelopeNs);
				writer.WriteElementString("faultcode", "soap:Server");
				writer.WriteElementString("faultstring", message);
				writer.WriteEndElement();
			});
		}
	}
}
