using System.Xml;

namespace Example
{
	/// <summary>
	/// Builds the sample IED's SCL file from example\data as the configuration tool does.
	/// Run from the repository root: Example.exe OUT.xml [MIMIC.xml]
	/// </summary>
	class Example
	{
		static void Main(string[] args)
		{
			string sFolder = "example\\data\\Library\\Functions\\Communication\\Feeder\\";
			string[] aApplicationFunctions = new string[] {
				sFolder + "CBControl.xml", sFolder + "DCControl.xml", sFolder + "FBDescription.xml" };
			string[] aSystemFunctions = new string[] { sFolder + "SysFunction.xml" };
			SCLFileGenerator.SCLFileGenerator generator = new SCLFileGenerator.SCLFileGenerator();
			XmlDocument dSCL;

			if (args.Length > 1)
				dSCL = generator.CreateSCLFile(aApplicationFunctions, aSystemFunctions, "FEEDER1_SCL", "FEEDER1",
					"FeederIED", "1.0", "", "FeederIED", true, true, new MIMIC.MIMICDecoder(args[1]), "1", "2003");
			else
				dSCL = generator.CreateSCLFile(aApplicationFunctions, aSystemFunctions, "FEEDER1_SCL", "FEEDER1",
					"FeederIED", "1.0", "", "FeederIED", true, true, "1", "2003");
			dSCL.Save(args[0]);
		}
	}
}
