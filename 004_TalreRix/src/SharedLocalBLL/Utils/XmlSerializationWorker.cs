/*
 * Converts objects to and from XML text with XmlSerializer, building a new serializer for the type
 * on every call. ObjectToXml is static and writes null as an empty string. The two readers turn
 * null or empty input into default(T) with no error, and they differ only in how they report
 * failure. GetServiceQueryResultFromXml sends the exception, tagged with the input XML, to the
 * IErrorManager given to the constructor and returns a failed result. ObjectFromXml returns
 * default(T) and puts the exception's type and message in its out parameter.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL.Utils
{
    public class XmlSerializationWorker
    {
        private readonly IErrorManager _ErrorManager;

        public static string ObjectToXml<T>(T value)
        {
            if (value == null)
                return string.Empty;
            var serializer = new XmlSerializer(typeof(T));
            // StringWriter reports UTF-16, so the XML declaration names utf-16 whatever encoding
            // the text is later stored in.
            var sb = new StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, value);
            }
            return sb.ToString();
        }

        public XmlSerializationWorker(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        public ServiceQueryResult<T> GetServiceQueryResultFromXml<T>(string xmlValue)
        {
            // Empty input is returned with Value set to default(T), not as an Exception failure.
            if (string.IsNullOrEmpty(xmlValue))
                return new ServiceQueryResult<T> { Value = default(T) };
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = new StringReader(xmlValue))
                {
                    var value = (T)serializer.Deserialize(reader);
                    return new ServiceQueryResult<T> { Value = value };
                }
            }
            catch (Exception exc)
            {
                exc.Data.Add("xmlValue", xmlValue);
                _ErrorManager.AddError(exc);
                return new ServiceQueryResult<T>
                           {
                               FailReason = ServiceFailReason.Exception,
                               Error = exc.Message
                           };
            }
        }

        public T ObjectFromXml<T>(string xmlValue, out string error)
        {
            error = String.Empty;
            if (String.IsNullOrEmpty(xmlValue))
                return default(T);
            try
            {
                var serializer = new XmlSerializer(typeof (T));
                using (var reader = new StringReader(xmlValue))
                {
                    var value = (T) serializer.Deserialize(reader);
                    return value;
                }
            }
            catch (Exception exc)
            {
                error = string.Format("{0}: {1}", exc.GetType(), exc.Message);
                return default(T);
            }
        }
    }
}
