using Microsoft.Win32;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Belveza.Ftp4Elo.Client.ComServer
{
	/// <summary>
	/// Helper class for ActiveX/COM server registration
	/// </summary>
	public class ActiveXComHelper<comType, comInterface> where comType : new()
	{
		/// <summary>
		/// Cookie from CoRegisterClassObject. Static fields are per closed generic type, so each
		/// comType/comInterface pair keeps its own.
		/// </summary>
		private static int _cookie;

		/// <summary>
		/// Initialize security for the COM server
		/// </summary>
		public void InitComSecurity()
		{
			InitComSecurity(Guid.Empty);
		}

		/// <summary>
		/// Initialize security for the COM server
		/// makes the COM server scriptable and enables the Object.SetAccess function for changing the user at runtime
		/// </summary>
		/// <param name="classId">Class ID of the COM server in case it can not be detected</param>
		public void InitComSecurity(Guid classId)
		{
			// Runs on the thread that later runs the message loop, so it must be called before
			// Application.Run.
			UInt32 rc;
			// COM accepts process-wide security settings only once per process, and before any
			// marshaling, so this comes ahead of the class registration. A cAuthSvc of -1 lets COM
			// choose the authentication services.
			rc = ComAPI.CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero,
				6u, // RPC_C_AUTHN_LEVEL_PKT_PRIVACY
				2u, // RPC_C_IMP_LEVEL_IDENTIFY
				IntPtr.Zero,
				0x3002u, // EOAC_SECURE_REFS | EOAC_DISABLE_AAA | EOAC_NO_CUSTOM_MARSHAL
				IntPtr.Zero);

			Guid id = classId;
			// An empty ID falls back to the Guid attribute of Application, not of comType.
			if (id == Guid.Empty)
			{
				id = typeof(Application).GUID;
			}

			UniversalClassFactory<comType, comInterface> factory = new UniversalClassFactory<comType, comInterface>(id);
			// LOCAL_SERVER serves out-of-process clients only. MULTIPLEUSE lets this one running
			// process serve every client's CreateInstance.
			rc = ComAPI.CoRegisterClassObject(ref id, factory, (uint) ComAPI.CLSCTX.CLSCTX_LOCAL_SERVER, ComAPI.REGCLS.REGCLS_MULTIPLEUSE, out _cookie);
			if (rc != (uint)ComAPI.HRESULT.S_OK)
			{
				throw new ApplicationException("CoRegisterClassObject failed" + rc.ToString("X"));
			}
		}

		/// <summary>
		/// Fills only the arguments left empty, from Application's attributes, so values from the
		/// caller always win.
		/// </summary>
		private void ensureProgAndClsId(ref string progId, ref Guid clsId)
		{
			foreach (Attribute attr in typeof(Application).GetCustomAttributes(true))
			{
				if (attr is GuidAttribute)
				{
					// take the class ID of the server type
					if (clsId.Equals(Guid.Empty))
					{
						clsId = new Guid(((GuidAttribute)attr).Value);
					}
				}
				else if (attr is ProgIdAttribute)
				{
					if (string.IsNullOrEmpty(progId))
					{
						// take the program ID of the server type
						progId = ((ProgIdAttribute)attr).Value;
					}
				}
			}
		}

		/// <summary>
		/// Check the registry whether a COM server with the given properties is registered
		/// </summary>
		/// <param name="clsId"></param>
		/// <returns></returns>
		public bool IsCOMServerRegistered(string progId, Guid clsId)
		{
			bool result = false;

			ensureProgAndClsId(ref progId, ref clsId);

			// ClassesRoot merges the per-user and machine-wide class keys, so a /currentuser
			// registration is found here too. A missing key gives false.
			using (RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(progId + @"\Clsid"))
			{
				if (key != null)
				{
					string curClsId = (string)key.GetValue("");
					
					if (!string.IsNullOrEmpty(curClsId))
					{
						Guid curClsIdAsGuid;

						// RegisterServer stores the ID in braces, which TryParse accepts. A value
						// that does not parse counts as not registered.
						if (Guid.TryParse(curClsId, out curClsIdAsGuid))
						{
							if (curClsIdAsGuid.CompareTo(clsId) == 0)
							{
								result = true;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Perform a COM server registration
		/// </summary>
		public void RegisterServer()
		{
			RegisterServer(false);
		}

		/// <summary>
		/// Perform a scriptable COM server registration
		/// </summary>
		/// <param name="useCurrentUser">Register the COM server for the current user rather than for the entire machine</param>
		public void RegisterServer(bool useCurrentUser)
		{
			RegisterServer(useCurrentUser,null,Guid.Empty);
		}

		/// <summary>
		/// Perform a scriptable COM server registration
		/// </summary>
		/// <param name="useCurrentUser">Register the COM server for the current user rather than for the entire machine</param>
		/// <param name="progId">A program ID to refer to the COM server</param>
		/// <param name="clsId">Class ID to identify the COM server within windows.</param>
		public void RegisterServer(bool useCurrentUser, string progId, Guid clsId)
		{
			string assemblyLocation = Assembly.GetEntryAssembly().Location;
			Guid serverClsId = Guid.Empty;
			string progID = string.Empty;
			// Read from comType, not Application. Indexing [0] throws if comType has no such
			// attribute.
			string desc =  ((DescriptionAttribute)typeof(comType).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Value;

			// The per-user key is opened writable and closed at the end. ClassesRoot is a shared
			// root and is left open.
			RegistryKey classesRoot = useCurrentUser ? Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes", true) : Registry.ClassesRoot;

			foreach (Attribute attr in typeof(Application).GetCustomAttributes(true))
			{
				if (attr is GuidAttribute)
				{
					// take the class ID of the server type
					serverClsId = new Guid(((GuidAttribute)attr).Value);
				}
				else if (attr is ProgIdAttribute)
				{
					// take the program ID of the server type
					progID = ((ProgIdAttribute)attr).Value;
				}

			}

			// Explicit arguments override the attribute values found above.
			if (!string.IsNullOrEmpty(progId))
			{
				progID = progId;
			}
			// LocalServer32 gets "/classid" appended so a COM-started server registers this ID
			// rather than the attribute one. Example: client.exe /classid
			// "1b4e28ba-2fa1-11d2-883f-0016d3cca427", with Guid.ToString giving no braces.
			if (clsId != Guid.Empty)
			{
				serverClsId = clsId;
				// pass the class ID to the server on start
				assemblyLocation += string.Format(" /classid \"{0}\"", clsId.ToString());
			}

			using (RegistryKey progId_key = classesRoot.CreateSubKey(progID),
					 clsid_key = progId_key.CreateSubKey("Clsid"))
			{
				progId_key.SetValue("", desc);
				// IsCOMServerRegistered compares against this value.
				clsid_key.SetValue("", "{" + serverClsId.ToString() + "}");
			}

			using (RegistryKey clsidKey = classesRoot.CreateSubKey(@"CLSID\{" + serverClsId.ToString() + "}"),
								 localServer32Key = clsidKey.CreateSubKey("LocalServer32"),
								 progIdKey = clsidKey.CreateSubKey("ProgID"))
			{
				clsidKey.SetValue("", desc);
				clsidKey.SetValue("AppID", "{" + serverClsId.ToString() +"}");
				localServer32Key.SetValue("", assemblyLocation);
				progIdKey.SetValue("", progID);
			}

			if (useCurrentUser) classesRoot.Close();

		}

		/// <summary>
		/// Perform a COM server unregistration
		/// </summary>
		public void UnregisterServer()
		{
			UnregisterServer(false);
		}

		/// <summary>
		/// Perform a scriptable COM server unregistration
		/// </summary>
		/// <param name="useCurrentUser">Unregister the COM server for the current user rather than for the entire machine</param>
		public void UnregisterServer(bool useCurrentUser)
		{
			UnregisterServer(useCurrentUser, null, Guid.Empty);
		}

		/// <summary>
		/// Perform a scriptable COM server unregistration
		/// </summary>
		/// <param name="useCurrentUser">Unregister the COM server for the current user rather than for the entire machine</param>
		/// <param name="progId">The program ID of the COM server to unregister</param>
		/// <param name="clsId">The class ID of the COM server to unregister</param>
		public void UnregisterServer(bool useCurrentUser, string progId, Guid clsId)
		{
			// The IDs are resolved as in RegisterServer, so unregistering with the same arguments
			// removes the same keys.
			RegistryKey classesRoot = useCurrentUser ? Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes", true) : Registry.ClassesRoot;
			
			Guid serverClsId = Guid.Empty;
			string progID = string.Empty;

			foreach (Attribute attr in typeof(Application).GetCustomAttributes(true))
			{
				if (attr is GuidAttribute)
				{
					// take the class ID of the server type
					serverClsId = new Guid(((GuidAttribute)attr).Value);
				}
				else if (attr is ProgIdAttribute)
				{
					// take the program ID of the server type
					progID = ((ProgIdAttribute)attr).Value;
				}

			}

			if (!string.IsNullOrEmpty(progId))
			{
				progID = progId;
			}
			if (clsId != Guid.Empty)
			{
				serverClsId = clsId;
			}

			// DeleteSubKeyTree throws on a missing key. Swallowing that makes removing an absent
			// registration a no-op.
			if (!serverClsId.Equals(Guid.Empty))
			{
				try
				{ 
					classesRoot.DeleteSubKeyTree(@"CLSID\{" + serverClsId.ToString() + "}");
				}
				catch (Exception) { }
			}

			// Deletes the whole ProgID tree, including its Clsid subkey.
			if (!string.IsNullOrEmpty(progID))
			{
				try
				{
					classesRoot.DeleteSubKeyTree(progID);
				}
				catch (Exception) { }
			}

			if (useCurrentUser) classesRoot.Close();
		}
	}
}
