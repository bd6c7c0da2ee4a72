using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Belveza.Forms
{
	/// <summary>
	/// Modal dialog with OK and Cancel around a main control; it keeps its position between runs for its TextGroupControl.
	/// </summary>
	public class ModalDialog : Form
	{
		static Dictionary<string, Point> m_positions = new Dictionary<string, Point>();
		Control m_mainControl;

		public ModalDialog()
		{
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
			buttons.Controls.AddRange(new Control[] { cancel, ok });
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
			StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>
		/// The control shown filling the dialog
		/// </summary>
		public Control MainControl
		{
			get
			{
				return m_mainControl;
			}
			set
			{
				m_mainControl = value;
				value.Dock = DockStyle.Fill;
				Controls.Add(value);
				value.BringToFront();
			}
		}

		/// <summary>
		/// Group under which the dialog keeps its position
		/// </summary>
		public string TextGroupControl { get; set; }

		protected override void OnLoad(System.EventArgs e)
		{
			Point position;
			if (TextGroupControl != null && m_positions.TryGetValue(TextGroupControl, out position))
			{
				StartPosition = FormStartPosition.Manual;
				Location = position;
			}
			base.OnLoad(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (TextGroupControl != null)
			{
				m_positions[TextGroupControl] = Location;
			}
			base.OnFormClosed(e);
		}
	}
}
