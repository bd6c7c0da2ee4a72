using System.ComponentModel;
using System.Windows.Forms;

namespace Belveza.Forms
{
	/// <summary>
	/// Status dialog: runs its work when shown, with a prompt and a progress bar, and closes when the work ends:
	/// OK when it succeeded, Abort after showing the error.
	/// </summary>
	public class StatusDialog : Form
	{
		Label m_prompt = new Label { Dock = DockStyle.Top };
		ProgressBar m_progress = new ProgressBar { Dock = DockStyle.Top };
		BackgroundWorker m_worker = new BackgroundWorker { WorkerReportsProgress = true };

		/// <param name="work">the work, run in the background; it reports its progress in percent to the sending BackgroundWorker</param>
		public StatusDialog(DoWorkEventHandler work)
		{
			Controls.Add(m_progress);
			Controls.Add(m_prompt);
			ClientSize = new System.Drawing.Size(360, 60);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ControlBox = false;
			m_worker.DoWork += work;
			m_worker.ProgressChanged += (sender, e) => m_progress.Value = e.ProgressPercentage;
			m_worker.RunWorkerCompleted += (sender, e) =>
			{
				if (e.Error != null)
				{
					MessageBox.Show(this, e.Error.Message, PromptText, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				DialogResult = e.Error == null ? DialogResult.OK : DialogResult.Abort;
			};
		}

		public string PromptText
		{
			get
			{
				return m_prompt.Text;
			}
			set
			{
				m_prompt.Text = value;
				Text = value;
			}
		}

		protected override void OnShown(System.EventArgs e)
		{
			base.OnShown(e);
			m_worker.RunWorkerAsync();
		}
	}
}
