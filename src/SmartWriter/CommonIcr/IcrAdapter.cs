/*
 * Abstract base for the handwriting recognition engines, with shared logic for filling a
 * document's ICR fields and for training from sample pages. Recognize walks every ICR area on the
 * paper, works out a character cell size from area attributes with paper attributes as fallback,
 * and picks a character filter from the area's text type. It then asks the subclass's
 * RecognizeIcrField for the text and stores it in the document's ICR field of the same name.
 * Train, when the document's done mark allows it, maps each training area name to one character
 * and feeds that area's strokes from every layer to the subclass Train overload. If any sample was
 * accepted it calls SaveTraining once. The constructor loads the extended character set language
 * from the registry into m_charSetLang.
 */
using System;
using System.Runtime.InteropServices;

namespace Calbelia.Pen.CommonIcr
{
	using Calbelia.Pen.Document;
	using Calbelia.Pen.Utils;

	internal abstract class IcrAdapter
	{
		protected const char CHAR_WHITE_SPACE = ' ';

		protected const int SCALE_FACTOR = 8; // do not change this value

		/// <summary>
		/// Each flag is a distinct bit so the flags can be ORed into CharFilter values.
		/// </summary>
		private const byte FLAGS_DIGITS = 1;   
		private const byte FLAGS_LOWER_CASE_LETTERS = 2;    
		private const byte FLAGS_UPPER_CASE_LETTERS = 4;
		private const byte FLAGS_SYMBOLS = 8;	    

		/// <summary>
		/// Upper is 1 | 4 | 8 = 13: digits, upper case letters and symbols, without the lower case
		/// bit 2.
		/// </summary>
		protected enum CharFilter : byte
		{
			////
			// NOTE: do not remove DigitsOnly value
			//       used in recognize place and date
			////
			DigitsOnly = FLAGS_DIGITS,

			////
			// NOTE: do not remove Upper value
			//       used in recognize place and date
			////
			Upper = FLAGS_DIGITS | FLAGS_UPPER_CASE_LETTERS | FLAGS_SYMBOLS,
		}

		public abstract string Id
		{
			get;
		}

		public abstract string Version
		{
			get;
		}

		public abstract bool StartEngine();

		public abstract void StopEngine();

		public abstract bool IsRunning();

		/// <summary>
		/// Does nothing, and leaves doc.Icr.Engine unchanged, when the document has no layers.
		/// Every ICR area gets a field entry, even when recognition is skipped.
		/// </summary>
		public virtual void Recognize(ref LDocument doc)
		{
			// Get field from icr annotations.
			LLayers layers = doc.Layers;
			if(layers.Count > 0)
			{
				// loop each icr fields areas
				// use default dimension
				int defCharWidth, defCharHeight;
				// Paper-wide sizes act as defaults for every area; GetCharSize yields 0,0 when
				// they are absent or unreadable.
				GetCharSize( doc.Paper.CustAttribs.CustAttrib( "char-width" ), doc.Paper.CustAttribs.CustAttrib( "char-height" ), out defCharWidth, out defCharHeight );

				string [] areas = doc.Paper.GetAreas(DocumentConst.AreaTypeEnum.ICR);
				foreach(string area in areas)
				{
					// loop each icr fields in document
					string IcrFieldText = string.Empty;
					LAreaInfo info = doc.Paper.Areas.Area( area );

					// read custom attribut; char-width or char-height
					int charWidth, charHeight;
					// Because GetCharSize zeroes both values when either attribute is missing or
					// bad, an area usually falls back for both dimensions at once. For example,
					// char-width "40" with char-height "abc" gives 0,0, so both paper defaults
					// apply.
					GetCharSize( info.CustAttribs.CustAttrib( "char-width" ), info.CustAttribs.CustAttrib( "char-height" ), out charWidth, out charHeight );
					if( charWidth == 0 ) charWidth = defCharWidth;
					if( charHeight == 0 ) charHeight = defCharHeight;

					// read custom attribut; text-type
					string textType = "upper";
					// A missing attribute, or an exception while reading its value, keeps the
					// "upper" default.
					LCustomAttribute custAttribTextType = info.CustAttribs.CustAttrib( "text-type" );
					if( custAttribTextType.Exists() )
					{
						try
						{
							textType = custAttribTextType.Value;
						}
						catch( Exception )
						{
						}
					}
					CharFilter charFilter = CharFilter.Upper;
					// Any text-type other than "digit" or "upper" falls through and keeps the
					// Upper filter.
					switch( textType )
					{
						case "digit" :
							charFilter = CharFilter.DigitsOnly;
							break;

						case "upper" :
							charFilter = CharFilter.Upper;
							break;
					}

					// With no usable size at either level, the engine is not called and the field
					// text is written as an empty string. Any earlier text in that field is
					// overwritten.
					if( charWidth != 0 && charHeight != 0 )
					{
						// The whole area's width and height are passed, with left and top both 0.
						IcrFieldText = this.RecognizeIcrField(
							ref layers,
							area,
							info.Width,
							info.Height,
							0,
							0,
							charWidth,
							charHeight,
							charFilter
							);
					}

					// update field element
					if(doc.Icr.Fields.Field(area).Exists() == false)
						doc.Icr.Fields.Add(area);

					// The field is created first if absent, so this assignment always targets an
					// existing field.
					doc.Icr.Fields.Field(area).Text = IcrFieldText;
				}

				//Updated doc.Icr.Engine to differentiate between the engines that have different capabilities
				doc.Icr.Engine = this.Id;
			}
		}

		/// <summary>
		/// Both attributes must exist. If either Convert.ToInt32 call throws, both outputs become
		/// 0, and 0 is what callers test for "not set". Negative or zero values are passed through
		/// unchanged.
		/// </summary>
		private void GetCharSize( LCustomAttribute custAttribCharWidth, LCustomAttribute custAttribCharHeight, out int width, out int height )
		{
			if( custAttribCharWidth.Exists() && custAttribCharHeight.Exists() )
			{
				try
				{
					width = Convert.ToInt32( custAttribCharWidth.Value );
					height = Convert.ToInt32( custAttribCharHeight.Value );
				}
				catch( Exception )
				{
					width = 0;
					height = 0;
				}
			}
			else
			{
				width = 0;
				height = 0;
			}
		}

		/// <summary>
		/// Subclasses return the recognized text for one named area of the layers, limited by the
		/// given filter and cell size.
		/// </summary>
		protected abstract string RecognizeIcrField(
			ref LLayers layers,
			string name,
			int width,
			int height,
			int left,
			int top,
			int charWidth,
			int charHeight,
			CharFilter filter
			);

		/// <summary>
		/// Left for subclasses to maintain. In this class m_isTrained is only ever set from false
		/// to true, by Train.
		/// </summary>
		protected bool m_isRunning = false;
		protected bool m_isTrained = false;
		/// <summary>
		/// The Latin default is replaced by the registry value in the constructor.
		/// </summary>
		protected IcrConst.CharSetLanguageEnum m_charSetLang = IcrConst.CharSetLanguageEnum.CharSetLatinLanguages;

		/// <summary>
		/// LCommonIcr.SetCharSetLanguage assigns this on the live engine after writing the same
		/// value to the registry.
		/// </summary>
		public abstract IcrConst.CharSetLanguageEnum ExtendedCharSetLanguage
		{
			get;
			set;
		}

		/// <summary>
		/// The registry dword is cast straight to the enum, so the stored number decides the
		/// language.
		/// </summary>
		internal IcrAdapter()
		{
			//
			// reads registry
			//
			// char set (latin, cyrillic)
			LRegManager.RegValue regvalCharSetLang = new LRegManager.RegValue();
			LRegManager.GetSetValue(
				LRegManager.RegEnum.ICR_EXTENDED_CHARSET,
				LRegManager.RegOpEnum.MODEREAD,
				ref regvalCharSetLang );

			m_charSetLang = (IcrConst.CharSetLanguageEnum)regvalCharSetLang.dw;
		}

		public abstract bool IsTrainable();

		public abstract bool IsTrained();

		public abstract void DisableTraining();

		/// <summary>
		/// Returns true only if at least one stroke set was accepted by the Train overload and
		/// SaveTraining then succeeded. It returns false at once when the done check fails or there
		/// are no layers.
		/// </summary>
		public virtual bool Train(ref LDocument doc)
		{
			bool bDone = false;

			// Training runs only when this check on the document's embedded tags passes.
			if( LEditableEmbeddedTags.DoneIsCheckedLast(ref doc) )
			{
				// Get field from icr annotations.
				int nLayers = doc.Layers.Count;
				if( nLayers > 0 )
				{
					// loop each icr fields areas on the paper
					string[] areas = doc.Paper.GetAreas(DocumentConst.AreaTypeEnum.ICR); 
					// Areas whose names are not in the GetCharCode table map to (char)0 and are
					// skipped for every layer.
					foreach(string area in areas)
					{
						// loop each icr fields in document
						for( int i=0; i<nLayers; i++)
						{
							// get character code
							char CharCode = this.GetCharCode(area);
							if(CharCode != (char)0)
							{
								LLayer layer = doc.Layers[i];
								LArea layerArea = layer.Areas.Area(area);
								if(layerArea.Exists())
								{
									// get stroke text
									LStrokes strokes = layerArea.Strokes;
									if(strokes.Count > 0)
									{
										LAreaInfo areaInfo = doc.Paper.Areas.Area(area);
										// Each layer's strokes for the area are trained with the
										// paper area's full width and height, offset 0,0. One
										// accepted sample is enough to mark the run done.
										if( this.Train( ref strokes, CharCode, areaInfo.Width, areaInfo.Height, 0, 0 ) )
										{
											bDone = true;
										}
									}  
								} // if(layerArea.Exists())
							} // if(CharCode != 0)
						} // for(i - layers)		
					} // foreach(string area in areas)		
					
					// backing up the training pen
					if( bDone )
					{
						// The training is saved once after all areas and layers; a failed save
						// turns the result back to false.
						bDone = this.SaveTraining();
					}
				} // if( nLayers > 0 )
			} // if( LEditableEmbeddedTags.DoneIsCheckedLast(ref doc) )

			// Latches: a failed later run never clears an earlier success.
			if( !m_isTrained )
				m_isTrained = bDone;

			return bDone;
		}

		////
		// GetCharCode
		////
		// map translation between training field names and character codes. This table map ICRA
		// validation character set to unicode character set.
		////
		private char GetCharCode(string name)
		{
			char CharCode = (char)0;
			switch(name)
			{
					// Latin alphabet

				case "icrt1_a":
				case "icrt2_a":
					CharCode = 'A';
					break;

				case "icrt1_b":
				case "icrt2_b":
					CharCode = 'B';
					break;

				case "icrt1_c":
				case "icrt2_c":
					CharCode = 'C';
					break;

				case "icrt1_d":
				case "icrt2_d":
					CharCode = 'D';
					break;

				case "icrt1_e":
				case "icrt2_e":
					CharCode = 'E';
					break;

				case "icrt1_f":
				case "icrt2_f":
					CharCode = 'F';
					break;

				case "icrt1_g":
				case "icrt2_g":
					CharCode = 'G';
					break;

				case "icrt1_h":
				case "icrt2_h":
					CharCode = 'H';
					break;

				case "icrt1_i":
				case "icrt2_i":
					CharCode = 'I';
					break;

				case "icrt1_j":
				case "icrt2_j":
					CharCode = 'J';
					break;

				case "icrt1_k":
				case "icrt2_k":
					CharCode = 'K';
					break;

				case "icrt1_l":
				case "icrt2_l":
					CharCode = 'L';
					break;

				case "icrt1_m":
				case "icrt2_m":
					CharCode = 'M';
					break;

				case "icrt1_n":
				case "icrt2_n":
					CharCode = 'N';
					break;

				case "icrt1_o":
				case "icrt2_o":
					CharCode = 'O';
					break;

				case "icrt1_p":
				case "icrt2_p":
					CharCode = 'P';
					break;

				case "icrt1_q":
				case "icrt2_q":
					CharCode = 'Q';
					break;

				case "icrt1_r":
				case "icrt2_r":
					CharCode = 'R';
					break;

				case "icrt1_s":
				case "icrt2_s":
					CharCode = 'S';
					break;

				case "icrt1_t":
				case "icrt2_t":
					CharCode = 'T';
					break;

				case "icrt1_u":
				case "icrt2_u":
					CharCode = 'U';
					break;

				case "icrt1_v":
				case "icrt2_v":
					CharCode = 'V';
					break;

				case "icrt1_w":
				case "icrt2_w":
					CharCode = 'W';
					break;

				case "icrt1_x":
				case "icrt2_x":
					CharCode = 'X';
					break;

				case "icrt1_y":
				case "icrt2_y":
					CharCode = 'Y';
					break;

				case "icrt1_z":
				case "icrt2_z":
					CharCode = 'Z';
					break;

				case "icrt1_zero":
				case "icrt2_zero":
					CharCode = '0';
					break;

				case "icrt1_one":
				case "icrt2_one":
					CharCode = '1';
					break;

				case "icrt1_two":
				case "icrt2_two":
					CharCode = '2';
					break;

				case "icrt1_three":
				case "icrt2_three":
					CharCode = '3';
					break;

				case "icrt1_four":
				case "icrt2_four":
					CharCode = '4';
					break;

				case "icrt1_five":
				case "icrt2_five":
					CharCode = '5';
					break;

				case "icrt1_six":
				case "icrt2_six":
					CharCode = '6';
					break;

				case "icrt1_seven":
				case "icrt2_seven":
					CharCode = '7';
					break;

				case "icrt1_eight":
				case "icrt2_eight":
					CharCode = '8';
					break;

				case "icrt1_nine":
				case "icrt2_nine":
					CharCode = '9';
					break;

				case "icrt1_exclam":
				case "icrt2_exclam":
					CharCode = '!';
					break;

				case "icrt1_quotat":
				case "icrt2_quotat":
					CharCode = '\"';
					break;

				case "icrt1_number":
				case "icrt2_number":
					CharCode = '#';
					break;

				case "icrt1_dollar":
				case "icrt2_dollar":
					CharCode = '$';
					break;

				case "icrt1_percent":
				case "icrt2_percent":
					CharCode = '%';
					break;

				case "icrt1_ampersan":
				case "icrt2_ampersan":
					CharCode = '&';
					break;

				case "icrt1_apostr":
				case "icrt2_apostr":
					CharCode = '\'';
					break;

				case "icrt1_lparenth":
				case "icrt2_lparenth":
					CharCode = '(';
					break;

				case "icrt1_rparenth":
				case "icrt2_rparenth":
					CharCode = ')';
					break;

				case "icrt1_asterisk":
				case "icrt2_asterisk":
					CharCode = '*';
					break;

				case "icrt1_plus":
				case "icrt2_plus":
					CharCode = '+';
					break;

				case "icrt1_comma":
				case "icrt2_comma":
					CharCode = ',';
					break;

				case "icrt1_minus":
				case "icrt2_minus":
					CharCode = '-';
					break;

				case "icrt1_stop":
				case "icrt2_stop":
					CharCode = '.';
					break;

				case "icrt1_solidus":
				case "icrt2_solidus":
					CharCode = '/';
					break;

				case "icrt1_colon":
				case "icrt2_colon":
					CharCode = ':';
					break;

				case "icrt1_semicol":
				case "icrt2_semicol":
					CharCode = ';';
					break;

				case "icrt1_lessthan":
				case "icrt2_lessthan":
					CharCode = '<';
					break;

				case "icrt1_equals":
				case "icrt2_equals":
					CharCode = '=';
					break;

				case "icrt1_gterthan":
				case "icrt2_gterthan":
					CharCode = '>';
					break;

				case "icrt1_question":
				case "icrt2_question":
					CharCode = '?';
					break;

				case "icrt1_commerat":
				case "icrt2_commerat":
					CharCode = '@';
					break;

				case "icrt1_lowline":
				case "icrt2_lowline":
					CharCode = '_';
					break;

				case "icrt1_pound":
				case "icrt2_pound":
					CharCode = '£';
					break;

				case "icrt1_euro":
				case "icrt2_euro":
					CharCode = '€';
					break;

					// other 

				case "icrt1_adiaeres":
				case "icrt2_adiaeres":
					CharCode = 'Ä';
					break;

				case "icrt1_odiaeres":
				case "icrt2_odiaeres":
					CharCode = 'Ö';
					break;

				case "icrt1_udiaeres":
				case "icrt2_udiaeres":
					CharCode = 'Ü';
					break;

				case "icrt1_ss":
				case "icrt2_ss":
					CharCode = 'ß';
					break;

				case "icrt1_agrave":
				case "icrt2_agrave":
					CharCode = 'À';
					break;

				case "icrt1_acircum":
				case "icrt2_acircum":
					CharCode = 'Â';
					break;

				case "icrt1_ccedilla":
				case "icrt2_ccedilla":
					CharCode = 'Ç';
					break;

				case "icrt1_egrave":
				case "icrt2_egrave":
					CharCode = 'È';
					break;

				case "icrt1_eacute":
				case "icrt2_eacute":
					CharCode = 'É';
					break;

				case "icrt1_ecircum":
				case "icrt2_ecircum":
					CharCode = 'Ê';
					break;

				case "icrt1_ediaeres":
				case "icrt2_ediaeres":
					CharCode = 'Ë';
					break;

				case "icrt1_icircum":
				case "icrt2_icircum":
					CharCode = 'Î';
					break;

				case "icrt1_idiaeres":
				case "icrt2_idiaeres":
					CharCode = 'Ï';
					break;

				case "icrt1_ocircum":
				case "icrt2_ocircum":
					CharCode = 'Ô';
					break;

				case "icrt1_oe":
				case "icrt2_oe":
					CharCode = 'Œ';
					break;

				case "icrt1_ugrave":
				case "icrt2_ugrave":
					CharCode = 'Ù';
					break;
			}

			return CharCode;
			
		}

		/// <summary>
		/// Called by Train only after at least one sample was accepted; its result becomes Train's
		/// return value.
		/// </summary>
		protected abstract bool SaveTraining();
		
		/// <summary>
		/// Trains one stroke set as the given character inside the area box; returns whether the
		/// engine accepted it.
		/// </summary>
		protected abstract bool Train(ref LStrokes strokes, char charToTrain, int width, int height, int left, int top);
	}
} // Calbelia.Pen.CommonIcr
