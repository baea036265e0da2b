// Stand-in for the smARTwriter handwriting engine: the third party's native ArtHwr.dll and its
// Ahr wrapper cannot be had here. Written from the calls of SmartWriterAdapter, it keeps a user
// library of trained character samples in a plain file and recognizes each box of a boxed field
// as the nearest sample that the character filter lets through.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Calbelia.Pen.SmartWriterWrapper
{
	/// <summary>
	/// Stand-in for the smARTwriter engine wrapper
	/// </summary>
	public sealed class Ahr
	{

		#region Constants

		/// <summary>
		/// First line of a library file
		/// </summary>
		private const string LIBRARY_HEADER = "ArtHwr stand-in library";

		/// <summary>
		/// Room of a new library of small seed, in samples
		/// </summary>
		private const int SMALL_SEED_ROOM = 4;

		/// <summary>
		/// Count of points to which the ink of a character is resampled
		/// </summary>
		private const int SHAPE_POINTS = 32;

		#endregion


		#region Types

		public enum ReturnTypeEnum
		{
			RETURN_OK,
			RETURN_MODULE_ERROR,
			RETURN_ENOUGH_DATA,
			RETURN_LIBRARY_FULL
		}

		public enum SeedTypeEnum
		{
			SMALL_SEED
		}

		public enum SegTypeEnum
		{
			BOXED_SEG
		}

		[Flags]
		public enum CharFilterEnum : uint
		{
			RECO_FILTER_DIGITS_ONLY = 1,
			RECO_FILTER_ALPHA_UPPER = 2
		}

		public enum LangEnum
		{
			USE_CODERANGE_TABLE,
			LANG_ANY_HMM_USER,
			LANG_JAPANESE_HMM_BASIC,
			LANG_KOREAN_HMM_BASIC,
			LANG_SIMPLIFIED_CHINESE_HMM_BASIC,
			LANG_TRADITIONAL_CHINESE_HMM_BASIC
		}

		/// <summary>
		/// Row of boxes: size and origin of the boxes, in ink units
		/// </summary>
		public struct BoxInfoStruct
		{
			public int cxBox;
			public int cyBox;
			public int cyBase;
			public int cySize;
			public int xOrigin;
			public int yOrigin;
			public int cHorzBoxes;
			public int cVertBoxes;
		}

		public struct CodeRangeType
		{
			public ushort start;
			public ushort end;
		}

		/// <summary>
		/// Result: the first box with ink and the count of codes written
		/// </summary>
		public struct ResultStruct
		{
			public ushort FirstBoxIndex;
			public ushort Res;
		}

		#endregion


		#region Engine

		public ReturnTypeEnum Init()
		{
			return ReturnTypeEnum.RETURN_OK;
		}

		public ReturnTypeEnum Close()
		{
			return ReturnTypeEnum.RETURN_OK;
		}

		#endregion


		#region Library

		/// <summary>
		/// Start an empty library
		/// </summary>
		public ReturnTypeEnum LoadNewLibrary(SeedTypeEnum seed, bool user)
		{
			m_codes.Clear();
			m_shapes.Clear();
			m_room = SMALL_SEED_ROOM;
			return ReturnTypeEnum.RETURN_OK;
		}

		/// <summary>
		/// Read the library from the file that the zero-ended path names
		/// </summary>
		public ReturnTypeEnum LoadLibraryFromDisk(sbyte[] fileName)
		{
			List<ushort> codes = new List<ushort>();
			List<float[]> shapes = new List<float[]>();
			try
			{
				string[] lines = File.ReadAllLines(PathOf(fileName));
				if (lines.Length == 0 || lines[0] != LIBRARY_HEADER)
				{
					return ReturnTypeEnum.RETURN_MODULE_ERROR;
				}
				for (int i = 1; i < lines.Length; ++i)
				{
					string[] values = lines[i].Split(' ');
					float[] shape = new float[2 * SHAPE_POINTS];
					for (int j = 0; j < shape.Length; ++j)
					{
						shape[j] = Single.Parse(values[j + 1], CultureInfo.InvariantCulture);
					}
					codes.Add(UInt16.Parse(values[0], CultureInfo.InvariantCulture));
					shapes.Add(shape);
				}
			}
			catch (Exception)
			{
				return ReturnTypeEnum.RETURN_MODULE_ERROR;
			}

			m_codes = codes;
			m_shapes = shapes;
			m_room = Math.Max(SMALL_SEED_ROOM, codes.Count);
			return ReturnTypeEnum.RETURN_OK;
		}

		/// <summary>
		/// Write the library to the file that the zero-ended path names
		/// </summary>
		public ReturnTypeEnum SaveLibrary(sbyte[] fileName)
		{
			List<string> lines = new List<string>();
			lines.Add(LIBRARY_HEADER);
			for (int i = 0; i < m_codes.Count; ++i)
			{
				StringBuilder line = new StringBuilder(m_codes[i].ToString(CultureInfo.InvariantCulture));
				foreach (float value in m_shapes[i])
				{
					line.Append(' ').Append(value.ToString("R", CultureInfo.InvariantCulture));
				}
				lines.Add(line.ToString());
			}

			try
			{
				File.WriteAllLines(PathOf(fileName), lines);
			}
			catch (Exception)
			{
				return ReturnTypeEnum.RETURN_MODULE_ERROR;
			}
			return ReturnTypeEnum.RETURN_OK;
		}

		/// <summary>
		/// Make room for more samples
		/// </summary>
		public ReturnTypeEnum EnlargeLibrary()
		{
			m_room *= 2;
			return ReturnTypeEnum.RETURN_OK;
		}

		/// <summary>
		/// Start collecting the ink of a sample
		/// </summary>
		public ReturnTypeEnum StartTraining()
		{
			if (m_codes.Count >= m_room)
			{
				return ReturnTypeEnum.RETURN_LIBRARY_FULL;
			}
			m_training = true;
			m_sample.Clear();
			return ReturnTypeEnum.RETURN_OK;
		}

		/// <summary>
		/// Keep the ink collected as a sample of a character
		/// </summary>
		public ReturnTypeEnum FinishTraining(ushort code)
		{
			m_codes.Add(code);
			m_shapes.Add(Shape(m_sample));
			m_training = false;
			return ReturnTypeEnum.RETURN_OK;
		}

		#endregion


		#region Settings

		/// <summary>
		/// Set a row of empty boxes
		/// </summary>
		public ReturnTypeEnum SetSegmentation(SegTypeEnum segmentation, BoxInfoStruct box)
		{
			m_box = box;
			m_boxes.Clear();
			for (int i = 0; i < box.cHorzBoxes; ++i)
			{
				m_boxes.Add(new List<float>());
			}
			m_training = false;
			return ReturnTypeEnum.RETURN_OK;
		}

		public ReturnTypeEnum SetLanguages(LangEnum language)
		{
			m_language = language;
			return ReturnTypeEnum.RETURN_OK;
		}

		/// <summary>
		/// Set the filter (CharFilterEnum flags) of the characters that recognition may give
		/// </summary>
		public ReturnTypeEnum SetConstraint(uint filter, CodeRangeType[] codeRanges)
		{
			m_filter = filter;
			return ReturnTypeEnum.RETURN_OK;
		}

		public ReturnTypeEnum SetMaxXY(int maxX, int maxY)
		{
			m_maxX = maxX;
			m_maxY = maxY;
			return ReturnTypeEnum.RETURN_OK;
		}

		public ReturnTypeEnum SetLing(bool ling)
		{
			m_ling = ling;
			return ReturnTypeEnum.RETURN_OK;
		}

		public ReturnTypeEnum SetDrift(bool drift)
		{
			m_drift = drift;
			return ReturnTypeEnum.RETURN_OK;
		}

		public ReturnTypeEnum SetEnableNewLine(bool enableNewLine)
		{
			m_enableNewLine = enableNewLine;
			return ReturnTypeEnum.RETURN_OK;
		}

		#endregion


		#region Ink and recognition

		public ReturnTypeEnum AddPoint(int x, int y)
		{
			m_stroke.Add(x);
			m_stroke.Add(y);
			return ReturnTypeEnum.RETURN_OK;
		}

		/// <summary>
		/// Put the stroke into the sample being trained, or into the box it falls in
		/// </summary>
		public ReturnTypeEnum EndOfStroke()
		{
			if (m_training)
			{
				m_sample.AddRange(m_stroke);
			}
			else if (m_stroke.Count > 0)
			{
				float minX = Single.MaxValue, maxX = Single.MinValue;
				for (int i = 0; i < m_stroke.Count; i += 2)
				{
					minX = Math.Min(minX, m_stroke[i]);
					maxX = Math.Max(maxX, m_stroke[i]);
				}
				int box = (int)Math.Floor(((minX + maxX) / 2 - m_box.xOrigin) / m_box.cxBox);
				if (box >= 0 && box < m_boxes.Count)
				{
					m_boxes[box].AddRange(m_stroke);
				}
			}
			m_stroke.Clear();
			return ReturnTypeEnum.RETURN_OK;
		}

		public ReturnTypeEnum RecognizeData()
		{
			return ReturnTypeEnum.RETURN_OK;
		}

		/// <summary>
		/// Write, from the first box with ink to the last, the code of each box's nearest sample, a space for an empty box
		/// </summary>
		public ResultStruct GetResults(ushort[] text, ushort max)
		{
			ResultStruct result = new ResultStruct();
			int first = m_boxes.FindIndex(b => b.Count > 0);
			int last = m_boxes.FindLastIndex(b => b.Count > 0);
			for (int box = first; first >= 0 && box <= last && result.Res < max; ++box)
			{
				ushort code = (m_boxes[box].Count > 0) ? Nearest(m_boxes[box]) : (ushort)' ';
				if (code == 0)
				{
					// no sample to match
					break;
				}
				text[result.Res++] = code;
			}

			if (result.Res > 0)
			{
				result.FirstBoxIndex = (ushort)first;
			}
			return result;
		}

		/// <summary>
		/// Code of the sample nearest to the ink among those the filter lets through, 0 if there is none
		/// </summary>
		private ushort Nearest(List<float> ink)
		{
			float[] shape = Shape(ink);
			ushort code = 0;
			float best = Single.MaxValue;
			for (int i = 0; i < m_codes.Count; ++i)
			{
				char c = (char)m_codes[i];
				bool allowed = m_filter == 0
					|| ((m_filter & (uint)CharFilterEnum.RECO_FILTER_DIGITS_ONLY) != 0 && Char.IsDigit(c))
					|| ((m_filter & (uint)CharFilterEnum.RECO_FILTER_ALPHA_UPPER) != 0 && !Char.IsLower(c));
				if (allowed)
				{
					float distance = 0;
					for (int j = 0; j < shape.Length; j += 2)
					{
						distance += (float)Math.Sqrt(Square(shape[j] - m_shapes[i][j]) + Square(shape[j + 1] - m_shapes[i][j + 1]));
					}
					if (distance < best)
					{
						best = distance;
						code = m_codes[i];
					}
				}
			}
			return code;
		}

		/// <summary>
		/// Shape of ink (x, y pairs): its path resampled to SHAPE_POINTS points, scaled to its bounding box
		/// </summary>
		private static float[] Shape(List<float> ink)
		{
			int count = ink.Count / 2;
			float minX = Single.MaxValue, minY = Single.MaxValue, maxX = Single.MinValue, maxY = Single.MinValue;
			float[] along = new float[count];
			for (int i = 0; i < count; ++i)
			{
				minX = Math.Min(minX, ink[2 * i]);
				maxX = Math.Max(maxX, ink[2 * i]);
				minY = Math.Min(minY, ink[2 * i + 1]);
				maxY = Math.Max(maxY, ink[2 * i + 1]);
				if (i > 0)
				{
					along[i] = along[i - 1] + (float)Math.Sqrt(Square(ink[2 * i] - ink[2 * i - 2]) + Square(ink[2 * i + 1] - ink[2 * i - 1]));
				}
			}
			float size = Math.Max(1, Math.Max(maxX - minX, maxY - minY));

			float[] shape = new float[2 * SHAPE_POINTS];
			int segment = 0;
			for (int k = 0; k < SHAPE_POINTS; ++k)
			{
				float distance = along[count - 1] * k / (SHAPE_POINTS - 1);
				while (segment < count - 2 && along[segment + 1] < distance)
				{
					++segment;
				}
				int next = Math.Min(segment + 1, count - 1);
				float span = along[next] - along[segment];
				float f = (span > 0) ? (distance - along[segment]) / span : 0;
				shape[2 * k] = (ink[2 * segment] + f * (ink[2 * next] - ink[2 * segment]) - minX) / size;
				shape[2 * k + 1] = (ink[2 * segment + 1] + f * (ink[2 * next + 1] - ink[2 * segment + 1]) - minY) / size;
			}
			return shape;
		}

		private static float Square(float value)
		{
			return value * value;
		}

		/// <summary>
		/// Path from a zero-ended string
		/// </summary>
		private static string PathOf(sbyte[] fileName)
		{
			List<byte> path = new List<byte>();
			for (int i = 0; i < fileName.Length && fileName[i] != 0; ++i)
			{
				path.Add((byte)fileName[i]);
			}
			return Encoding.UTF8.GetString(path.ToArray());
		}

		#endregion


		#region Fields

		private List<ushort> m_codes = new List<ushort>();
		private List<float[]> m_shapes = new List<float[]>();
		private int m_room = SMALL_SEED_ROOM;
		private bool m_training = false;
		private List<float> m_sample = new List<float>();
		private List<float> m_stroke = new List<float>();
		private BoxInfoStruct m_box;
		private List<List<float>> m_boxes = new List<List<float>>();
		private uint m_filter = 0;
		private LangEnum m_language = LangEnum.USE_CODERANGE_TABLE;
		private int m_maxX = 0;
		private int m_maxY = 0;
		private bool m_ling = false;
		private bool m_drift = false;
		private bool m_enableNewLine = false;

		#endregion

	}
}
