// Stand-in for a COM client and for the COM runtime's start of the local server: the server runs in this
// process, as LocalServer32 would start it; once its message loop idles, the client gets the class factory
// through CoGetClassObject, creates the IApplication, prints Version, runs RunCommand on its argument,
// prints the result and calls Quit.
using System;
using System.Runtime.InteropServices;
using Belveza.Ftp4Elo.Client;
using Belveza.Ftp4Elo.Client.ComServer;

namespace ComClient
{
	static class Program
	{
		[DllImport("ole32.dll")]
		static extern int CoGetClassObject(ref Guid clsid, uint context, IntPtr serverInfo, ref Guid iid, out IntPtr classObject);

		[STAThread]
		static void Main(string[] args)
		{
			System.Windows.Forms.Application.Idle += (sender, e) => RunClient(args[0]);
			ComServerCommandLineHandler.HandleMain(new string[0], typeof(FormBackground));
		}

		static bool m_started;

		static void RunClient(string command)
		{
			if (m_started)
			{
				return;
			}
			m_started = true;
			Guid classId = typeof(Application).GUID, iidClassFactory = typeof(IClassFactory).GUID;
			Marshal.ThrowExceptionForHR(CoGetClassObject(ref classId, 4, IntPtr.Zero, ref iidClassFactory, out IntPtr factory));
			((IClassFactory)Marshal.GetObjectForIUnknown(factory)).CreateInstance(IntPtr.Zero, ref classId, out IntPtr instance);
			IApplication application = (IApplication)Marshal.GetObjectForIUnknown(instance);
			Console.WriteLine("Version " + application.Version);
			Console.WriteLine("RunCommand: " + application.RunCommand(command));
			application.Quit();
		}
	}
}
