using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Calbelia.Pen.Document
{
	/// <summary>
	/// Description of the paper: its areas and custom attributes
	/// </summary>
	public sealed class LPaper
	{
		internal LPaper(XElement element)
		{
			m_element = element;
		}

		public LCustomAttributes CustAttribs
		{
			get
			{
				return new LCustomAttributes(m_element);
			}
		}

		public LAreaInfos Areas
		{
			get
			{
				return new LAreaInfos(m_element);
			}
		}

		/// <summary>
		/// Names of the paper's areas of a type
		/// </summary>
		public string[] GetAreas(DocumentConst.AreaTypeEnum type)
		{
			List<string> names = new List<string>();
			foreach (XElement area in m_element.Elements("area"))
			{
				if ((string)area.Attribute("type") == type.ToString())
				{
					names.Add((string)area.Attribute("name"));
				}
			}
			return names.ToArray();
		}

		private XElement m_element;
	}

	/// <summary>
	/// Areas of the paper
	/// </summary>
	public sealed class LAreaInfos
	{
		internal LAreaInfos(XElement paper)
		{
			m_paper = paper;
		}

		public LAreaInfo Area(string name)
		{
			return new LAreaInfo(LDocument.Find(m_paper, "area", name));
		}

		private XElement m_paper;
	}

	/// <summary>
	/// One area of the paper
	/// </summary>
	public sealed class LAreaInfo
	{
		internal LAreaInfo(XElement element)
		{
			m_element = element;
		}

		public int Width
		{
			get
			{
				return (int)m_element.Attribute("width");
			}
		}

		public int Height
		{
			get
			{
				return (int)m_element.Attribute("height");
			}
		}

		public LCustomAttributes CustAttribs
		{
			get
			{
				return new LCustomAttributes(m_element);
			}
		}

		private XElement m_element;
	}

	/// <summary>
	/// Custom attributes of the paper or of an area
	/// </summary>
	public sealed class LCustomAttributes
	{
		internal LCustomAttributes(XElement parent)
		{
			m_parent = parent;
		}

		/// <summary>
		/// Custom attribute of a name; Exists() is false if there is none
		/// </summary>
		public LCustomAttribute CustAttrib(string name)
		{
			return new LCustomAttribute(LDocument.Find(m_parent, "custattrib", name));
		}

		private XElement m_parent;
	}

	/// <summary>
	/// One custom attribute
	/// </summary>
	public sealed class LCustomAttribute
	{
		internal LCustomAttribute(XElement element)
		{
			m_element = element;
		}

		public bool Exists()
		{
			return m_element != null;
		}

		/// <summary>
		/// Value of the attribute; throws if it does not exist
		/// </summary>
		public string Value
		{
			get
			{
				if (m_element == null)
				{
					throw new InvalidOperationException("No such custom attribute");
				}
				return (string)m_element.Attribute("value");
			}
		}

		private XElement m_element;
	}
}
