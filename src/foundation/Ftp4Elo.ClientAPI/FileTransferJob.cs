using System;
using System.Collections.Generic;
using System.IO;

namespace Belveza.Ftp4Elo.ClientAPI
{
	public enum JobState
	{
		/// <summary>
		/// registered, not yet uploaded
		/// </summary>
		Half,
		Done
	}

	/// <summary>
	/// A job of files, each with its meta data, to upload to an import directory.
	/// </summary>
	public class FileTransferJob
	{
		public string JobId { get; } = Guid.NewGuid().ToString("N");

		public JobState State { get; set; }

		public FileTransferJobFiles JobFiles { get; } = new FileTransferJobFiles();
	}

	public class FileTransferJobFiles : List<FileTransferJobEntry>
	{
		/// <summary>
		/// Adds a new entry, numbered from 1.
		/// </summary>
		public FileTransferJobEntry NewEntry()
		{
			FileTransferJobEntry entry = new FileTransferJobEntry { EntryId = Count + 1 };
			Add(entry);
			return entry;
		}
	}

	public class FileTransferJobEntry
	{
		public int EntryId { get; set; }

		/// <summary>
		/// Path of the document to upload
		/// </summary>
		public string DocFile { get; set; }

		/// <summary>
		/// Name of the document on the server
		/// </summary>
		public string DocFileAliasName { get; set; }

		public string MetaDataFileName { get; set; }

		public MemoryStream MetaDataFileStream { get; set; }
	}
}
