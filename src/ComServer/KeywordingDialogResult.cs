/*
 * Carries the keywording dialog's outcome and, after OK, its meta document.
 */
using Belveza.ECM.Formats.Xml;
using System.Windows.Forms;

namespace Belveza.Ftp4Elo.Client.ComServer
{
	public class KeywordingDialogResult
	{
		public DialogResult DialogResult { get; set; }

		public XMLMetaDocument MetaDocument { get; set; }
	}
}
