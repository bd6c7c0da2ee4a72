/*
 * Reads a config zip from bytes, deserializing ServerConfig.xml into ServerConfig and every other
 * .xml entry into an ImportRules file, then optionally publishing the config for
 * ServerConfig.GetInstance. GetImportRule searches the loaded files in zip entry order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
	/// <summary>
	/// Configuration read from the server's config.zip: ServerConfig.xml and the import rules files.
	/// </summary>
	public class ZipConfigStore
	{
		List<ImportRules> m_importRulesFiles = new List<ImportRules>();

		public ZipConfigStore(byte[] zipData, bool makeCurrent)
		{
			using (ZipArchive zip = new ZipArchive(new MemoryStream(zipData)))
			{
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					if (!entry.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					using (Stream stream = entry.Open())
					{
						// Entry.Name is the name without folders, so a ServerConfig.xml in any
						// folder matches here, compared case-sensitively.
						if (entry.Name == "ServerConfig.xml")
						{
							ServerConfig = (ServerConfig)new XmlSerializer(typeof(ServerConfig)).Deserialize(stream);
							continue;
						}
						ImportRules importRules = (ImportRules)new XmlSerializer(typeof(ImportRules)).Deserialize(stream);
						importRules.FileName = entry.FullName;
						// The Parent links are XmlIgnore, so they are set here after
						// deserializing.
						importRules.Rules.Parent = importRules;
						importRules.Rules.ForEach(rule => rule.Parent = importRules.Rules);
						m_importRulesFiles.Add(importRules);
					}
				}
			}

			// Without a ServerConfig.xml entry, null becomes current.
			if (makeCurrent)
			{
				ServerConfig.m_current = ServerConfig;
			}
		}

		public ServerConfig ServerConfig { get; private set; }

		/// <summary>
		/// The import rule with the given name or ID, else null.
		/// </summary>
		public ImportRule GetImportRule(string nameOrId)
		{
			foreach (ImportRules importRules in m_importRulesFiles)
			{
				// The first match wins, so a rule whose name matches in an earlier file beats an
				// ID match in a later one.
				ImportRule rule = importRules.Rules.Find(r => r.Name == nameOrId || r.ID == nameOrId);
				if (rule != null)
				{
					return rule;
				}
			}
			return null;
		}
	}
}
