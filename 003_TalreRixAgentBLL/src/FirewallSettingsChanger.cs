/*
 * Compares the agent's old and new connection settings and brings the inbound firewall exception
 * for the agent program into line with them. ApplyChanges first asks GetFirewallAction which of
 * four actions applies: none, delete, add, or move to another port. It then runs that action
 * through the FirewallAdapter singleton. Any netsh error text that comes back is only logged
 * through the injected error manager and never thrown. The one exception raised here is for an
 * action value outside the enum.
 */
using System.IO;
using System.Reflection;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL
{
    public class FirewallSettingsChanger
    {
        private readonly IErrorManager _ErrorManager;

        public FirewallSettingsChanger(IErrorManager errorManager)
        {
            this._ErrorManager = errorManager;
        }

        public void ApplyChanges(AgentConfig config, SharedLocalBLL.DAL.AgentConfigSettings newSettings)
        {
            //Первое, что нужно понять - нужно ли что-то менять в настройках брандмауэра, и что именно.
            FirewallAction action = GetFirewallAction(config, newSettings);
            //Если ничего менять не нужно, то выходим.
            ChangeFirewallException(action, config.Port, newSettings.Port);

        }
        /// <summary>
        /// The exception is wanted only when remote connections are allowed and
        /// NeedAddExceptionToFirewall is set. Example: old (OnlyLocalConnection=true, Need=true)
        /// gives false, new (false, true) gives true, so the result is Add.
        /// </summary>
        private FirewallAction GetFirewallAction(AgentConfig config, SharedLocalBLL.DAL.AgentConfigSettings newSettings)
        {
            bool AddException = !config.OnlyLocalConnection && config.NeedAddExceptionToFirewall;//добавлено ли в передификсы
            bool NewAddException = !newSettings.OnlyLocalConnection && newSettings.NeedAddExceptionToFirewall;

            // A change in whether the exception is wanted beats a port change. Going from wanted
            // on 8080 to not wanted on 9090 gives Delete, and that delete is done with the old
            // port.
            if (AddException != NewAddException)
            {
                if (NewAddException)
                    return FirewallAction.Add;
                return FirewallAction.Delete;
            }
            //То есть, в обоих случаях AddException==NewAddException
            if (AddException)//оба добавлено
                if (config.Port != newSettings.Port)
                    return FirewallAction.Modify;
                else
                    return FirewallAction.No;

            // Reached when neither the old nor the new settings want the exception, whatever the
            // ports are.
            return FirewallAction.No;
        }

        /// <summary>
        /// The rule name is the application name. The program path is TALRERIXAgent.exe in the
        /// folder of the executing assembly, and only Add passes it on.
        /// </summary>
        private void ChangeFirewallException(FirewallAction action, int oldPort, int newPort)
        {
            string message = null;
            var ruleName = AppInfo.Name;
            string process;
            process = Assembly.GetExecutingAssembly().Location;
            process = Path.GetDirectoryName(process);
            process = Path.Combine(process, "TALRERIXAgent.exe");

            switch (action)
            {
                case FirewallAction.No:
                    {
                        return;
                    }
                case FirewallAction.Delete:
                    {
                        // The old port is passed because the pre-Vista netsh delete command
                        // identifies the port opening by port, not by name.
                        message = FirewallAdapter.Inst.DeleteException(ruleName, oldPort);
                        if (!string.IsNullOrEmpty(message))
                            _ErrorManager.Log("netsh firewall error: {0}", message);
                        break;
                    }
                case FirewallAction.Add:
                    {
                        // Opens the new port, the one from the incoming settings.
                        message = FirewallAdapter.Inst.AddException(ruleName, process, newPort);
                        if (!string.IsNullOrEmpty(message))
                            _ErrorManager.Log("netsh firewall error: {0}", message);
                        break;
                    }
                case FirewallAction.Modify:
                    {
                        // Both ports are needed: on pre-Vista systems the adapter deletes at
                        // oldPort and re-adds at newPort, and it stops after the delete if that
                        // step reports an error.
                        message = FirewallAdapter.Inst.ModifyException(ruleName, newPort, oldPort);
                        if (!string.IsNullOrEmpty(message))
                            _ErrorManager.Log("netsh firewall error: {0}", message);
                        break;
                    }
                default:
                    {
                        // For an int-backed enum GetHashCode returns the underlying number, so the
                        // message carries the raw value of the unknown action.
                        throw new System.NotImplementedException(action.GetHashCode().ToString());
                    }
            }

        }

        private enum FirewallAction
        {
            /// <summary>
            /// Никаких действий не нужно.
            /// </summary>
            No = 0,
            Delete = 1,
            Add = 2,
            Modify = 3,
        }
    }
}
