using System;
using System.Diagnostics;

namespace TalreRix.AgentBLL
{
    /// <summary>
    /// Builds and runs netsh commands. On Windows major version 6 and later it uses advfirewall
    /// rules; below that it uses the legacy port-opening commands.
    /// </summary>
    public class FirewallAdapter
    {
        private class NetshHelper
        {
            public static readonly NetshHelper Inst = new NetshHelper();
            public readonly bool IsVistaOrHigher;
            private NetshHelper()
            {
                IsVistaOrHigher = System.Environment.OSVersion.Version.Major >= 6;
            }
            public string CmdAddException(string ruleName, string program, int localPort)
            {
                var cmd = IsVistaOrHigher
                ? string.Format("advfirewall firewall add rule name=\"{0}\" dir=in action=allow program=\"{1}\" localport={2} protocol=tcp interfacetype=any", ruleName, program, localPort)
                : string.Format("firewall add portopening protocol=tcp port={0} name=\"{1}\" profile=all", localPort, ruleName);
                return cmd;
            }
            public string CmdModifyException(string ruleName, int localPort)
            {
                var cmd = IsVistaOrHigher
                ? string.Format("advfirewall firewall set rule name=\"{0}\" new localport={1} ", ruleName, localPort)
                : string.Format("firewall set portopening protocol=tcp port={0} name=\"{1}\" profile=all", localPort, ruleName);
                return cmd;
            }
            public string CmdDeleteException(string ruleName, int localPort)
            {
                var cmd = IsVistaOrHigher
                ? string.Format("advfirewall firewall delete rule name=\"{0}\"", ruleName)
                : string.Format("firewall delete portopening protocol=tcp port={0} profile=all", localPort);
                return cmd;
            }
        }
        private static FirewallAdapter _Inst;
        private FirewallAdapter()
        {

        }

        public static FirewallAdapter Inst
        {
            get
            {
                // Lazy creation is not locked, so two threads could each build an instance; the
                // class has no state, so either one works.
                if (_Inst == null)
                    _Inst = new FirewallAdapter();
                return _Inst;
            }
        }

        /// <summary>
        /// Выполняет указанную команду и возвращает сообщение об ошибке.
        /// Сообщение об ошибке возвращается из StdErr, если ошибка была найдена, или из StdOut, если StdErr=="" и (код завершения netsh != 0).
        /// Если ошибок не найдено, то возвращается String.Empty.
        /// </summary>
        protected string ExecCmd(string cmd)
        {
            try
            {
                Process netshProcess = new Process();
                netshProcess.StartInfo = new ProcessStartInfo();

                //Use the 'netsh.exe' executable.
                netshProcess.StartInfo.FileName = "netsh.exe";

                //Pass the netsh arguments.
                netshProcess.StartInfo.Arguments = cmd;

                // No need to show a window...
                netshProcess.StartInfo.CreateNoWindow = true;

                // Do not use system shell to start...
                netshProcess.StartInfo.UseShellExecute = false;

                // Redirect standard output.
                netshProcess.StartInfo.RedirectStandardOutput = true;

                // Redirect standard error - error output...
                netshProcess.StartInfo.RedirectStandardError = true;

                netshProcess.Start();

                // Stdout is read to the end before WaitForExit, since waiting first could block
                // while netsh fills its output pipe.
                var stdout = netshProcess.StandardOutput.ReadToEnd();
                netshProcess.WaitForExit();

                // Stderr is read only after exit, so a large error output could block netsh before
                // it finishes.
                var stderr = netshProcess.StandardError.ReadToEnd();
                var rc = netshProcess.ExitCode;

                // close the Process after Execution
                netshProcess.Close();

                //Если есть сообщение об ошибке, то возвращаем его.
                if (!String.IsNullOrEmpty(stderr))
                    return stderr;
                if (rc != 0)
                {
                    if (!String.IsNullOrEmpty(stdout))
                        return stdout;
                    return String.Format("netsh firewall failed, Error code: {0}.", rc);
                }
                return String.Empty;
            }
            catch (Exception ex)
            {
                // A failure to start netsh is reported as an error message, like a netsh error,
                // not thrown.
                return ex.Message;
            }
        }

        /// <summary>
        /// Добавляет исключение в брандмауэр.
        /// </summary>
        /// <param name="ruleName">Имя/описание исключения.</param>
        /// <param name="program">Программа, к которой применяется исключение.</param>
        /// <param name="localPort">Номер локального порта, к которому применяется исключение.</param>
        /// <returns>Сообщение об ошибке, выполняющегося в командной строке.</returns>
        public string AddException(string ruleName, string program, int localPort)
        {
            var cmd = NetshHelper.Inst.CmdAddException(ruleName, program, localPort);

            return ExecCmd(cmd);
        }

        /// <summary>
        /// Изменяет порт в исключении брандмауэра.
        /// </summary>
        /// <param name="ruleName">Имя/описание исключения.</param>
        /// <param name="newLocalPort">Новый номер локального порта, к которому применяется исключение.</param>
        /// <param name="oldLocalPort">
        /// Старый номер локального порта, к которому применяется исключение
        /// (для описания способа для httpfw).
        /// </param>
        /// <returns>Сообщение об ошибке, выполняющегося в командной строке.</returns>
        public string ModifyException(string ruleName, int newLocalPort, int oldLocalPort)
        {
            string cmd=null;
            // The legacy firewall cannot change a port in place, so it deletes the old opening and
            // adds a new one. If the delete fails, the add is skipped and the delete error is
            // returned.
            if (NetshHelper.Inst.IsVistaOrHigher)
            {
                cmd = NetshHelper.Inst.CmdModifyException(ruleName, newLocalPort);
                return ExecCmd(cmd);
            }
            
            //Удаляем
            cmd = NetshHelper.Inst.CmdDeleteException(ruleName, oldLocalPort);
            var message = ExecCmd(cmd);
            if (!String.IsNullOrEmpty(message))
                return message;
            //Добавляем
            cmd = NetshHelper.Inst.CmdAddException(ruleName, String.Empty, newLocalPort);
            return ExecCmd(cmd);
        }

        /// <summary>
        /// Удаляет исключение в брандмауэре.
        /// </summary>
        /// <param name="ruleName">Имя/описание исключения.</param>
        /// <param name="localPort">Номер локального порта, к которому применяется исключение</param>
        /// <returns>Сообщение об ошибке, выполняющегося в командной строке.</returns>
        public string DeleteException(string ruleName, int localPort)
        {
            string cmd = NetshHelper.Inst.CmdDeleteException(ruleName, localPort);
            return ExecCmd(cmd);
        }
    }
}
