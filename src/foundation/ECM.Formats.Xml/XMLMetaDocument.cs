using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Belveza.ECM.Formats.Xml
{
	/// <summary>
	/// XML meta document: the document file, its import date, its ELO mask and index field values.
	/// </summary>
	public class XMLMetaDocument
	{
		public string DocFile { get; set; }

		public DateTime Date { get; set; }

		public string MaskName { get; set; }

		/// <summary>
		/// Values by ELO index field
		/// </summary>
		public Dictionary<string, string> IndexFields { get; } = new Dictionary<string, string>();

		public void Save(Stream stream, bool closeStream)
		{
			XElement root = new XElement("MetaDocument",
				new XAttribute("DocFile", DocFile ?? ""),
				new XAttribute("Date", Date),
				new XAttribute("Mask", MaskName ?? ""));
			foreach (KeyValuePair<string, string> field in IndexFields)
			{
				root.Add(new XElement("IndexField", new XAttribute("Name", field.Key), field.Value));
			}
			new XDocument(root).Save(stream);

			if (closeStream)
			{
				stream.Close();
			}
		}
	}
}
