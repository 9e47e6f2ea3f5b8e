/*
 * Serializable results of service queries. The base class carries an error text and a fail reason.
 * Derived classes add an XML payload with a version, version and interface numbers, or a typed
 * Value.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class XmlServiceQueryResult : ServiceQueryResult
    {
        public int Version;
        public string Xml;
    }

    [Serializable]
    public class VersionQueryResult : ServiceQueryResult
    {
        public string Version;
        public int BackwardInterfaceVersion;
        public int InterfaceVersion;
    }

	[Serializable]
	public class ServiceQueryResult
	{
		public string Error;
		public ServiceFailReason FailReason;
    }

    [Serializable]
    public class ServiceQueryResult<T> : ServiceQueryResult
    {
        public T Value;
    }

}
