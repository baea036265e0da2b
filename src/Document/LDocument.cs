using System;
using System.Linq;
using System.Xml.Linq;

namespace Calbelia.Pen.Document
{
	/// <summary>
	/// Pen document: its paper's areas, the strokes written in them and the ICR results
	/// </summary>
	public sealed class LDocument
	{
		/// <summary>
		/// Load a .pen file
		/// </summary>
		/// <param name="fileName">Path of the .pen file</param>
		public LDocument(string fileName)
		{
			m_root = XElement.Load(fileName);
			if (m_root.Element("icr") == null)
			{
				m_root.Add(new XElement("icr"));
			}
		}

		/// <summary>
		/// Layers of strokes
		/// </summary>
		public LLayers Layers
		{
			get
			{
				return new LLayers(m_root);
			}
		}

		/// <summary>
		/// Description of the paper
		/// </summary>
		public LPaper Paper
		{
			get
			{
				return new LPaper(m_root.Element("paper"));
			}
		}

		/// <summary>
		/// Tags of the document, its activity among them
		/// </summary>
		public LEditableEmbeddedTags EditableEmbeddedTags
		{
			get
			{
				return new LEditableEmbeddedTags(m_root);
			}
		}

		/// <summary>
		/// ICR results
		/// </summary>
		public LIcr Icr
		{
			get
			{
				return new LIcr(m_root.Element("icr"));
			}
		}

		/// <summary>
		/// Root element of the document
		/// </summary>
		internal XElement Root
		{
			get
			{
				return m_root;
			}
		}

		/// <summary>
		/// Child element of a tag with a name attribute, null if there is none
		/// </summary>
		internal static XElement Find(XElement parent, string tag, string name)
		{
			return parent.Elements(tag).FirstOrDefault(e => (string)e.Attribute("name") == name);
		}

		/// <summary>
		/// Root element of the document
		/// </summary>
		private XElement m_root;
	}

	/// <summary>
	/// Constants of the document
	/// </summary>
	public sealed class DocumentConst
	{
		/// <summary>
		/// Types of the paper's areas
		/// </summary>
		public enum AreaTypeEnum
		{
			ICR
		}
	}

	/// <summary>
	/// Tags of the document
	/// </summary>
	public sealed class LEditableEmbeddedTags
	{
		/// <summary>
		/// Name of the paper's area ticked when the form is finished
		/// </summary>
		private const string DONE_AREA_NAME = "done";

		/// <summary>
		/// What the document is for
		/// </summary>
		public enum ActivityEnum
		{
			Train,
			Recognize
		}

		internal LEditableEmbeddedTags(XElement root)
		{
			m_root = root;
		}

		/// <summary>
		/// Activity of the document, Recognize where it names none
		/// </summary>
		public ActivityEnum Activity
		{
			get
			{
				ActivityEnum activity;
				if (!Enum.TryParse((string)m_root.Attribute("activity"), out activity))
				{
					activity = ActivityEnum.Recognize;
				}
				return activity;
			}
		}

		/// <summary>
		/// Is the document's last stroke in time in the done area
		/// </summary>
		/// <param name="doc">Document</param>
		/// <returns>True if Done was ticked after all else</returns>
		public static bool DoneIsCheckedLast(ref LDocument doc)
		{
			XElement last = doc.Root.Elements("layer").Elements("area").Elements("stroke")
				.OrderBy(s => (long?)s.Attribute("time") ?? 0).LastOrDefault();
			return last != null && (string)last.Parent.Attribute("name") == DONE_AREA_NAME;
		}

		private XElement m_root;
	}
}
