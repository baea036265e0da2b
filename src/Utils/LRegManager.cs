using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Calbelia.Pen.Utils
{
	/// <summary>
	/// Settings of the pen software, kept in a plain settings file in place of the registry
	/// </summary>
	public sealed class LRegManager
	{

		#region Constants

		/// <summary>
		/// Name of the settings file in the COMMONREGFILE folder
		/// </summary>
		private const string SETTINGS_FILE_NAME = "Settings.txt";

		/// <summary>
		/// Prefix of a number value in the settings file
		/// </summary>
		private const string DW_PREFIX = "dw:";

		/// <summary>
		/// Prefix of a string value in the settings file
		/// </summary>
		private const string SZ_PREFIX = "sz:";

		#endregion


		#region Types

		/// <summary>
		/// A setting's value: a number (dw) or a string (sz)
		/// </summary>
		public struct RegValue
		{
			public int dw;
			public string sz;
		}

		/// <summary>
		/// Settings keys
		/// </summary>
		public enum RegEnum
		{
			ICR_EXTENDED_CHARSET,
			ICR_TRAININGISCUMULATIVE,
			ICR_DISABLETRAINING,
			TRAININGDATETIME
		}

		/// <summary>
		/// Read or write a setting
		/// </summary>
		public enum RegOpEnum
		{
			MODEREAD,
			MODEWRITE
		}

		/// <summary>
		/// Folders of the pen software
		/// </summary>
		public enum SpecialFolderPathEnum
		{
			ICRLibrary,
			COMMONREGFILE
		}

		#endregion


		#region Methods

		/// <summary>
		/// Read (MODEREAD) or keep (MODEWRITE) the value of a setting
		/// </summary>
		/// <param name="key">Setting</param>
		/// <param name="op">Read or write</param>
		/// <param name="value">Value written, or filled with the value read</param>
		public static void GetSetValue(RegEnum key, RegOpEnum op, ref RegValue value)
		{
			string fileName = GetSpecialFolderPath(SpecialFolderPathEnum.COMMONREGFILE) + SETTINGS_FILE_NAME;
			Dictionary<string, string> values = new Dictionary<string, string>();
			if (File.Exists(fileName))
			{
				foreach (string line in File.ReadAllLines(fileName))
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
					{
						values[line.Substring(0, separator)] = line.Substring(separator + 1);
					}
				}
			}

			if (op == RegOpEnum.MODEWRITE)
			{
				if (value.sz != null)
				{
					values[key.ToString()] = SZ_PREFIX + value.sz;
				}
				else
				{
					values[key.ToString()] = DW_PREFIX + value.dw.ToString(CultureInfo.InvariantCulture);
				}

				List<string> lines = new List<string>();
				foreach (KeyValuePair<string, string> pair in values)
				{
					lines.Add(pair.Key + "=" + pair.Value);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(fileName));
				File.WriteAllLines(fileName, lines);
			}
			else
			{
				string stored;
				values.TryGetValue(key.ToString(), out stored);
				value.dw = 0;
				value.sz = null;
				if (stored != null && stored.StartsWith(SZ_PREFIX))
				{
					value.sz = stored.Substring(SZ_PREFIX.Length);
				}
				else if (stored != null)
				{
					value.dw = Int32.Parse(stored.Substring(DW_PREFIX.Length), CultureInfo.InvariantCulture);
				}
			}
		}

		/// <summary>
		/// Full path of a folder of the pen software, ending with the directory separator
		/// </summary>
		/// <param name="folder">Folder</param>
		/// <returns>Full path of the folder</returns>
		public static string GetSpecialFolderPath(SpecialFolderPathEnum folder)
		{
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Calbelia");
			if (folder == SpecialFolderPathEnum.ICRLibrary)
			{
				path = Path.Combine(path, "ICRLibrary");
			}

			return path + Path.DirectorySeparatorChar;
		}

		#endregion

	}
}
