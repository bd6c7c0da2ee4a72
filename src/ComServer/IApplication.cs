/*
 * COM-visible contract: a client can quit, run a command string and read a version.
 */
using System;
using System.Runtime.InteropServices;

namespace Belveza.Ftp4Elo.Client.ComServer
{
    [Guid("AEF57DEB-A1BC-47A7-B351-B8400C0C8533")]
    [ComVisible(true)]
    public interface IApplication
    {
        void Quit();
        bool RunCommand(string cmd);

        string Version { get; }
    }
}
