using System;
using Calbelia.Pen.Document;
using Calbelia.Pen.SmartWriterWrapper;
using Calbelia.Pen.Utils;

namespace Calbelia.Pen.CommonIcr
{
	/// <summary>
	/// Wrapper for smARTwritter engine
	/// </summary>
	internal sealed class SmartWriterAdapter : IcrAdapter
	{

		#region Constants


		/// <summary>
		/// File extension for library
		/// </summary>
		private const string AHR_LIBRARY_FILE_EXTENSION = ".lbr";

		/// <summary>
		/// Always the same library file name
		/// </summary>
		private const string LIBRARY_FILE_NAME = "UserModels";

		/// <summary>
		/// Name of recognition engine DLL
		/// </summary>
		private const string DLL_FILE_NAME = "ArtHwr.dll";


		#endregion


		#region Constructors

		/// <summary>
		/// Internal constructor
		/// </summary>
		internal SmartWriterAdapter() : base()
		{
			// Instantiation of smartWriter
			m_ahr = new Ahr();
		}


		#endregion


		#region ICR interface

		/// <summary>
		/// ICR engine provider unique name
		/// </summary>
		public override string Id
		{
			get
			{
				return "smARTwriter";
			}
		}

		/// <summary>
		/// Get Version of recognition enfine
		/// </summary>
		public override string Version
		{
			get
			{
				string version;
				try
				{
					// Any failure to read the DLL's version info yields an empty string instead of
					// an exception.
					System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(DLL_FILE_NAME);
					version = fvi.FileVersion;
				}
				catch
				{
					version = String.Empty;
				}

				return version;
			}
		}

		/// <summary>
		/// Turn on the ICR engine
		/// </summary>
		/// <returns>True if engine is running</returns>
		public override bool StartEngine()
		{
			// Init and library loading happen only once while the engine is not running. A failed
			// Init leaves it stopped and returns false.
			if (m_isRunning == false)
			{
				Ahr.ReturnTypeEnum returnType = m_ahr.Init();
				if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
				{
					String fileName = LibraryFileName;
					if (System.IO.File.Exists(fileName))
					{
						sbyte[] pUserFile = StringToSByte(fileName);
						returnType = m_ahr.LoadLibraryFromDisk(pUserFile);
						if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
						{
							m_isTrained = true;
							m_isRunning = true;
							// The file's write time is used only when no training date is recorded
							// yet.
							if (LCommonIcr.GetLastTrainedDateTime() == DateTime.MinValue)
							{
								System.IO.FileInfo file = new System.IO.FileInfo(fileName);
								LCommonIcr.SetLastTrainedDateTime(file.LastWriteTime);
							}
						}
						else
						{
							// A library file that fails to load is deleted, and any delete error
							// is ignored. A fresh library is then loaded and the engine is marked
							// untrained.
							try
							{
								System.IO.File.Delete(LibraryFileName);
							}
							catch
							{
							}
							returnType = m_ahr.LoadNewLibrary(Ahr.SeedTypeEnum.SMALL_SEED, true);
							if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
							{
								m_isTrained = false;
								m_isRunning = true;
								LCommonIcr.SetLastTrainedDateTime(DateTime.MinValue);
							}
						}
					}
					else
					{
						returnType = m_ahr.LoadNewLibrary(Ahr.SeedTypeEnum.SMALL_SEED, true);
						if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
						{
							m_isTrained = false;
							m_isRunning = true;
							// The stored date is reset only when it is not already MinValue.
							if (LCommonIcr.GetLastTrainedDateTime() != DateTime.MinValue)
							{
								LCommonIcr.SetLastTrainedDateTime(DateTime.MinValue);
							}
						}
					}
				}
			}

			return m_isRunning;
		}

		/// <summary>
		/// Full path of user files used to train Engine
		/// </summary>
		private static string LibraryFileName
		{
			get
			{
				// The library folder is created on every access if it is missing, so callers can
				// write the file directly.
				if (System.IO.Directory.Exists(LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.ICRLibrary)) == false)
				{
					System.IO.Directory.CreateDirectory(LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.ICRLibrary));
				}

				// The folder path and file name are joined without a separator, so the ICRLibrary
				// path must already end with one.
				return String.Format("{0}{1}{2}", LRegManager.GetSpecialFolderPath(LRegManager.SpecialFolderPathEnum.ICRLibrary), LIBRARY_FILE_NAME, AHR_LIBRARY_FILE_EXTENSION);
			}
		}

		/// <summary>
		/// Convert a String into a sbyte[]
		/// </summary>
		/// <param name="strToConvert"></param>
		/// <returns></returns>
		private sbyte[] StringToSByte(string strToConvert)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strToConvert);
			// The extra element is left as a zero terminator after the UTF-8 bytes, so the engine
			// gets a NUL-terminated path.
			sbyte[] result = new sbyte[bytes.Length + 1];
			int i;
			for (i = 0; i < bytes.Length; ++i)
			{
				result[i] = (sbyte)bytes[i];
			}

			result[i] = 0;

			return result;
		}

		/// <summary>
		/// Turn off the ICR engine
		/// </summary>
		public override void StopEngine()
		{
			// On tente de fermer smartWriter
			if (m_ahr.Close() == Ahr.ReturnTypeEnum.RETURN_OK)
			{
				// If Close fails, the engine stays flagged as running.
				m_isRunning = false;
			}
		}

		/// <summary>
		/// Is ICR engine running
		/// </summary>
		/// <returns></returns>
		public override bool IsRunning()
		{
			return m_isRunning;
		}

		/// <summary>
		/// Recognize an ICR field
		/// </summary>
		/// <param name="layers">Layers containing data to recognize</param>
		/// <param name="name">Name of the area to recognize</param>
		/// <param name="width">Width for ICR area in Sums</param>
		/// <param name="height">Height for ICR area in Sums</param>
		/// <param name="left">Left for ICR area in Sums</param>
		/// <param name="top">Top for ICR area in Sums</param>
		/// <param name="charWidth">Width of character in Sums</param>
		/// <param name="charHeight">Height of character in Sums</param>
		/// <param name="filter">Constraint characters set</param>
		/// <returns>String containing the recognized area data</returns>
		protected override string RecognizeIcrField(ref LLayers layers, string name, int width, int height, int left, int top, int charWidth, int charHeight, IcrAdapter.CharFilter filter)
		{
			// Values returned by calls to wrapper
			Ahr.ReturnTypeEnum returnType = Ahr.ReturnTypeEnum.RETURN_MODULE_ERROR;

			// Value to be returned
			string recognizedText = String.Empty;

			if (m_isRunning)
			{
				// Configuration du moteur
				returnType = Config(width, height, left, top, charWidth, charHeight, filter);
				if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
				{
					// Nombre de couches
					// Recherche dans toutes les couches d'une zone ayant le m?me nom
					int nbLayers = layers.Count;
					for (int curLayer = 0; curLayer < nbLayers; ++curLayer)
					{
						LArea zone = layers[curLayer].Areas.Area(name);
						if (zone.Exists())
						{
							LStrokes strokes = zone.Strokes;
							// On ne lance une reconnaissance que s'il y a du trait
							if (strokes.Count > 0)
							{
								// Later layers are fed only while the engine answers
								// RETURN_ENOUGH_DATA. Any other final code from the last stroke,
								// including RETURN_OK, stops the layer scan.
								returnType = FeedStrokesToRecognize(ref strokes, charHeight, width / charWidth, ref recognizedText);

								// V?rification de la reconnaissance partielle
								if (returnType != Ahr.ReturnTypeEnum.RETURN_ENOUGH_DATA)
								{
									// Sortie du for
									break;
								}
							}
						}
					}

					// Record finished
					// On termine l'alimentation
					returnType = m_ahr.RecognizeData();
					if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
					{
						// The buffer holds one slot per box plus one spare. For example, width 100
						// and charWidth 10 give 11 elements, while GetResults is told a maximum of
						// 10.
						ushort[] pCharText = new ushort[width / charWidth + 1];
						Ahr.ResultStruct result = m_ahr.GetResults(pCharText, (ushort)(width / charWidth));
						ProcessPartialResults(result, pCharText, ref recognizedText);
					}
				}
			}

			return recognizedText;
		}

		/// <summary>
		/// Get/Set the extended character set language
		/// </summary>
		public override IcrConst.CharSetLanguageEnum ExtendedCharSetLanguage
		{
			get
			{
				return m_charSetLang;
			}
			set
			{
				m_charSetLang = value;
			}
		}

		#endregion


		#region Config methods

		/// <summary>
		/// Config smartWriter engine
		/// </summary>
		/// <param name="width">Width of field</param>
		/// <param name="height">Height of field</param>
		/// <param name="left">Left of crop </param>
		/// <param name="top">Top of crop</param>
		/// <param name="charWidth">Width of character</param>
		/// <param name="charHeight">Height of character</param>
		/// <param name="filter">Filter to be used</param>
		/// <returns></returns>
		private Ahr.ReturnTypeEnum Config(int width, int height, int left, int top, int charWidth, int charHeight, IcrAdapter.CharFilter filter)
		{
			// Values returned by calls to wrapper
			Ahr.ReturnTypeEnum returnType = Ahr.ReturnTypeEnum.RETURN_MODULE_ERROR;

			// Configuration de la segmentation
			Ahr.BoxInfoStruct box = new Ahr.BoxInfoStruct();
			box.cxBox = charWidth * SCALE_FACTOR;
			box.cyBox = charHeight * SCALE_FACTOR;
			box.cyBase = box.cyBox;
			box.cySize = box.cyBox;
			box.xOrigin = left * SCALE_FACTOR;
			// The y origin is inverted against the character height, matching the maxY - y flip
			// applied to every point. For example, charHeight 10 and top 2 give (10 - 2) *
			// SCALE_FACTOR.
			box.yOrigin = (charHeight - top) * SCALE_FACTOR;
			// Integer division drops any partial box. For example, width 105 and charWidth 10 give
			// 10 boxes. A zero charWidth throws DivideByZeroException here and again in
			// RecognizeIcrField.
			box.cHorzBoxes = width / charWidth;
			box.cVertBoxes = 1;
			returnType = m_ahr.SetSegmentation(Ahr.SegTypeEnum.BOXED_SEG, box);
			if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
			{
				// Configuration des filtres de caract?res
				uint filterType = 0;
				// Filters other than DigitsOnly and Upper leave filterType at 0.
				switch (filter)
				{
					case CharFilter.DigitsOnly:
						filterType = (uint)Ahr.CharFilterEnum.RECO_FILTER_DIGITS_ONLY;
						break;
					case CharFilter.Upper:
						filterType = (uint)Ahr.CharFilterEnum.RECO_FILTER_ALPHA_UPPER;
						break;
				}

				// No filter for engine
				Ahr.CodeRangeType[] codeRange = null;
				ushort rangeCount = 0;

				// One code range entry is always passed. rangeCount is 0, so it is element 0, with
				// start and end set to 0.
				codeRange = new Ahr.CodeRangeType[rangeCount + 1];
				Ahr.LangEnum language = Ahr.LangEnum.USE_CODERANGE_TABLE;

				switch(m_charSetLang)
				{
					case IcrConst.CharSetLanguageEnum.ANSI: 
						language = Ahr.LangEnum.LANG_ANY_HMM_USER;
						break;
					case IcrConst.CharSetLanguageEnum.JAPANESE:
						language = Ahr.LangEnum.LANG_JAPANESE_HMM_BASIC;
						break;
					case IcrConst.CharSetLanguageEnum.KOREAN:
						language = Ahr.LangEnum.LANG_KOREAN_HMM_BASIC;
						break;
					case IcrConst.CharSetLanguageEnum.SIMPLIFIED_CHINESE:
						language = Ahr.LangEnum.LANG_SIMPLIFIED_CHINESE_HMM_BASIC;
						break;
					case IcrConst.CharSetLanguageEnum.TRADITIONAL_CHINESE:
						language = Ahr.LangEnum.LANG_TRADITIONAL_CHINESE_HMM_BASIC;
						break;
					default:
						language = Ahr.LangEnum.USE_CODERANGE_TABLE;
						break;
				}

				codeRange[rangeCount].start = 0;
				codeRange[rangeCount].end = 0;

				// Each setting is applied only if the previous one returned RETURN_OK. The first
				// failing code is the one returned.
				returnType = m_ahr.SetLanguages(language);
				if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
				{
					returnType = m_ahr.SetConstraint(filterType, codeRange);
					if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
					{
						// The maximum x and y use the same scaling as the points, at the field's
						// right and bottom edges.
						returnType = m_ahr.SetMaxXY((left + width) * SCALE_FACTOR, (top + height) * SCALE_FACTOR);
						if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
						{
							returnType = m_ahr.SetLing(true);
							if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
							{
								returnType = m_ahr.SetDrift(false);
								if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
								{
									returnType = m_ahr.SetEnableNewLine(false);
								}
							}
						}
					}
				}
			}

			return returnType;
		}

		/// <summary>
		/// Feed SmartWriter icr engine with strokes to be recognized
		/// </summary>
		/// <param name="strokes">Strokes</param>
		/// <param name="maxY">Maximum of Y value</param>
		/// <param name="maxNbChars">Max number of chars to recognize</param>
		/// <param name="recognizedText">Texte desassembl?</param>
		/// <returns>Return code from recognition engine</returns>
		private Ahr.ReturnTypeEnum FeedStrokesToRecognize(ref LStrokes strokes, int maxY, int maxNbChars, ref string recognizedText)
		{
			// Values returned by calls to wrapper
			Ahr.ReturnTypeEnum returnType = Ahr.ReturnTypeEnum.RETURN_MODULE_ERROR;

			int nbStrokes = strokes.Count;

			ushort[] pCharText = new ushort[maxNbChars + 1];

			for (int curStroke = 0; curStroke < nbStrokes; ++curStroke)
			{
				// Alimentation pour reconnaissance
				// On r?cup?re les points du trait
				LStroke stroke = strokes[curStroke];
				// On g?re le trait point par point
				float[] x = stroke.Points.XCoords;
				float[] y = stroke.Points.YCoords;

				// Security
				if (x.GetLength(0) == y.GetLength(0))
				{
					// On envoie point par point ? l'ICR
					// On enregistre les coord x et y
					for (int curPoint = 0; curPoint < x.GetLength(0); ++curPoint)
					{
						// The y axis is flipped against maxY, which the caller passes as
						// charHeight, and both axes are scaled. For example, maxY 10 and y 2.5
						// send (7.5 * SCALE_FACTOR) rounded by Convert.ToInt32, which rounds
						// halves to even.
						returnType = m_ahr.AddPoint(Convert.ToInt32(x[curPoint] * SCALE_FACTOR), Convert.ToInt32((maxY - y[curPoint]) * SCALE_FACTOR));
						if (returnType != Ahr.ReturnTypeEnum.RETURN_OK)
						{
							// Sortie du for
							break;
						}
					}


					// Security
					if (x.GetLength(0) > 0)
					{
						// On indique ? l'ICR que le trait est termin?
						returnType = m_ahr.EndOfStroke();
						if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
						{
							// R?cup?ration partielle
							Ahr.ResultStruct result = m_ahr.GetResults(pCharText, (ushort)maxNbChars);
							ProcessPartialResults(result, pCharText, ref recognizedText);
						}
						else if (returnType != Ahr.ReturnTypeEnum.RETURN_ENOUGH_DATA)
						{
							// Sortie du for
							break;
						}
					}
				}
			}

			// If no stroke sent anything, RETURN_MODULE_ERROR is returned.
			return returnType;
		}

		/// <summary>
		/// Process partial results
		/// </summary>
		/// <param name="result">Return from Wrapped ICR engine</param>
		/// <param name="text">Recognized text with shortcuts</param>
		/// <param name="recognizedText">Text with removed shortcuts</param>
		private void ProcessPartialResults(Ahr.ResultStruct result, ushort[] text, ref string recognizedText)
		{
			ushort nbPrevSpaces = 0;
			// Remplissage de la chaine avec des espaces si besoin
			if (result.FirstBoxIndex > recognizedText.Length)
			{
				nbPrevSpaces = (ushort)recognizedText.Length;
				while (nbPrevSpaces < result.FirstBoxIndex)
				{
					recognizedText += CHAR_WHITE_SPACE;
					nbPrevSpaces++;
				}
			}

			nbPrevSpaces = 0;
			// On ins?re les caract?res reconnus dans le bon ordre
			while (nbPrevSpaces < result.Res)
			{
				// A zero code leaves whatever character already sits at that box.
				if (text[nbPrevSpaces] != 0)
				{
					// A box already present in the text is overwritten in place; a box past the
					// end is appended.
					if (result.FirstBoxIndex + nbPrevSpaces < recognizedText.Length)
					{
						recognizedText = recognizedText.Substring(0, result.FirstBoxIndex + nbPrevSpaces) +
						Convert.ToChar(text[nbPrevSpaces]) +
						recognizedText.Substring(result.FirstBoxIndex + nbPrevSpaces + 1,
						recognizedText.Length - (result.FirstBoxIndex + nbPrevSpaces + 1));
					}
					else
					{
						recognizedText += Convert.ToChar(text[nbPrevSpaces]);
					}
				}

				nbPrevSpaces++;
			}
		}

		#endregion


		#region Training methods

		/// <summary>
		/// Is this engine trainable
		/// </summary>
		/// <returns>True if engine is trainable</returns>
		public override bool IsTrainable()
		{
			return true;
		}

		/// <summary>
		/// Is ICR engine trained
		/// </summary>
		/// <returns></returns>
		public override bool IsTrained()
		{
			return m_isTrained;
		}

		/// <summary>
		/// Remove training if any for this engine
		/// </summary>
		public override void DisableTraining()
		{
			// Remove library file
			string fileName = LibraryFileName;
			// Only the file and m_isTrained change. The library already loaded in the running
			// engine is left as is until the next StartEngine with no file.
			if (System.IO.File.Exists(fileName))
			{
				System.IO.File.Delete(fileName);
			}

			// Values for next initialization
			m_isTrained = false;
		}

		/// <summary>
		/// Train ICR engine with one character
		/// </summary>
		/// <param name="strokes">Stroke(s) to train</param>
		/// <param name="charToTrain">Character to train</param>
		/// <param name="height">Total letter heigth (to invert y axis)</param>
		/// <param name="width">Width of field</param>
		/// <param name="left">Left position of field</param>
		/// <param name="top">Top position of field</param>
		/// <returns>True if success</returns>
		protected override bool Train(ref LStrokes strokes, char charToTrain, int width, int height, int left, int top)
		{
			// Values returned by calls to wrapper
			Ahr.ReturnTypeEnum returnType = m_ahr.StartTraining();
			// A full library is enlarged once and training restarted. A second failure is reported
			// as false.
			if (returnType == Ahr.ReturnTypeEnum.RETURN_LIBRARY_FULL)
			{
				returnType = m_ahr.EnlargeLibrary();
				if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
				{
					returnType = m_ahr.StartTraining();
				}
			}

			if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
			{
				returnType = FeedStrokesToTrain(ref strokes, height);
				if (returnType == Ahr.ReturnTypeEnum.RETURN_OK)
				{
					// Alimentation termin?e
					returnType = m_ahr.FinishTraining(Convert.ToUInt16(charToTrain));
				}
			}

			return (returnType == Ahr.ReturnTypeEnum.RETURN_OK);
		}

		/// <summary>
		/// Save all training
		/// </summary>
		/// <returns>True if sucess</returns>
		protected override bool SaveTraining()
		{
			bool returnCode = false;

			// Path of library
			sbyte[] pUserFile = StringToSByte(LibraryFileName);
			// The library is saved to the same path StartEngine loads from.
			returnCode = (m_ahr.SaveLibrary(pUserFile) == Ahr.ReturnTypeEnum.RETURN_OK);

			return returnCode;
		}

		#endregion


		/// <summary>
		/// Feed SmartWriter engine to train with strokes
		/// </summary>
		/// <param name="strokes">Strokes to train</param>
		/// <param name="maxY">Maximum of Y</param>
		/// <returns>Return code from recognition engine</returns>
		private Ahr.ReturnTypeEnum FeedStrokesToTrain(ref LStrokes strokes, int maxY)
		{
			// Values returned by calls to wrapper
			Ahr.ReturnTypeEnum returnType = Ahr.ReturnTypeEnum.RETURN_MODULE_ERROR;

			int nbStrokes = strokes.Count;
			for (int curStroke = 0; curStroke < nbStrokes; ++curStroke)
			{
				// On r?cup?re les points du trait
				LStroke stroke = strokes[curStroke];
				// On g?re le trait point par point
				float[] x = stroke.Points.XCoords;
				float[] y = stroke.Points.YCoords;

				// Security
				if (x.GetLength(0) == y.GetLength(0))
				{
					// On envoie point par point ? l'ICR
					// On enregistre les coord x et y
					for (int curPoint = 0; curPoint < x.GetLength(0); ++curPoint)
					{
						returnType = m_ahr.AddPoint(Convert.ToInt32(x[curPoint] * SCALE_FACTOR), Convert.ToInt32((maxY - y[curPoint]) * SCALE_FACTOR));
						if (returnType != Ahr.ReturnTypeEnum.RETURN_OK)
						{
							// Sortie du for
							break;
						}
					}

					// Security
					if (x.GetLength(0) > 0)
					{
						// On indique ? l'ICR que le trait est termin?
						returnType = m_ahr.EndOfStroke();
						// Unlike recognition, any code other than RETURN_OK at end of stroke stops
						// training input.
						if (returnType != Ahr.ReturnTypeEnum.RETURN_OK)
						{
							// Sortie du for
							break;
						}
					}
				}
			}

			return returnType;
		}





		/// <summary>
		/// Invoke SmartWriter api
		/// </summary>
		private Ahr m_ahr;

	}
}
