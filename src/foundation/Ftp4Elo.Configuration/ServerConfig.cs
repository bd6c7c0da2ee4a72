using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
	/// <summary>
	/// Configuration of the Ftp4Elo server (ServerConfig.xml).
	/// </summary>
	public class ServerConfig
	{
		internal static ServerConfig m_current;

		/// <summary>
		/// The current configuration: the one last loaded by a ZipConfigStore made current.
		/// </summary>
		public static ServerConfig GetInstance()
		{
			return m_current;
		}

		public HttpServer HttpServer { get; set; }

		[XmlArrayItem(typeof(Repository))]
		public RepositoryCollection Repositories { get; set; }

		public ImportDirCollection ImportDirectories { get; set; }
	}

	/// <summary>
	/// The server's HTTP upload account.
	/// </summary>
	public class HttpServer
	{
		[XmlAttribute]
		public string UserName { get; set; }

		[XmlAttribute]
		public string Password { get; set; }
	}

	public abstract class RepositoryBase
	{
		[XmlAttribute]
		public string ID { get; set; }
	}

	/// <summary>
	/// An ELO repository, reached through its Indexserver.
	/// </summary>
	public class Repository : RepositoryBase
	{
		[XmlAttribute]
		public string IndexServerUrl { get; set; }

		[XmlAttribute]
		public string UserName { get; set; }

		[XmlAttribute]
		public string Password { get; set; }

		/// <summary>
		/// Wrapper for the repository's Indexserver, carrying its settings; this client does not connect it.
		/// </summary>
		public Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapper GetIXWrapper(bool connect, string runAs, string clientName)
		{
			return new Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapper
			{
				Url = IndexServerUrl,
				UserName = UserName,
				Password = Password,
				RunAs = runAs,
				ClientName = clientName
			};
		}
	}

	public class RepositoryCollection : List<RepositoryBase>
	{
		public RepositoryBase GetById(string id)
		{
			return Find(repository => repository.ID == id);
		}
	}

	/// <summary>
	/// A server import directory, the target of uploads, with the actions that import its files.
	/// </summary>
	public class ImportDir
	{
		[XmlAttribute]
		public string AliasName { get; set; }

		[XmlAttribute]
		public string RepositoryID { get; set; }

		[XmlArrayItem(typeof(XMLImportAction))]
		public List<ImportAction> Actions { get; set; }
	}

	public class ImportDirCollection : List<ImportDir>
	{
		public ImportDir GetByAliasName(string aliasName)
		{
			return Find(importDir => importDir.AliasName == aliasName);
		}
	}

	public abstract class ImportAction
	{
	}

	/// <summary>
	/// Imports XML meta documents with the rules of an import rules file.
	/// </summary>
	public class XMLImportAction : ImportAction
	{
		[XmlAttribute]
		public string ImportRulesFile { get; set; }
	}
}
