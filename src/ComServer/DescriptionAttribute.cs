using System;

namespace Belveza.Ftp4Elo.Client.ComServer
{
	/// <summary>
	/// Description attribute for COM server.
	/// </summary>
	public class DescriptionAttribute:Attribute
	{
		/// <summary>
		/// Stored as given; a null description is kept and returned unchanged by Value.
		/// </summary>
		string m_desc;
		
		/// <summary>
		/// constructor for attribute used to register COM classes in windows registry
		/// </summary>
		/// <param name="desc"></param>
		public DescriptionAttribute(string desc)
		{
			m_desc=desc;
		}

		/// <summary>
		/// Value of description attribute
		/// </summary>
		public string Value
		{
			get
			{
				return m_desc;
			}
		}

	}
}
