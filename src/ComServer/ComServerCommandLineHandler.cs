using System;

namespace Belveza.Ftp4Elo.Client.ComServer
{
	public class ComServerCommandLineHandler
	{
		static ActiveXComHelper<Application, IApplication> m_comHelper=new ActiveXComHelper<Application,IApplication>();
		static Guid m_activeClassID=Guid.Empty;

		/// <summary>
		/// The COM class ID used within the server binary.
		/// </summary>
		public static Guid ActiveClassID 
		{ 
			get
			{
				return m_activeClassID;
			}
		}

		/// <summary>
		/// Handle command line for COM server binary file
		/// </summary>
		/// <param name="args"></param>
		/// <param name="formType"></param>
		public static void HandleMain(string[] args, Type formType)
		{
			bool doRegister = false;
			bool doUnregister = false;
			bool? doCurrentUser = null;
			Guid classId=Guid.Empty;

			string progId = null;

			// Unknown arguments are ignored. /classid needs a valid GUID, or new Guid throws.
			// /register wins over /unregister.
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "/currentuser":
						doCurrentUser = true;
						break;
					case "/classid":
						classId=new Guid(args[++i]);
						break;
					case "/progid":
						progId=args[++i];
						break;
					case "/r":
					case "/register":
						doRegister = true;
						break;
					case "/u":
					case "/unregister":
						doUnregister = true;
						break;
				}
			}

			m_activeClassID = classId;

			if (doRegister)
			{
				// = create the COM class registry key
				m_comHelper.RegisterServer(doCurrentUser.HasValue && doCurrentUser.Value, progId, classId);
			}
			else if (doUnregister)
			{
				m_comHelper.UnregisterServer(doCurrentUser.HasValue && doCurrentUser.Value, progId, classId);
			}
			else
			{ 
				bool removeCOMComponentOnExit=false;
				
				bool isAdmin = UACHelper.IsProcessElevated;
				// Without /currentuser, a non-elevated process registers per user and an elevated
				// one machine-wide.
				if (!doCurrentUser.HasValue) doCurrentUser = !isAdmin;

				// A missing registration is added so COM can reach this running instance.
				if (!m_comHelper.IsCOMServerRegistered(progId,classId))
				{
					// remove the newly registered COM class on exit
					// to use only the desktop exe from command line
					removeCOMComponentOnExit = true;
					
					// = create the COM class registry key beforehand
					m_comHelper.RegisterServer(doCurrentUser.Value, progId, classId);
				}

				// finally register the class factory of the application
				m_comHelper.InitComSecurity(classId);

				// = Start the server object
				System.Windows.Forms.Application.Run((System.Windows.Forms.Form)Activator.CreateInstance(formType));

				// Only a temporary per-user registration is removed. A machine-wide one stays.
				if ((removeCOMComponentOnExit) && (doCurrentUser.Value))
				{
					m_comHelper.UnregisterServer(doCurrentUser.Value, progId, classId);
				}
			}
		}
	}
}
