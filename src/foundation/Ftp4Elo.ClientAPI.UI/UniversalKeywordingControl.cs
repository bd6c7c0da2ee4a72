using System.Windows.Forms;
using Belveza.ECM.Formats.Xml;
using Belveza.Ftp4Elo.Configuration;

namespace Belveza.Ftp4Elo.ClientAPI.UI
{
	/// <summary>
	/// Keywording control: a labelled text box for each field of the business object's mapping.
	/// </summary>
	public class UniversalKeywordingControl : UserControl
	{
		BusinessObjectContext m_context;
		TableLayoutPanel m_table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true };

		public UniversalKeywordingControl()
		{
			m_table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			m_table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			Controls.Add(m_table);
		}

		public BusinessObjectContext Context
		{
			get
			{
				return m_context;
			}
			set
			{
				m_context = value;
				m_table.Controls.Clear();
				foreach (FieldMapping field in value.Mapping.Fields)
				{
					m_table.Controls.Add(new Label { Text = field.Name, AutoSize = true, Anchor = AnchorStyles.Left });
					m_table.Controls.Add(new TextBox { Name = field.IndexField, Dock = DockStyle.Fill });
				}
			}
		}

		/// <summary>
		/// Meta document for the mapping's mask with the typed values under their index fields.
		/// </summary>
		public XMLMetaDocument GetMetaDocument(bool includeEmptyFields)
		{
			XMLMetaDocument metaDocument = new XMLMetaDocument { MaskName = m_context.Mapping.MaskName };
			foreach (FieldMapping field in m_context.Mapping.Fields)
			{
				string value = m_table.Controls[field.IndexField].Text;
				if (includeEmptyFields || value.Length > 0)
				{
					metaDocument.IndexFields[field.IndexField] = value;
				}
			}
			return metaDocument;
		}
	}
}
