using Belveza.Ftp4Elo.Configuration;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using System;

namespace Belveza.Ftp4Elo.Client.ComServer
{
	/// <summary>
	/// Plain holder of keywording dialog settings with no validation, so each property keeps
	/// whatever a caller assigns.
	/// </summary>
	public class KeywordingDialogContext
	{
		string m_businessObjectName;
		/// <summary>
		/// Starts as IntPtr.Zero rather than null, so HWnd has a value even when never set.
		/// </summary>
		IntPtr? m_hWnd = IntPtr.Zero;
		/// <summary>
		/// Height and Width start null, unlike HWnd, meaning no size was given.
		/// </summary>
		int? m_height;
		ELOIXWrapper m_ixWrapper;
		string m_runAs;
		string m_windowClass;
		bool m_topMost;
		int? m_width;
		/// <summary>
		/// Holds either a name or an id as text; nothing here decides which.
		/// </summary>
		string m_importRuleNameOrId;

		/// <summary>
		/// The names and the ImportRule and ImportDir objects are separate fields and are never
		/// kept in step here.
		/// </summary>
		string m_importDirName;
		ImportRule m_importRule;
		ImportDir m_importDir;

		bool m_simulate;
		/// <summary>
		/// Used when ServerName is never set.
		/// </summary>
		string m_serverName = "localhost";
		/// <summary>
		/// Used when Port is never set; no range check.
		/// </summary>
		int m_port = 8040;

		public string BusinessObjectName
		{
			get
			{
				return m_businessObjectName;
			}
			set
			{
				m_businessObjectName = value;
			}
		}

		/// <summary>
		/// IntPtr of application's main window. the application's window is used as parent window for
		/// any dialog displayed.
		/// </summary>
		public IntPtr? HWnd
		{
			get
			{
				return m_hWnd;
			}
			set
			{
				m_hWnd = value;
			}
		}

		/// <summary>
		/// Height for UI control presentation (dialog / web page)
		/// </summary>
		public int? Height
		{
			get
			{
				return m_height;
			}
			set
			{
				m_height = value;
			}
		}

		public string ImportDirName 
		{
			get
			{
				return m_importDirName;
			}
			set
			{ 
				m_importDirName = value;
			}
		}

		public ImportDir ImportDir 
		{  
			get  
			{
				return m_importDir;
			}
			set
			{ 
				m_importDir = value;
			}
		}

		public ImportRule ImportRule
		{ 
			get
			{
				return m_importRule;
			}
			set
			{ 
				m_importRule = value;
			}
		}

		public string ImportRuleNameOrId 
		{
			get
			{
				return m_importRuleNameOrId;
			}
			set
			{ 
				m_importRuleNameOrId = value;
			}
		}

		/// <summary>
		/// Optional existing IXWrapper to use
		/// </summary>
		public ELOIXWrapper IXWrapper
		{
			get
			{
				return m_ixWrapper;
			}
			set
			{
				m_ixWrapper = value;
			}
		}

		/// <summary>
		/// Port of the server providing the configuration and receiving the uploaded files.
		/// </summary>
		public int Port
		{
			get
			{ 
				return m_port;
			}
			set
			{
				m_port = value;
			}
		}

		/// <summary>
		/// ELOIndexServer username for ELOIXWrapper.Connect
		/// </summary>
		public string RunAs
		{
			get
			{
				return m_runAs;
			}
			set
			{
				m_runAs = value;
			}
		}

		/// <summary>
		/// Name of the server providing the configuration and receiving the uploaded files.
		/// </summary>
		public string ServerName
		{
			get
			{ 
				return m_serverName;
			}
			set
			{
				m_serverName = value;
			}
		}

		/// <summary>
		/// Show the keywording dialog without uploading any files.
		/// </summary>
		public bool Simulate
		{
			get
			{
				return m_simulate;
			}
			set
			{
				m_simulate = value;
			}
		}

		/// <summary>
		/// Application's Window class name
		/// </summary>
		public string WindowClass
		{
			get
			{
				return m_windowClass;
			}
			set
			{
				m_windowClass = value;
			}
		}

		/// <summary>
		/// Application's window style forceing it to stay on top
		/// </summary>
		public bool TopMost
		{
			get
			{
				return m_topMost;
			}
			set
			{
				m_topMost = value;
			}
		}

		/// <summary>
		/// Width for UI control presentation (dialog / web page)
		/// </summary>
		public int? Width
		{
			get
			{
				return m_width;
			}
			set
			{
				m_width = value;
			}
		}
	}
}
