using System;
using System.IO;
using Calbelia.Pen.CommonIcr;
using Calbelia.Pen.Document;

namespace Calbelia.Pen.IcrExample
{
	/// <summary>
	/// Hands the .pen files given to the ICR engine in their order, as the pen application does
	/// </summary>
	internal sealed class Program
	{
		private static void Main(string[] args)
		{
			// the pen application runs from the folder that holds ArtHwr.dll
			string[] fileNames = Array.ConvertAll(args, Path.GetFullPath);
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);

			Console.WriteLine("StartEngine: {0}", LCommonIcr.StartEngine());
			foreach (string fileName in fileNames)
			{
				LDocument doc = new LDocument(fileName);
				bool result = LCommonIcr.Recognize(ref doc);
				Console.WriteLine("{0} ({1}): {2}", Path.GetFileName(fileName), doc.EditableEmbeddedTags.Activity, result);
				if (doc.EditableEmbeddedTags.Activity == LEditableEmbeddedTags.ActivityEnum.Recognize)
				{
					foreach (string field in doc.Paper.GetAreas(DocumentConst.AreaTypeEnum.ICR))
					{
						Console.WriteLine("  {0}: \"{1}\"", field, doc.Icr.Fields.Field(field).Text);
					}
					Console.WriteLine("  engine: {0}", doc.Icr.Engine);
				}
			}

			Console.WriteLine("EngineId: {0}", LCommonIcr.EngineId);
			Console.WriteLine("EngineVersion: {0}", LCommonIcr.EngineVersion);
			Console.WriteLine("IsTrained: {0}", LCommonIcr.IsTrained());
			Console.WriteLine("LastTrained: {0}", LCommonIcr.GetLastTrainedDateTime());
			LCommonIcr.StopEngine();
		}
	}
}
