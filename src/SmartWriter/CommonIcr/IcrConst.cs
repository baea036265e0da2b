namespace Calbelia.Pen.CommonIcr
{
	/// <summary>
	/// Constants of the ICR settings
	/// </summary>
	public sealed class IcrConst
	{
		/// <summary>
		/// Extended character set of the engine
		/// </summary>
		public enum CharSetLanguageEnum
		{
			CharSetLatinLanguages,
			ANSI,
			JAPANESE,
			KOREAN,
			SIMPLIFIED_CHINESE,
			TRADITIONAL_CHINESE
		}

		/// <summary>
		/// State of a training reset
		/// </summary>
		public enum DisableTrainingEnum
		{
			DONE,
			DELAYED
		}
	}
}
