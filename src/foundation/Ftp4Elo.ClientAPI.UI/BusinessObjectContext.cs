using System;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;

namespace Belveza.Ftp4Elo.ClientAPI.UI
{
	/// <summary>
	/// What the keywording of a business object works with.
	/// </summary>
	public class BusinessObjectContext : IDisposable
	{
		public ELOIXWrapper IXWrapper { get; set; }

		public BusinessObject Object { get; set; }

		public BusinessObjectMapping Mapping { get; set; }

		public ImportRule ImportRule { get; set; }

		public ImportAction ImportAction { get; set; }

		/// <summary>
		/// The context owns none of its members: the caller keeps the IXWrapper.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
