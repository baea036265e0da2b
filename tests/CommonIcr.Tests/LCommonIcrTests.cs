using System;
using System.IO;
using Calbelia.Pen.CommonIcr;
using Calbelia.Pen.Document;
using Xunit;

namespace Calbelia.Pen.CommonIcr.Tests
{
	/// <summary>
	/// The jobs of LCommonIcr, as the pen application calls them, each on fresh settings and library folders
	/// </summary>
	public sealed class LCommonIcrTests : IDisposable
	{
		/// <summary>
		/// Training form whose last stroke is not the tick in Done
		/// </summary>
		private const string DONE_NOT_LAST = "<document activity=\"Train\"><paper>"
			+ "<area name=\"icrt1_l\" type=\"ICR\" width=\"40\" height=\"40\"/><area name=\"done\" width=\"20\" height=\"20\"/></paper>"
			+ "<layer><area name=\"done\"><stroke time=\"1\">2,10 8,18 18,2</stroke></area>"
			+ "<area name=\"icrt1_l\"><stroke time=\"2\">12,5 12,35 30,35</stroke></area></layer></document>";

		public LCommonIcrTests()
		{
			// the settings and library folders lie under the application-data folder
			m_folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_folder);
			// the pen application runs from the folder that holds ArtHwr.dll
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		}

		public void Dispose()
		{
			LCommonIcr.StopEngine();
			if (Directory.Exists(m_folder))
			{
				Directory.Delete(m_folder, true);
			}
		}

		[Fact]
		public void StartEngine_RunsNewUntrainedLibrary_UntilStopEngine()
		{
			LDocument form = Load("form.pen");
			Assert.False(LCommonIcr.Recognize(ref form));

			Assert.True(LCommonIcr.StartEngine());
			Assert.True(LCommonIcr.IsRunning());
			Assert.False(LCommonIcr.IsTrained());
			Assert.True(LCommonIcr.IsTrainable());
			Assert.Equal("smARTwriter", LCommonIcr.EngineId);
			Assert.Equal("1.0.0.0", LCommonIcr.EngineVersion);

			LCommonIcr.StopEngine();
			Assert.False(LCommonIcr.IsRunning());
		}

		[Fact]
		public void Train_OnlyWhenDoneIsTickedLast()
		{
			LCommonIcr.StartEngine();
			LDocument notDoneLast = LoadText(DONE_NOT_LAST);
			Assert.False(LCommonIcr.Recognize(ref notDoneLast));
			Assert.False(LCommonIcr.IsTrained());
			Assert.False(File.Exists(LibraryFileName));

			Assert.True(Train());
			Assert.True(LCommonIcr.IsTrained());
			Assert.True(DateTime.Now - LCommonIcr.GetLastTrainedDateTime() < TimeSpan.FromMinutes(1));
			Assert.True(File.Exists(LibraryFileName));
		}

		[Fact]
		public void Recognize_AfterTraining_FillsIcrFields()
		{
			LCommonIcr.StartEngine();
			Train();

			LDocument form = Load("form.pen");
			Assert.True(LCommonIcr.Recognize(ref form));
			// the same O in both fields: a letter in the upper field, a digit in the digit field; the third box is blank
			Assert.Equal("LOT", form.Icr.Fields.Field("name").Text);
			Assert.Equal("10 7", form.Icr.Fields.Field("number").Text);
			Assert.Equal("smARTwriter", form.Icr.Engine);
		}

		[Fact]
		public void StartEngine_LoadsSavedLibrary_AndDropsAFileThatIsNotOne()
		{
			LCommonIcr.StartEngine();
			Train();
			LCommonIcr.StopEngine();

			LCommonIcr.StartEngine();
			Assert.True(LCommonIcr.IsTrained());
			LDocument form = Load("form.pen");
			LCommonIcr.Recognize(ref form);
			Assert.Equal("LOT", form.Icr.Fields.Field("name").Text);
			LCommonIcr.StopEngine();

			File.WriteAllText(LibraryFileName, "not a library");
			Assert.True(LCommonIcr.StartEngine());
			Assert.False(LCommonIcr.IsTrained());
			Assert.False(File.Exists(LibraryFileName));

			// a user folder whose name is not ASCII keeps its library across a restart
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_folder, "Łukasz"));
			Assert.True(Train());
			LCommonIcr.StopEngine();
			Assert.True(LCommonIcr.StartEngine());
			Assert.True(LCommonIcr.IsTrained());
		}

		[Fact]
		public void DisableTraining_IsDelayedWhileRunning_AndDoneAtOnceWhileStopped()
		{
			LCommonIcr.StartEngine();
			Train();
			LCommonIcr.DisableTraining();
			Assert.True(File.Exists(LibraryFileName));
			LCommonIcr.StopEngine();
			LCommonIcr.StartEngine();
			Assert.False(LCommonIcr.IsTrained());
			Assert.False(File.Exists(LibraryFileName));

			Train();
			LCommonIcr.StopEngine();
			LCommonIcr.DisableTraining();
			Assert.False(LCommonIcr.IsTrained());
			Assert.False(File.Exists(LibraryFileName));
		}

		[Fact]
		public void CharSetLanguage_IsKeptAcrossRestart()
		{
			Assert.Equal(IcrConst.CharSetLanguageEnum.CharSetLatinLanguages, LCommonIcr.GetCharSetLanguage());
			LCommonIcr.StartEngine();
			LCommonIcr.SetCharSetLanguage(IcrConst.CharSetLanguageEnum.KOREAN);
			LCommonIcr.StopEngine();

			LCommonIcr.StartEngine();
			Assert.Equal(IcrConst.CharSetLanguageEnum.KOREAN, LCommonIcr.GetCharSetLanguage());
		}

		private static bool Train()
		{
			LDocument training = Load("training.pen");
			return LCommonIcr.Recognize(ref training);
		}

		private static LDocument Load(string fileName)
		{
			return new LDocument(Path.Combine(AppContext.BaseDirectory, fileName));
		}

		private LDocument LoadText(string text)
		{
			string fileName = Path.Combine(m_folder, "document.pen");
			Directory.CreateDirectory(m_folder);
			File.WriteAllText(fileName, text);
			return new LDocument(fileName);
		}

		private string LibraryFileName
		{
			get
			{
				return Path.Combine(m_folder, "Calbelia", "ICRLibrary", "UserModels.lbr");
			}
		}

		private string m_folder;
	}
}
