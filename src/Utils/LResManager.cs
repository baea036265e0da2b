using System;
using System.Globalization;

namespace Calbelia.Pen.Utils
{
	/// <summary>
	/// Formats of the pen software
	/// </summary>
	public sealed class LResManager
	{
		/// <summary>
		/// Culture-independent format of the values the software keeps
		/// </summary>
		public static IFormatProvider InternalFormat
		{
			get
			{
				return CultureInfo.InvariantCulture;
			}
		}
	}
}
