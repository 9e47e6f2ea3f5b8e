using System;
using System.ComponentModel;
using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.GuiTool
{
    /// <summary>
    /// Reads the agent's settings (the ConfigurationItems of its settings.sdf) through the
    /// service. The agent returns each value as text, decrypted where it stores it encrypted.
    /// </summary>
    public class SdfCommunicator
    {
        /// <summary>
        /// Ids of the agent's ConfigurationItems rows.
        /// </summary>
        public enum Options
        {
            AgentId = 0,
            AuthServiceUrl = 1,
            Login = 4,
            Password = 5,
            ProductInfo = 12,
            GuiErrorReportingServiceUrl = 29
        }

        private readonly IServiceManager _Service;

        public SdfCommunicator(IServiceManager service)
        {
            _Service = service;
        }

        /// <summary>
        /// The value text; a missing row gives an empty string. Throws InvalidOperationException
        /// with the service's message when the agent can't be asked.
        /// </summary>
        public object GetOption(int itemId)
        {
            ServiceQueryStringResult result = _Service.GetOption(itemId);
            if (!String.IsNullOrEmpty(result.Error))
                throw new InvalidOperationException(result.Error);

            return result.Value ?? String.Empty;
        }

        /// <summary>
        /// The value converted from its invariant text; an empty value gives default(T).
        /// </summary>
        public T GetOption<T>(int itemId)
        {
            string value = (string)GetOption(itemId);
            if (String.IsNullOrEmpty(value))
                return default(T);

            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }
}
