/*
 * Managed view of the standard COM IClassFactory; PreserveSig makes each method return its HRESULT
 * as an int rather than throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace Belveza.Ftp4Elo.Client.ComServer
{
    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }
}
