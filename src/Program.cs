using System;
using Belveza.Ftp4Elo.Client.ComServer;

namespace Belveza.Ftp4Elo.Client
{
	static class Program
	{
		/// <summary>
		/// Starts the COM local server, or registers or unregisters it.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Calls to the class object registered here arrive through this STA thread's message
			// loop.
			ComServerCommandLineHandler.HandleMain(args, typeof(FormBackground));
		}
	}
}
