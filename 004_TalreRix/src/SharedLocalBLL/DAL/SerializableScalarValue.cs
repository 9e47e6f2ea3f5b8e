/*
 * Serializable service results carrying a single string value or a single boolean value.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
    public class ServiceQueryStringResult : ServiceQueryResult
	{
		public string Value;
    }

	[Serializable]
    public class ServiceQueryBoolResult : ServiceQueryResult
	{
		public bool Value;
    }
}
