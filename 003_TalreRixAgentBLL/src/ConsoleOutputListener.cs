/*
 * Sends listener output straight to the console, handing format strings and arguments on to
 * Console.WriteLine unchanged.
 */
using System;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL
{
	public class ConsoleOutputListener: IOutputListener
	{
		public void WriteLine(string text)
		{
			Console.WriteLine(text);
		}

		public void WriteLine(string format, params object[] args)
		{
			Console.WriteLine(format, args);
		}
	}
}
