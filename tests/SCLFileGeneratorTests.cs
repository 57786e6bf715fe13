/*
 * Runs the generator on the example function files much as the example program does, then checks
 * the result with XPath. Build saves each document to a temporary file and loads it back, so every
 * check sees the document as it reads from disk. BuildWithChangedSystemFile edits a copy of the
 * system function file before building. Select binds fixed prefixes to the namespaces the output
 * uses, and Text, Attributes, Texts and Component turn matches into strings for the assertions.
 * The static constructor must run first, because the function-file paths are relative to the
 * working directory.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

/// <summary>
/// The jobs of CreateSCLFile, run on example/data as the example program runs them.
/// </summary>
public class SCLFileGeneratorTests
{
	/// <summary>
	/// These are the same three application files and one system file, in the same order, that the
	/// example program passes.
	/// </summary>
	const string Folder = "example\\data\\Library\\Functions\\Communication\\Feeder\\";
	static readonly string[] Application = { Folder + "CBControl.xml", Folder + "DCControl.xml", Folder + "FBDescription.xml" };
	static readonly string[] SystemFunctions = { Folder + "SysFunction.xml" };

	static SCLFileGeneratorTests()
	{
		// The library takes paths relative to the working directory: run from the repository root.
		string sDirectory = AppDomain.CurrentDomain.BaseDirectory;
		// Climbs one parent folder at a time until the folder holding the solution file is found.
		// TrimEnd('/') drops a trailing slash so that GetDirectoryName returns the parent: for
		// example, ".../bin/Debug/" becomes ".../bin/Debug" and then ".../bin".
		while (!File.Exists(Path.Combine(sDirectory, "SCLFileGenerator.sln")))
			sDirectory = Path.GetDirectoryName(sDirectory.TrimEnd('/'));
		// The working directory belongs to the whole process, so this one change serves every test
		// in the run.
		Directory.SetCurrentDirectory(sDirectory);
	}

	/// <summary>
	/// Builds the document, saves it as the caller does and loads the saved file back.
	/// </summary>
	internal static XmlDocument Build(string[] aApplication = null, string[] aSystem = null, string sPCMObjectTypeName = "FeederIED",
		bool bMenus = true, bool bParameters = true, string sMimic = null, string sSchemaVersion = "2003")
	{
		SCLFileGenerator.SCLFileGenerator generator = new SCLFileGenerator.SCLFileGenerator();
		// A null argument means the standard file list, so tests only name what they change.
		aApplication = aApplication ?? Application;
		aSystem = aSystem ?? SystemFunctions;
		// The mimic overload is the only one that takes a MIMICDecoder, so sMimic chooses between
		// a default substation section and one drawn from the mimic.
		XmlDocument dSCL = sMimic == null
			? generator.CreateSCLFile(aApplication, aSystem, "FEEDER1_SCL", "FEEDER1", "FeederIED", "1.0", "", sPCMObjectTypeName,
				bMenus, bParameters, "1", sSchemaVersion)
			: generator.CreateSCLFile(aApplication, aSystem, "FEEDER1_SCL", "FEEDER1", "FeederIED", "1.0", "", sPCMObjectTypeName,
				bMenus, bParameters, new MIMIC.MIMICDecoder(sMimic), "1", sSchemaVersion);
		// Saving and reloading re-parses the output, so prefixes and namespace declarations are
		// checked as a reader of the saved file would see them. TheGroundLineIsInTheEsldNamespace
		// depends on this.
		string sPath = Path.GetTempFileName();
		try
		{
			dSCL.Save(sPath);
			XmlDocument dSaved = new XmlDocument();
			dSaved.Load(sPath);
			return dSaved;
		}
		finally
		{
			// The temporary file is deleted even when Save or Load throws.
			File.Delete(sPath);
		}
	}

	/// <summary>
	/// Builds from a changed copy of the system function file, saved to a temporary file.
	/// </summary>
	internal static XmlDocument BuildWithChangedSystemFile(Action<XmlDocument> change)
	{
		// Only the first system file is copied and changed. The application files stay the
		// standard ones, so any difference in the output comes from the edit.
		XmlDocument dSystem = new XmlDocument();
		dSystem.Load(SystemFunctions[0]);
		change(dSystem);
		string sPath = Path.GetTempFileName();
		try
		{
			dSystem.Save(sPath);
			// Build has read the temporary file completely by the time it returns, so the finally
			// block can delete it.
			return Build(aSystem: new[] { sPath });
		}
		finally
		{
			File.Delete(sPath);
		}
	}

	internal static XmlNodeList Select(XmlDocument dSCL, string sXPath)
	{
		// XPath 1.0 has no default namespace, so unprefixed names would match nothing in the SCL
		// namespace. Here s is bound only to the 2003 SCL namespace, which means queries on a 2006
		// document match nothing.
		XmlNamespaceManager manager = new XmlNamespaceManager(dSCL.NameTable);
		manager.AddNamespace("s", "http://www.iec.ch/61850/2003/SCL");
		manager.AddNamespace("c", "commonSA.dravevio.com");
		manager.AddNamespace("sxy", "http://www.iec.ch/61850/2003/SCLcoordinates");
		manager.AddNamespace("esld", "http://www.dravevio.com/61850/2006/SCL_SLD");
		return dSCL.SelectNodes(sXPath, manager);
	}

	internal static string Text(XmlDocument dSCL, string sXPath)
	{
		XmlNodeList nodes = Select(dSCL, sXPath);
		// Text demands exactly one match, and the failure message shows the XPath and how many
		// nodes it matched.
		Assert.True(nodes.Count == 1, sXPath + " matched " + nodes.Count + " nodes");
		// For an attribute match this returns its value; for an element it returns InnerText, the
		// joined text of all its descendants.
		return nodes[0] is XmlAttribute ? nodes[0].Value : nodes[0].InnerText;
	}

	const string LDevice = "/s:SCL/s:IED/s:AccessPoint/s:Server/s:LDevice";
	const string Templates = "/s:SCL/s:DataTypeTemplates";
	const string Bay = "/s:SCL/s:Substation[@name='TEMPLATE']/s:VoltageLevel[@name='3']/s:Bay";

	[Fact]
	public void MergesTheStandardFunctionFiles()
	{
		XmlDocument dSCL = Build();

		Assert.Equal("SCLFileGenerator ver 1.24", Text(dSCL, "/s:SCL/s:Header/@toolID"));
		// Only LNs that have an lnType attribute are listed, in document order across the merged
		// files.
		Assert.Equal(new[] { "GGIO", "LPHD", "MMXU", "CSWI", "XCBR", "CILO", "PTOC", "CSWI", "XSWI", "RFUF" },
			Attributes(Select(dSCL, LDevice + "/s:LN[@lnType]"), "lnClass"));
		Assert.Equal(new[] { "LPHD", "CSWI", "XCBR", "CSWI", "RFUF" },
			Attributes(Select(dSCL, LDevice + "/s:LN0/s:DataSet[@name='StatIed']/s:FCDA"), "lnClass"));
		Assert.Equal("StatIed", Text(dSCL, LDevice + "/s:LN0/s:ReportControl[@name='rcbStatIed']/@datSet"));
		Assert.Equal(1, Select(dSCL, Templates + "/s:LNodeType[@id='DCCTRL_XSWI']").Count);
		// The function files' own LLN0 node types are not carried over.
		Assert.Equal(0, Select(dSCL, Templates + "/s:LNodeType[@id='CBCTRL_LLN0']").Count);
		Assert.Equal(1, Select(dSCL, Templates + "/s:DOType[@id='DPC_1']").Count);
		Assert.Equal(1, Select(dSCL, Templates + "/s:EnumType[@id='Mod']").Count);
		Assert.Equal(1, Select(dSCL, Templates + "/s:EnumType[@id='ctlModel']").Count);
		// The NamPlt sAddr placeholder takes the last character of its own file's Header id.
		Assert.Equal("1", Text(dSCL, LDevice + "/s:LN[@lnClass='LPHD']/s:DOI[@name='NamPlt']/s:DAI/@sAddr"));
		Assert.Equal("3", Text(dSCL, LDevice + "/s:LN[@lnClass='XCBR']/s:DOI[@name='NamPlt']/s:DAI/@sAddr"));
		Assert.Equal("2", Text(dSCL, LDevice + "/s:LN[@lnClass='XSWI']/s:DOI[@name='NamPlt']/s:DAI/@sAddr"));
	}

	[Fact]
	public void AppliesTheMandatoryElementsTemplate()
	{
		XmlDocument dSCL = Build();

		// The LN0 data objects come from the mandatory-elements template, not from the function
		// files.
		Assert.Equal(new[] { "Beh", "Health", "Mod" }, Attributes(Select(dSCL, LDevice + "/s:LN0/s:DOI"), "name"));
		Assert.Equal(new[] { "Beh", "Health", "Mod" }, Attributes(Select(dSCL, Templates + "/s:LNodeType[@lnClass='LLN0']/s:DO"), "name"));
		Assert.Equal(new[] { "Beh", "NamPlt", "Pos" }, Attributes(Select(dSCL, Templates + "/s:LNodeType[@id='CBCTRL_CSWI']/s:DO"), "name"));
		Assert.Equal("FEEDER_GGIO", Text(dSCL, LDevice + "/s:LN[@lnClass='GGIO']/@lnType"));
		Assert.Equal(new[] { "Ind1" }, Attributes(Select(dSCL, Templates + "/s:LNodeType[@id='FEEDER_GGIO']/s:DO"), "name"));
		Assert.Equal("Health", Text(dSCL, LDevice + "/s:LN0/s:DataSet[@name='StatUrg']/s:FCDA/@doName"));
		// Of the generic DEL/WYE types only the one an LNodeType uses is added.
		Assert.Equal(1, Select(dSCL, Templates + "/s:DOType[@id='GenericSimpleWYE']").Count);
		Assert.Equal(0, Select(dSCL, Templates + "/s:DOType[@id='GenericSimpleDEL' or @id='GenericLimitDEL']").Count);
		// This counts every DAType in the document, not only the ones the template added.
		Assert.Equal(2, Select(dSCL, Templates + "/s:DAType").Count);
		// A template report control goes only to a data set that has none.
		Assert.Equal("rcbStatUrg", Text(dSCL, LDevice + "/s:LN0/s:ReportControl[@datSet='StatUrg']/@name"));
		Assert.Equal("rcbStatIed", Text(dSCL, LDevice + "/s:LN0/s:ReportControl[@datSet='StatIed']/@name"));
		Assert.Equal("Feeder", Text(dSCL, "/s:SCL/s:IED/s:Private[@type='FamilyTemplate']"));
	}

	[Fact]
	public void SetsTheDocumentIdentity()
	{
		XmlDocument dSCL = Build();

		Assert.Equal("FEEDER1_SCL", Text(dSCL, "/s:SCL/s:Header/@id"));
		Assert.Equal("1", Text(dSCL, "/s:SCL/s:Header/@version"));
		XmlElement eIED = (XmlElement)Select(dSCL, "/s:SCL/s:IED")[0];
		// The four attributes are joined into one string so that a single assertion reports all of
		// them. The manufacturer is not among Build's arguments.
		Assert.Equal("FEEDER1|FeederIED|1.0|DRAVEVIO", eIED.GetAttribute("name") + "|" + eIED.GetAttribute("type") + "|"
			+ eIED.GetAttribute("configVersion") + "|" + eIED.GetAttribute("manufacturer"));
		// The expected d values are the function name, the LN class and the data object name in
		// capitals, joined by underscores: CBCTRL, CSWI and Beh give CBCTRL_CSWI_BEH.
		Assert.Equal("SYSFUNC_LLN0_MOD", Text(dSCL, LDevice + "/s:LN0/s:DOI[@name='Mod']/s:DAI[@name='d']/s:Val"));
		// There are two CSWI nodes; inst 80 selects the one whose d value names CBCTRL.
		Assert.Equal("CBCTRL_CSWI_BEH", Text(dSCL, LDevice + "/s:LN[@lnClass='CSWI' and @inst='80']/s:DOI[@name='Beh']/s:DAI[@name='d']/s:Val"));
		Assert.Equal("DCCTRL_RFUF_NAMPLT", Text(dSCL, LDevice + "/s:LN[@lnClass='RFUF']/s:DOI[@name='NamPlt']/s:DAI[@name='d']/s:Val"));
		Assert.Equal("NA:PhyNam", Text(dSCL, LDevice + "/s:LN[@lnClass='LPHD']/s:DOI[@name='PhyNam']/s:DAI/@sAddr"));
		// Only RFUF, QVVR and RFLO are marked as non-standard.
		Assert.Equal("RFUF", Text(dSCL, LDevice + "/s:LN[s:DOI[@name='NamPlt']/s:DAI[@name='lnNs']]/@lnClass"));
		Assert.Equal("DRAVEVIO", Text(dSCL, LDevice + "/s:LN/s:DOI/s:DAI[@name='lnNs']/s:Val"));
		Assert.Equal("http://www.iec.ch/61850/2003/SCL", dSCL.DocumentElement.NamespaceURI);
		Assert.Equal("http://www.w3.org/2001/XMLSchema-instance", dSCL.DocumentElement.GetAttribute("xmlns:xsi"));
		Assert.Equal("http://www.iec.ch/61850/2003/SCL SCL.xsd", dSCL.DocumentElement.GetAttribute("schemaLocation"));
	}

	[Fact]
	public void AddsThePrivateFunctionDescriptions()
	{
		XmlDocument dSCL = Build();
		string sDescription = "/s:SCL/s:IED/s:Private[@type='DRAVEVIO_CommonSA_FBDescription']/c:SAObjects/c:Object[@type='Function']";
		string sFunctions = "/s:SCL/s:IED/s:Private[@type='DRAVEVIO_CommonSA_FunctionListDescriptions']/c:SAObjects/c:Object";

		Assert.Equal("PROT", Text(dSCL, sDescription + "/c:Name"));
		Assert.Equal(1, Select(dSCL, sDescription + "/c:Parameters").Count);
		Assert.Equal(1, Select(dSCL, sDescription + "/c:Menu").Count);
		Assert.Equal("FeederIED", Text(dSCL, "/s:SCL/s:IED/s:Private[@type='DRAVEVIO_PCMObjectTypeName']"));
		// Component strings take the form id:name-fbRevision. Id 1 is the system function, and ids
		// 2 to 4 are the application functions in file order.
		Assert.Equal("1:SYSFUNC-1", Component(dSCL, sFunctions + "[@type='SystemFunctions']", 0));
		Assert.Equal("2:CBCTRL-3", Component(dSCL, sFunctions + "[@type='ApplicationFunctions']", 0));
		Assert.Equal("3:DCCTRL-2", Component(dSCL, sFunctions + "[@type='ApplicationFunctions']", 1));
		Assert.Equal("4:PROT-4", Component(dSCL, sFunctions + "[@type='ApplicationFunctions']", 2));
		// The Private values are component ids from the function list. There are nine values for
		// the ten lnType LNs selected in MergesTheStandardFunctionFiles, so one of those LNs has
		// no reference.
		Assert.Equal(new[] { "1", "1", "2", "2", "2", "4", "3", "3", "3" },
			Texts(Select(dSCL, LDevice + "/s:LN[@lnType]/s:Private[@type='DRAVEVIO_CommonSA_FunctionInstanceRef']")));
	}

	[Fact]
	public void DropsMenuOrParametersWhenTheirFlagIsFalse()
	{
		// Only the menu flag is turned off, so the test shows that each flag acts on its own.
		XmlDocument dSCL = Build(bMenus: false, bParameters: true);
		string sDescription = "/s:SCL/s:IED/s:Private[@type='DRAVEVIO_CommonSA_FBDescription']/c:SAObjects/c:Object[@type='Function']";

		Assert.Equal(0, Select(dSCL, sDescription + "/c:Menu").Count);
		Assert.Equal(1, Select(dSCL, sDescription + "/c:Parameters").Count);
	}

	[Fact]
	public void BuildsTheDefaultSubstationSection()
	{
		XmlDocument dSCL = Build();

		Assert.Equal("20", Text(dSCL, "/s:SCL/s:Substation/s:VoltageLevel[@name='3']/s:Voltage[@multiplier='k' and @unit='V']"));
		Assert.Equal(new[] { "LLN0", "GGIO", "MMXU", "PTOC", "RFUF" }, Attributes(Select(dSCL, Bay + "[@name='BAY']/s:LNode"), "lnClass"));
		// Without a mimic, every equipment item from the function files stays in the bay.
		Assert.Equal(new[] { "Q01", "Q02", "Q3" }, Attributes(Select(dSCL, Bay + "/s:ConductingEquipment"), "name"));
		Assert.Equal(new[] { "CBR", "CBR", "DIS" }, Attributes(Select(dSCL, Bay + "/s:ConductingEquipment"), "type"));
		Assert.Equal(new[] { "CSWI", "XCBR" }, Attributes(Select(dSCL, Bay + "/s:ConductingEquipment[@name='Q01']/s:LNode"), "lnClass"));
		Assert.Equal(new[] { "CSWI", "XSWI" }, Attributes(Select(dSCL, Bay + "/s:ConductingEquipment[@name='Q3']/s:LNode"), "lnClass"));
		Assert.Equal("FEEDER1", Text(dSCL, Bay + "/s:ConductingEquipment[@name='Q02']/s:LNode/@iedName"));
	}

	[Fact]
	public void EachIEDGetsLNodesForItsOwnLDevicesOnly()
	{
		XmlDocument dSCL = BuildWithChangedSystemFile(dSystem =>
		{
			// The clone keeps all the content of the first IED; only its name and the inst of its
			// first LDevice change.
			XmlElement eSecondIED = (XmlElement)dSystem.GetElementsByTagName("IED")[0].Clone();
			eSecondIED.SetAttribute("name", "IED2");
			((XmlElement)eSecondIED.GetElementsByTagName("LDevice")[0]).SetAttribute("inst", "LD9");
			// Inserting the clone after the original keeps FEEDER1 first in document order.
			dSystem.DocumentElement.InsertAfter(eSecondIED, dSystem.GetElementsByTagName("IED")[0]);
		});

		// Five LNodes carry FEEDER1 and LD0, and two carry IED2 and LD9, so no LNode is tied to
		// another IED's LDevice.
		Assert.Equal(new[] { "LD0", "LD0", "LD0", "LD0", "LD0" }, Attributes(Select(dSCL, Bay + "[@name='BAY']/s:LNode[@iedName='FEEDER1']"), "ldInst"));
		Assert.Equal(new[] { "LD9", "LD9" }, Attributes(Select(dSCL, Bay + "[@name='BAY']/s:LNode[@iedName='IED2']"), "ldInst"));
	}

	[Fact]
	public void BuildsTheSubstationSectionFromTheMimic()
	{
		XmlDocument dSCL = Build(sMimic: "example/data/Mimic.xml");
		string sEquipment = Bay + "[@name='BAY']/s:ConductingEquipment";

		// Q02 has no mimic object and is removed; the virtual object gives a slave copy of Q3.
		Assert.Equal(new[] { "Q01", "Q3", "Q3_Slave", "IFL1" }, Attributes(Select(dSCL, sEquipment), "name"));
		Assert.Equal("120,180,CB1", Text(dSCL, sEquipment + "[@name='Q01']/@sxy:x") + "," + Text(dSCL, sEquipment + "[@name='Q01']/@sxy:y")
			+ "," + Text(dSCL, sEquipment + "[@name='Q01']/@esld:label"));
		Assert.Equal("Q01", Text(dSCL, sEquipment + "[@name='Q3']/@esld:master"));
		// The mimic's own id, type and virtual attributes are not copied into the esld namespace.
		// The slave carries virtual as a plain attribute instead.
		Assert.Equal(0, Select(dSCL, sEquipment + "/@esld:id | " + sEquipment + "/@esld:type | " + sEquipment + "/@esld:virtual").Count);
		Assert.Equal("true,180,Q3", Text(dSCL, sEquipment + "[@name='Q3_Slave']/@virtual") + "," + Text(dSCL, sEquipment + "[@name='Q3_Slave']/@sxy:x")
			+ "," + Text(dSCL, sEquipment + "[@name='Q3_Slave']/@esld:master"));
		Assert.Equal(0, Select(dSCL, sEquipment + "[@name='Q3_Slave']/s:LNode").Count);
		// A terminal names its node by substation, voltage level, bay and node, so a Terminal can
		// point into the busbar's bay. Both ground terminals share the single grounded node.
		Assert.Equal(new[] { "TEMPLATE/3/Busbar1/CN1", "TEMPLATE/3/BAY/CN2", "TEMPLATE/3/BAY/grounded", "TEMPLATE/3/BAY/grounded" },
			Attributes(Select(dSCL, sEquipment + "[@name='Q3']/s:Terminal"), "connectivityNode"));
		// [1] is the first Terminal, because XPath positions start at 1.
		Assert.Equal("Busbar1/CN1", Text(dSCL, sEquipment + "[@name='Q3']/s:Terminal[1]/@bayName") + "/" + Text(dSCL, sEquipment + "[@name='Q3']/s:Terminal[1]/@cNodeName"));
		Assert.Equal("120,240,south,CN3", Text(dSCL, sEquipment + "[@name='IFL1']/@sxy:x") + "," + Text(dSCL, sEquipment + "[@name='IFL1']/@sxy:y")
			+ "," + Text(dSCL, sEquipment + "[@name='IFL1']/@esld:dir") + "," + Text(dSCL, sEquipment + "[@name='IFL1']/s:Terminal/@cNodeName"));
		// All grounded nodes make one connectivity node, placed at the ground symbol.
		Assert.Equal(new[] { "CN2", "CN3", "grounded" }, Attributes(Select(dSCL, Bay + "[@name='BAY']/s:ConnectivityNode"), "name"));
		Assert.Equal("150,120,south", Text(dSCL, Bay + "/s:ConnectivityNode[@name='grounded']/@sxy:x") + ","
			+ Text(dSCL, Bay + "/s:ConnectivityNode[@name='grounded']/@sxy:y") + "," + Text(dSCL, Bay + "/s:ConnectivityNode[@name='grounded']/@esld:dir"));
		Assert.Equal("TEMPLATE/3/Busbar1/CN1", Text(dSCL, Bay + "[@name='Busbar1']/s:ConnectivityNode[@name='CN1']/@pathName"));
	}

	[Fact]
	public void TheGroundLineIsInTheEsldNamespace()
	{
		XmlDocument dSCL = Build(sMimic: "example/data/Mimic.xml");
		string sStopAt = Bay + "/s:ConductingEquipment[@name='Q3']/s:Terminal/s:Private[@type='DRAVEVIO SLD']/esld:Line/esld:StopAt";

		Assert.Equal("132,90,north", Text(dSCL, sStopAt + "/@sxy:x") + "," + Text(dSCL, sStopAt + "/@sxy:y") + "," + Text(dSCL, sStopAt + "/@esld:dir"));
		// Checking the qualified name confirms the prefix that the reloaded file carries, not just
		// the namespace.
		Assert.Equal("esld:dir", Select(dSCL, sStopAt + "/@esld:dir")[0].Name);
	}

	[Fact]
	public void DataSetsAfterOneWithoutTheLNAreStillCopied()
	{
		XmlDocument dSCL = Build();

		Assert.Equal("PTOC", Text(dSCL, LDevice + "/s:LN0/s:DataSet[@name='MeasFlt']/s:FCDA/@lnClass"));
		Assert.Equal("MeasFlt", Text(dSCL, LDevice + "/s:LN0/s:ReportControl[@name='rcbMeasFlt']/@datSet"));
	}

	[Fact]
	public void AFirstFunctionFileWithoutLN0StillGivesADocument()
	{
		XmlDocument dSCL = BuildWithChangedSystemFile(dSystem =>
		{
			XmlNode eLN0 = dSystem.GetElementsByTagName("LN0")[0];
			eLN0.ParentNode.RemoveChild(eLN0);
		});

		// Removing LN0 from the first function file takes away only LN0.
		Assert.Equal(0, Select(dSCL, LDevice + "/s:LN0").Count);
		// All ten lnType LNs are still present.
		Assert.Equal(10, Select(dSCL, LDevice + "/s:LN").Count);
	}

	[Fact]
	public void SetsThe2006NamespaceWhenAsked()
	{
		XmlDocument dSCL = Build(sSchemaVersion: "2006");

		// The root is read directly because Select's s prefix matches only the 2003 namespace.
		Assert.Equal("http://www.iec.ch/61850/2006/SCL", dSCL.DocumentElement.NamespaceURI);
		Assert.Equal("http://www.iec.ch/61850/2006/SCL SCL.xsd", dSCL.DocumentElement.GetAttribute("schemaLocation"));
	}

	[Fact]
	public void SkipsNullAndEmptyEntries()
	{
		// Null and empty paths are mixed into both lists, before and between the real entries.
		XmlDocument dSCL = Build(new[] { Application[0], null, "", Application[1], Application[2] }, new[] { "", null, SystemFunctions[0] });

		// Comparing the whole serialized text also requires two builds of the same input to give
		// exactly the same output.
		Assert.Equal(Build().OuterXml, dSCL.OuterXml);
	}

	[Fact]
	public void NoApplicationFilesGiveOnlyTheDeclaration()
	{
		// CreateSCLFile is called directly rather than through Build, and the system file is
		// present. With no application file the output is still only the declaration, with no root
		// element.
		XmlDocument dSCL = new SCLFileGenerator.SCLFileGenerator().CreateSCLFile(new string[0], SystemFunctions, "H", "IED1", "T", "1", "",
			"FeederIED", true, true, "1", "2003");

		Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?>", dSCL.OuterXml);
	}

	[Fact]
	public void AFunctionFileThatDoesNotLoadThrowsWithItsPath()
	{
		string sMissing = Folder + "Missing.xml";

		// ThrowsAny accepts any exception type; the check that matters is that HelpLink carries
		// the path of the file that failed to load.
		Exception exc = Assert.ThrowsAny<Exception>(() => Build(new[] { Application[0], sMissing }));
		Assert.Equal(sMissing, exc.HelpLink);
	}

	[Fact]
	public void TheREX521TemplateIsLookedForUnderItsOwnNameAndMustExist()
	{
		// The example data has no REX521 template, so a missing file is expected. Assert.Throws
		// requires exactly FileNotFoundException, and EndsWith allows FileName to be a full path.
		FileNotFoundException exc = Assert.Throws<FileNotFoundException>(() => Build(sPCMObjectTypeName: "REX521"));
		Assert.EndsWith("SCL_MandatoryElementsFeederREX521.xml", exc.FileName);
	}

	static string[] Attributes(XmlNodeList nodes, string sAttribute)
	{
		string[] aValues = new string[nodes.Count];
		for (int i = 0; i < nodes.Count; i++)
			aValues[i] = ((XmlElement)nodes[i]).GetAttribute(sAttribute);
		return aValues;
	}

	static string[] Texts(XmlNodeList nodes)
	{
		string[] aValues = new string[nodes.Count];
		for (int i = 0; i < nodes.Count; i++)
			aValues[i] = nodes[i].InnerText;
		return aValues;
	}

	static string Component(XmlDocument dSCL, string sObject, int iIndex)
	{
		XmlElement eComponent = (XmlElement)Select(dSCL, sObject + "/c:Application/c:Components/c:Component")[iIndex];
		// The first child of the Component must be an element that carries fbRevision. For
		// example, component 2 gives "2:CBCTRL-3".
		return eComponent.GetAttribute("id") + ":" + eComponent.InnerText + "-" + ((XmlElement)eComponent.FirstChild).GetAttribute("fbRevision");
	}
}
