namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
	/// <summary>
	/// Wrapper for an ELO Indexserver: its address and the account to log on with.
	/// </summary>
	public class ELOIXWrapper
	{
		public string Url { get; set; }

		public string UserName { get; set; }

		public string Password { get; set; }

		/// <summary>
		/// User that the session acts for
		/// </summary>
		public string RunAs { get; set; }

		public string ClientName { get; set; }
	}
}
