using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using Belveza.Forms;

namespace Belveza.Ftp4Elo.ClientAPI
{
	/// <summary>
	/// Uploads jobs to an import directory of the Ftp4Elo server with HTTP PUT.
	/// </summary>
	public class FileTransferClient
	{
		string m_importDirUri;

		public FileTransferClient(string serverName, string importDirAliasName, int port, bool useSsl)
		{
			m_importDirUri = $"{(useSsl ? "https" : "http")}://{serverName}:{port:D}/{importDirAliasName}/";
		}

		public string UserName { get; set; }

		public string Password { get; set; }

		/// <summary>
		/// Status dialog that uploads the jobs when shown: each document and its meta data into a folder of the document's name.
		/// </summary>
		public StatusDialog CreateStatusDialog(List<FileTransferJob> jobs)
		{
			return new StatusDialog((sender, e) =>
			{
				int total = 0, done = 0;
				jobs.ForEach(job => total += job.JobFiles.Count);
				using (WebClient webClient = new WebClient())
				{
					foreach (FileTransferJob job in jobs)
					{
						foreach (FileTransferJobEntry entry in job.JobFiles)
						{
							string folderUri = m_importDirUri + Path.GetFileNameWithoutExtension(entry.DocFileAliasName) + "/";
							Put(webClient, folderUri + entry.DocFileAliasName, File.ReadAllBytes(entry.DocFile));
							Put(webClient, folderUri + entry.MetaDataFileName, entry.MetaDataFileStream.ToArray());
							((BackgroundWorker)sender).ReportProgress(100 * ++done / total);
						}
						job.State = JobState.Done;
					}
				}
			});
		}

		void Put(WebClient webClient, string uri, byte[] data)
		{
			if (!string.IsNullOrEmpty(UserName))
			{
				webClient.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password));
			}
			webClient.UploadData(uri, "PUT", data);
		}
	}
}
