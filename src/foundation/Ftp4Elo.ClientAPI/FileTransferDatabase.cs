using System.Collections.Generic;
using System.IO;

namespace Belveza.Ftp4Elo.ClientAPI
{
	/// <summary>
	/// The jobs to upload and their state.
	/// </summary>
	public class FileTransferDatabase
	{
		List<FileTransferJob> m_jobs = new List<FileTransferJob>();

		/// <summary>
		/// Keeps the job, with its own copy of each meta data stream, as registered and not yet uploaded.
		/// </summary>
		public void RegisterJob(FileTransferJob job)
		{
			foreach (FileTransferJobEntry entry in job.JobFiles)
			{
				entry.MetaDataFileStream = new MemoryStream(entry.MetaDataFileStream.ToArray());
			}
			job.State = JobState.Half;
			m_jobs.Add(job);
		}

		public List<FileTransferJob> GetJobList(JobState state)
		{
			return m_jobs.FindAll(job => job.State == state);
		}
	}
}
