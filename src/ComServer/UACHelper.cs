using System.Security.Principal;

namespace Belveza.Ftp4Elo.Client.ComServer
{
	/// <summary>
	/// User account control helper.
	/// </summary>
	public static class UACHelper
	{
		/// <summary>
		/// Whether the process runs elevated, in the Administrator role.
		/// </summary>
		public static bool IsProcessElevated
		{
			get
			{
				using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
				{
					// Under UAC a non-elevated administrator gets false.
					return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
				}
			}
		}
	}
}
