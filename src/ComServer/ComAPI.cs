/*
 * Declares the ole32 entry points and constants that a COM local server needs to set process
 * security and register its class factory. Each enum holds only the one value used, backed by uint
 * to match the native parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace Belveza.Ftp4Elo.Client.ComServer
{
	/// <summary>
	/// COM runtime functions (ole32) for a COM local server.
	/// </summary>
	internal static class ComAPI
	{
		public enum CLSCTX : uint
		{
			CLSCTX_LOCAL_SERVER = 0x4
		}

		public enum REGCLS : uint
		{
			REGCLS_MULTIPLEUSE = 1
		}

		public enum HRESULT : uint
		{
			S_OK = 0
		}

		[DllImport("ole32.dll")]
		public static extern UInt32 CoInitializeSecurity(IntPtr pSecDesc, int cAuthSvc, IntPtr asAuthSvc, IntPtr pReserved1,
			uint dwAuthnLevel, uint dwImpLevel, IntPtr pAuthList, uint dwCapabilities, IntPtr pReserved3);

		[DllImport("ole32.dll")]
		public static extern UInt32 CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk,
			uint dwClsContext, REGCLS flags, out int lpdwRegister);
	}
}
