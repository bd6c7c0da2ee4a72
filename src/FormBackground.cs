using System.Windows.Forms;

namespace Belveza.Ftp4Elo.Client
{
	/// <summary>
	/// Background dialog for notification area icon.
	/// </summary>
	public partial class FormBackground : Form
	{
		/// <summary>
		/// The last constructed form, which Quit closes.
		/// </summary>
		static FormBackground m_singleton = null; // singleton instance
		bool m_hide = true; // flag for controlling display of background window
		public FormBackground()
		{
			InitializeComponent();

			notifyIcon1.Text = this.Text;
			m_singleton = this;
		}

		/// <summary>
		/// returns instance of FormBackground
		/// </summary>
		/// <returns></returns>
		public static FormBackground GetInstance() { return m_singleton;  }

		// override form visibility setting
		protected override void SetVisibleCore(bool value)
		{
			// a handle for the hidden window, so that closing it ends the message loop
			if (!IsHandleCreated) CreateHandle();
			// Only the first call, from Application.Run, keeps the form hidden. Later Show calls
			// make it visible.
			base.SetVisibleCore(!m_hide);
			m_hide = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	}
}
