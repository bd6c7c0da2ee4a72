/*
 * Generic COM class factory that builds a new comType for each request and hands back its
 * comInterface pointer; Win32Window wraps a raw window handle so it can be passed where Windows
 * Forms expects an owner window.
 */
using System;
using System.Runtime.InteropServices;

namespace Belveza.Ftp4Elo.Client.ComServer
{
    internal class UniversalClassFactory<comType, comInterface> : IClassFactory
    where comType : new()
    {
        private Guid m_appGuid = Guid.Empty;

        public UniversalClassFactory(Guid appGuid)
        {
            m_appGuid = appGuid;
        }

        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            // The accepted interface ID is the GUID given to the constructor, or the GUID of
            // comType when that is Guid.Empty.
            Guid defID = m_appGuid;
            if (m_appGuid == Guid.Empty)
            {
                defID = typeof(comType).GUID;
            }


            ppvObject = IntPtr.Zero;
            if (pUnkOuter != IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(-2147221232); // CLASS_E_NOAGGREGATION
            }

            if ((riid == defID) || (riid == new Guid("00000000-0000-0000-C000-000000000046"))) // com or generic interface?
            {
                // Each call creates a fresh comType instance, so no object is shared between
                // requests.
                ppvObject = Marshal.GetComInterfaceForObject(new comType(), typeof(comInterface));
            }
            else
            {
                Marshal.ThrowExceptionForHR(-2147467262); // E_NOINTERFACE
            }

            return 0; // S_OK
        }
        /// <summary>
        /// No lock count is kept; the call only reports success.
        /// </summary>
        public int LockServer(bool lockIt)
        {
            return 0;
        }
    }

    public class Win32Window : System.Windows.Forms.IWin32Window
    {
        private IntPtr m_handle = IntPtr.Zero;

        public Win32Window(IntPtr handle)
        {
            m_handle = handle;
        }
        #region IWin32Window Members

        public IntPtr Handle
        {
            get { return m_handle; }
        }

        #endregion
    }
}
