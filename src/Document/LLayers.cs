using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Calbelia.Pen.Document
{
	/// <summary>
	/// Layers of strokes of a document
	/// </summary>
	public sealed class LLayers
	{
		internal LLayers(XElement root)
		{
			m_layers = new List<XElement>(root.Elements("layer"));
		}

		public int Count
		{
			get
			{
				return m_layers.Count;
			}
		}

		public LLayer this[int index]
		{
			get
			{
				return new LLayer(m_layers[index]);
			}
		}

		private List<XElement> m_layers;
	}

	/// <summary>
	/// Layer of strokes, by area
	/// </summary>
	public sealed class LLayer
	{
		internal LLayer(XElement element)
		{
			m_element = element;
		}

		public LAreas Areas
		{
			get
			{
				return new LAreas(m_element);
			}
		}

		private XElement m_element;
	}

	/// <summary>
	/// Areas of a layer
	/// </summary>
	public sealed class LAreas
	{
		internal LAreas(XElement layer)
		{
			m_layer = layer;
		}

		/// <summary>
		/// Area of a name; Exists() is false if the layer has none
		/// </summary>
		public LArea Area(string name)
		{
			return new LArea(LDocument.Find(m_layer, "area", name));
		}

		private XElement m_layer;
	}

	/// <summary>
	/// Strokes written in one area of a layer
	/// </summary>
	public sealed class LArea
	{
		internal LArea(XElement element)
		{
			m_element = element;
		}

		public bool Exists()
		{
			return m_element != null;
		}

		public LStrokes Strokes
		{
			get
			{
				return new LStrokes(m_element);
			}
		}

		private XElement m_element;
	}

	/// <summary>
	/// Strokes of an area
	/// </summary>
	public sealed class LStrokes
	{
		internal LStrokes(XElement area)
		{
			m_strokes = new List<XElement>(area.Elements("stroke"));
		}

		public int Count
		{
			get
			{
				return m_strokes.Count;
			}
		}

		public LStroke this[int index]
		{
			get
			{
				return new LStroke(m_strokes[index]);
			}
		}

		private List<XElement> m_strokes;
	}

	/// <summary>
	/// One stroke
	/// </summary>
	public sealed class LStroke
	{
		internal LStroke(XElement element)
		{
			m_element = element;
		}

		public LPoints Points
		{
			get
			{
				return new LPoints(m_element.Value);
			}
		}

		private XElement m_element;
	}

	/// <summary>
	/// Points of a stroke, in its area's coordinates
	/// </summary>
	public sealed class LPoints
	{
		/// <summary>
		/// Read the points from their text: x,y pairs separated by white space
		/// </summary>
		internal LPoints(string text)
		{
			string[] points = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			m_xCoords = new float[points.Length];
			m_yCoords = new float[points.Length];
			for (int i = 0; i < points.Length; ++i)
			{
				string[] xy = points[i].Split(',');
				m_xCoords[i] = Single.Parse(xy[0], CultureInfo.InvariantCulture);
				m_yCoords[i] = Single.Parse(xy[1], CultureInfo.InvariantCulture);
			}
		}

		public float[] XCoords
		{
			get
			{
				return m_xCoords;
			}
		}

		public float[] YCoords
		{
			get
			{
				return m_yCoords;
			}
		}

		private float[] m_xCoords;
		private float[] m_yCoords;
	}
}
