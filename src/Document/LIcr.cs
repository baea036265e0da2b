using System.Xml.Linq;

namespace Calbelia.Pen.Document
{
	/// <summary>
	/// ICR results of a document
	/// </summary>
	public sealed class LIcr
	{
		internal LIcr(XElement element)
		{
			m_element = element;
		}

		/// <summary>
		/// Id of the engine that recognized the fields
		/// </summary>
		public string Engine
		{
			get
			{
				return (string)m_element.Attribute("engine");
			}
			set
			{
				m_element.SetAttributeValue("engine", value);
			}
		}

		public LIcrFields Fields
		{
			get
			{
				return new LIcrFields(m_element);
			}
		}

		private XElement m_element;
	}

	/// <summary>
	/// Recognized fields
	/// </summary>
	public sealed class LIcrFields
	{
		internal LIcrFields(XElement icr)
		{
			m_icr = icr;
		}

		/// <summary>
		/// Field of a name; Exists() is false if there is none
		/// </summary>
		public LIcrField Field(string name)
		{
			return new LIcrField(LDocument.Find(m_icr, "field", name));
		}

		public void Add(string name)
		{
			m_icr.Add(new XElement("field", new XAttribute("name", name)));
		}

		private XElement m_icr;
	}

	/// <summary>
	/// One recognized field
	/// </summary>
	public sealed class LIcrField
	{
		internal LIcrField(XElement element)
		{
			m_element = element;
		}

		public bool Exists()
		{
			return m_element != null;
		}

		public string Text
		{
			get
			{
				return m_element.Value;
			}
			set
			{
				m_element.Value = value;
			}
		}

		private XElement m_element;
	}
}
