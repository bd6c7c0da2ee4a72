using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
	/// <summary>
	/// An import rules file.
	/// </summary>
	public class ImportRules
	{
		[XmlIgnore]
		public string FileName { get; set; }

		[XmlElement("ImportRule")]
		public ImportRuleCollection Rules { get; set; }
	}

	public class ImportRuleCollection : List<ImportRule>
	{
		[XmlIgnore]
		public ImportRules Parent { get; set; }
	}

	/// <summary>
	/// An import rule: the business objects that its documents belong to, and how each maps to an ELO mask.
	/// </summary>
	public class ImportRule
	{
		[XmlIgnore]
		public ImportRuleCollection Parent { get; set; }

		[XmlAttribute]
		public string ID { get; set; }

		[XmlAttribute]
		public string Name { get; set; }

		public BusinessObjectCollection BusinessObjects { get; set; }

		public List<BusinessObjectMapping> BusinessObjectMappings { get; set; }
	}

	public class BusinessObject
	{
		[XmlAttribute]
		public string ID { get; set; }

		[XmlAttribute]
		public string Name { get; set; }
	}

	public class BusinessObjectCollection : List<BusinessObject>
	{
		public BusinessObject GetByName(string name)
		{
			return Find(businessObject => businessObject.Name == name);
		}
	}

	/// <summary>
	/// Maps a business object to an ELO mask, each field to an index field.
	/// </summary>
	public class BusinessObjectMapping
	{
		[XmlAttribute]
		public string ObjectID { get; set; }

		[XmlAttribute]
		public string MaskName { get; set; }

		[XmlElement("Field")]
		public List<FieldMapping> Fields { get; set; }
	}

	public class FieldMapping
	{
		/// <summary>
		/// Name that the user sees
		/// </summary>
		[XmlAttribute]
		public string Name { get; set; }

		/// <summary>
		/// ELO index field that the value goes to
		/// </summary>
		[XmlAttribute]
		public string IndexField { get; set; }
	}
}
