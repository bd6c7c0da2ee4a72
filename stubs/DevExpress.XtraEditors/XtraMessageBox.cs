// Stand-in for DevExpress.XtraEditors, which no registry here serves: the XtraMessageBox that the client calls, over the WinForms message box.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
	public static class XtraMessageBox
	{
		public static DialogResult Show(string text, string caption)
		{
			return MessageBox.Show(text, caption);
		}
	}
}
