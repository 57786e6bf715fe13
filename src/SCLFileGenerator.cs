/*
 * Builds one SCL XML document for an IED from a set of function files and a per-family template of
 * mandatory elements. Two overloads do this, and they differ only in the extra decoder handed to
 * the substation step. The first application path locates the template, whose lists are given to
 * StandardPart. Each function file is routed by its root element: roots named SCL go to
 * StandardPart and roots containing SAObjects go to PrivatePart. StandardPart, PrivatePart and
 * SubstationPart then edit the same XmlDocument in a fixed order, and finally an XML declaration
 * is placed first and validation attributes are injected.
 */
using System;
using System.Collections;
using System.Xml;

namespace SCLFileGenerator
{
    /// <summary>
    /// Holds the four part builders and the last template path in fields, so they are reused across
    /// calls rather than created per document.
    /// </summary>
    public class SCLFileGenerator
    {
        PrivatePart m_PrivatePart = null;
        StandardPart m_StandardPart = null;
        SubstationPart m_SubstationPart = null;
        MandatoryPart m_MandatoryPart = null;
		/// <summary>
		/// Template path worked out from the first application path on each call that has one; it
		/// keeps the previous call's value otherwise.
		/// </summary>
		string m_sMandatoryPath = null;

        /// <summary>
        /// The part fields are assigned only here, so the null checks in both overloads pass for
        /// any instance built by this constructor.
        /// </summary>
        public SCLFileGenerator()
        {
            m_PrivatePart = new PrivatePart();
            m_StandardPart = new StandardPart();
            m_SubstationPart = new SubstationPart();
            m_MandatoryPart = new MandatoryPart();
        }
        
		/// <summary>
		/// Returns a new document on every call. When the application path array is null, empty or
		/// starts with null, the whole build is skipped and the returned document carries only the
		/// XML declaration from the end of the method.
		/// </summary>
		public XmlDocument CreateSCLFile(string[] aApplicationFunctionFilePaths, string[] aSystemFunctionFilePaths, 
            string sHeaderId, string sIEDName, string sIEDType, 
            string sIEDConfigVersion, string sSchemaLocation,
            string sPCMObjectTypeName, bool bMenusEnabled, bool bParametersEnabled,
            string sVersion, string schemaVersion)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDocument xStandardFunction = new XmlDocument();
            string sFileName = null;
            ArrayList calStandardFunctionIndex = new ArrayList();
            ArrayList calApplicationFunctions = new ArrayList();
            ArrayList calSystemFunctions = new ArrayList();
            XmlNodeList xndLLN0DOIs = null;
            XmlNodeList xndLNDOIs = null;
            XmlNodeList xndLLN0DOs = null;
            XmlNodeList xndLNDOs = null;
            XmlNodeList xndLLN0FCDAs = null;
            XmlNodeList xndDOTypesAndEnums = null;
            XmlNodeList xndLNs = null;
            XmlNodeList xndLNodeTypes = null;
            Hashtable hstRptCtrls = null;
 
            // A null or empty schema location is passed on unchanged; otherwise it always ends in
            // a backslash, so "C:\Schemas" becomes "C:\Schemas\".
            if (sSchemaLocation != null && sSchemaLocation != "")
			{
    			//Make last character as backslash
                if (sSchemaLocation[sSchemaLocation.Length - 1] != '\\')
                    sSchemaLocation += "\\";
			}

            // Only the first application path is checked here, but later loops index every entry
            // of both arrays. This means aSystemFunctionFilePaths must be non-null whenever this
            // branch runs.
            if (aApplicationFunctionFilePaths != null && aApplicationFunctionFilePaths.Length > 0 &&
            aApplicationFunctionFilePaths[0] != null)
            {
                // The template location is derived from the first application path's folders. For
                // example, "C:\R\S\T\Communication\Fam\f.xml" splits into 7 segments with
                // "Communication" third from the end, so the first 7-5=2 segments give base
                // "C:\R". "C:\R\S\T\U\V\Fam\f.xml" has 8 segments and joins the first 8-6=2, also
                // giving "C:\R". With 6 or fewer segments the base stays empty, so the template
                // path starts with a backslash.
                string[] aPathSegments = aApplicationFunctionFilePaths[0].Split(new char[]{'\\'});
                string sBasePath = "";
				if(aPathSegments.Length > 6)
				{
					if(String.Compare(aPathSegments[aPathSegments.Length-3],"Communication") ==0)
					{
						sBasePath = String.Join("\\", aPathSegments, 0, aPathSegments.Length - 5);
					}
					else
					{
						sBasePath = String.Join("\\", aPathSegments, 0, aPathSegments.Length - 6);
					}
				}
                // The family name is the folder that directly holds the file ("Fam" in the
                // examples above). The path therefore needs at least one backslash; otherwise
                // index Length-2 is -1 and the lookup throws.
                string sIEDFamilyName = aPathSegments[aPathSegments.Length - 2];
                // One object type name selects a template file with an extra suffix; every other
                // name uses the plain family file. sPCMObjectTypeName must be non-null here, since
                // Equals is called on it.
                if(sPCMObjectTypeName.Equals("REX521"))
					m_sMandatoryPath = sBasePath + "\\FI IED Common\\Mandatory Elements\\SCL_MandatoryElements" + sIEDFamilyName + "REX521.xml";
                else 
                    m_sMandatoryPath = sBasePath + "\\FI IED Common\\Mandatory Elements\\SCL_MandatoryElements" + sIEDFamilyName + ".xml";

                if (m_MandatoryPart != null)
                {
                    // If the template fails to load, all the template lists stay null and are
                    // still passed to the StandardPart setters below.
                    bool bMandatoryLoaded = m_MandatoryPart.LoadMandatoryElements(m_sMandatoryPath);
                    if (bMandatoryLoaded)
                    {
                        xndLLN0DOIs = m_MandatoryPart.GetLLN0DOIs();
                        xndLNDOIs = m_MandatoryPart.GetLNDOIs();
                        xndLLN0DOs = m_MandatoryPart.GetLLN0DOs();
                        xndLNDOs = m_MandatoryPart.GetLNDOs();
                        xndLLN0FCDAs = m_MandatoryPart.GetLLN0FCDAs();
                        xndDOTypesAndEnums = m_MandatoryPart.GetDOTypesAndEnums();
                        hstRptCtrls = m_MandatoryPart.GetReportControls();
                        xndLNs = m_MandatoryPart.GetLNs();
                        xndLNodeTypes = m_MandatoryPart.GetLNodeTypes();
                    }
                }
            
                if (m_StandardPart != null)
                {
                    // Resets StandardPart before the new build, because the same instance serves
                    // every call.
                    m_StandardPart.Reset();
                    // Pass 0 reads system function files and pass 1 reads application function
                    // files, so system blocks are always added to the document first.
                    for (int iFunctionList = 0; iFunctionList < 2; iFunctionList++)
                    {
                        int iFunctionCount = 0;
                        if (iFunctionList == 0) //System Function
                            iFunctionCount = aSystemFunctionFilePaths.Length;
                        else if (iFunctionList == 1) //Application Function
                            iFunctionCount = aApplicationFunctionFilePaths.Length;
                    
                        for (int i = 0; i < iFunctionCount; i++)
                        {
                            if (iFunctionList == 0) //System Function
                                sFileName = aSystemFunctionFilePaths[i];
                            else if (iFunctionList == 1) //Application Function
                                sFileName = aApplicationFunctionFilePaths[i];
                            
                            // Null or empty entries are skipped but keep their index, so indexes
                            // recorded for application files still match positions in
                            // aApplicationFunctionFilePaths.
                            if (sFileName != null && sFileName != "")
                            {
                                try
                                {
                                    // One XmlDocument is reused for every file; each Load replaces
                                    // the previous file's content.
                                    xStandardFunction.Load(sFileName);
                                    // Only files whose root element is exactly "SCL" are merged as
                                    // standard parts; any other file is left for the private pass
                                    // below.
                                    if (xStandardFunction.DocumentElement != null && 
                                        xStandardFunction.DocumentElement.Name == "SCL")
                                    {
                                        // xndLNDOIs is passed by reference, so this call may
                                        // replace the list that later files see.
                                        string sFunctionBlock = m_StandardPart.AddStandardPart(ref xDoc, ref xStandardFunction, ref xndLNDOIs);
                                        if (sFunctionBlock != null)
                                        {
                                            if (iFunctionList == 0) //System Function
                                                calSystemFunctions.Add(sFunctionBlock);
                                            else if (iFunctionList == 1) //Application Function
                                                calApplicationFunctions.Add(sFunctionBlock);
                                        }

                                        // Records the positions of application files already
                                        // handled as SCL, so the private pass does not load them a
                                        // second time.
                                        if (iFunctionList == 1) //Application Function
                                            calStandardFunctionIndex.Add(i);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // Stores the failing file's path in HelpLink before
                                    // rethrowing, which lets the caller see which input broke the
                                    // build.
                                    exc.HelpLink = sFileName;
                                    throw exc;
                                }
                            }
                        }
                    }
                }

                if (m_StandardPart != null)
                {
                    // The steps below all run after every function file has been merged, and they
                    // edit the document in this order. The template's LLN0 data, DO lists, LNs,
                    // LNodeTypes and FCDAs are applied before the DO and enum types and report
                    // controls.
                    m_StandardPart.SetLanguageSupport(ref xDoc);
                    m_StandardPart.SetHeaderAndIEDAttribute(ref xDoc, sHeaderId, sVersion, sIEDName, sIEDType, sIEDConfigVersion);
                    m_StandardPart.SetValidationAttributes(ref xDoc, sSchemaLocation);
                    
                    m_StandardPart.SetLLN0DOIs(ref xDoc, ref xndLLN0DOIs); 
                    m_StandardPart.SetLNDOs(ref xDoc, ref xndLLN0DOs, true);
					m_StandardPart.SetLNDOs(ref xDoc, ref xndLNDOs, false);
					m_StandardPart.AddLNs(ref xDoc, ref xndLNs);
					m_StandardPart.AddLNodeTypes(ref xDoc, ref xndLNodeTypes);
                    m_StandardPart.SetLLN0FCDAs(ref xDoc,ref xndLLN0FCDAs);
					// The DO and enum types from the template are only applied here, after the LNs
					// and LNodeTypes have been added.
					m_StandardPart.SetDOTypesAndEnumTypes(ref xDoc,ref xndDOTypesAndEnums);
					m_StandardPart.SetReportControls(ref xDoc, ref hstRptCtrls);
					m_StandardPart.AddDAIToNonStandardLNs(ref xDoc);
					m_StandardPart.SetLPHDPhysicalName(ref xDoc, sIEDType);
				}

                // Private content is only added when both PrivatePart and MandatoryPart exist,
                // because the template's Private elements are read from MandatoryPart at the end
                // of this block.
                if (m_PrivatePart != null && m_MandatoryPart != null)
                {
                    m_PrivatePart.SetValidationAttributes(ref xDoc, sSchemaLocation);
                    m_PrivatePart.AddPCMObjectTypeName(ref xDoc, sPCMObjectTypeName);
                    //Add private elements from application functions
                    for (int i = 0; i < aApplicationFunctionFilePaths.Length; i++)
                    {
                        // Application files already merged as SCL are skipped. For example, if
                        // indexes 0 and 2 were SCL files, only index 1 and higher unrecorded
                        // indexes are loaded here.
                        if(!calStandardFunctionIndex.Contains(i))
                        {
                            sFileName = aApplicationFunctionFilePaths[i];
                            if (sFileName != null && sFileName != "")
                            {
                                try
                                {
                                    xStandardFunction.Load(sFileName);
                                    // A file counts as private content when its root name contains
                                    // "SAObjects" anywhere; files matching neither test are
                                    // ignored without an error.
                                    if (xStandardFunction.DocumentElement != null && 
                                        xStandardFunction.DocumentElement.Name != null && 
                                        xStandardFunction.DocumentElement.Name.IndexOf("SAObjects") > -1)
                                    {
                                        string sFunctionBlock = m_PrivatePart.AddPrivatePart(ref xDoc, ref xStandardFunction, bMenusEnabled, bParametersEnabled);
                                        // Unlike the standard pass, this pass adds a function
                                        // block name only if it is not already in the application
                                        // list, so a name from an SCL file is not listed twice.
                                        if (sFunctionBlock != null && !calApplicationFunctions.Contains(sFunctionBlock))
                                        {
                                            calApplicationFunctions.Add(sFunctionBlock);
                                        }                               
                                    }
                                }
                                catch(Exception exc)
                                {
                                    exc.HelpLink = sFileName;
                                    throw exc;
                                }
                            }
                        }
                    }
 
                    // Runs after both passes, so the descriptions cover every block collected from
                    // system and application files.
                    m_PrivatePart.AddFunctionListDescriptions(ref xDoc, ref calApplicationFunctions, ref calSystemFunctions);

					XmlNodeList xndPrivates = m_MandatoryPart.GetPrivates();
					if(xndPrivates != null)
					{
						XmlElement xndPrivate = null;
						// Each Private element from the template is copied into a local variable
						// because a foreach variable cannot be passed by ref.
						foreach(XmlElement tempXndPrivate in xndPrivates)
						{
							xndPrivate = tempXndPrivate;
							m_PrivatePart.AddPrivatePart(ref xDoc,ref xndPrivate);
						}
					}

                }
                // The substation section is added last inside the build, after all standard and
                // private content.
                if (m_SubstationPart != null)
                    m_SubstationPart.AddSubstationPart(ref xDoc); //SclSubStation part
            }
			
            // The declaration uses "utf-8", the web name of UTF-8, and is inserted before the root
            // so it becomes the first node. When the build was skipped the root is null, and the
            // declaration is simply appended to the empty document.
            XmlDeclaration declaration = xDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, null);
            XmlElement root = xDoc.DocumentElement;
            xDoc.InsertBefore(declaration, root);
			
			if(m_StandardPart != null)
			{
				// Runs after the declaration is in place and also when the build was skipped,
				// receiving the normalised schema location and the schema version.
				m_StandardPart.InjectValidationAttributes(ref xDoc, sSchemaLocation, schemaVersion);
			}
       
            return xDoc;
        }

		/// <summary>
		/// Same build sequence as the overload above. The only difference is that MimicDecoder is
		/// passed on to SubstationPart when the substation section is added.
		/// </summary>
		public XmlDocument CreateSCLFile(string[] aApplicationFunctionFilePaths, string[] aSystemFunctionFilePaths, 
			string sHeaderId, string sIEDName, string sIEDType, 
			string sIEDConfigVersion, string sSchemaLocation,
			string sPCMObjectTypeName, bool bMenusEnabled, bool bParametersEnabled,MIMIC.MIMICDecoder MimicDecoder,
			string sVersion, string schemaVersion)
		{
			XmlDocument xDoc = new XmlDocument();
			XmlDocument xStandardFunction = new XmlDocument();
			string sFileName = null;
			ArrayList calStandardFunctionIndex = new ArrayList();
			ArrayList calApplicationFunctions = new ArrayList();
			ArrayList calSystemFunctions = new ArrayList();
			XmlNodeList xndLLN0DOIs = null;
			XmlNodeList xndLNDOIs = null;
			XmlNodeList xndLLN0DOs = null;
			XmlNodeList xndLNDOs = null;
			XmlNodeList xndLLN0FCDAs = null;
			XmlNodeList xndDOTypesAndEnums = null;
			XmlNodeList xndLNs = null;
			XmlNodeList xndLNodeTypes = null;
			Hashtable hstRptCtrls = null;
 
			if (sSchemaLocation != null && sSchemaLocation != "")
			{
				//Make last character as backslash
				if (sSchemaLocation[sSchemaLocation.Length - 1] != '\\')
					sSchemaLocation += "\\";
			}

			if (aApplicationFunctionFilePaths != null && aApplicationFunctionFilePaths.Length > 0 &&
				aApplicationFunctionFilePaths[0] != null)
			{
				// Template base path and family name are derived exactly as in the first overload,
				// with the same segment-count rules and the same need for at least one backslash.
				string[] aPathSegments = aApplicationFunctionFilePaths[0].Split(new char[]{'\\'});
				string sBasePath = "";
				if(aPathSegments.Length > 6)
				{
					if(String.Compare(aPathSegments[aPathSegments.Length-3],"Communication") ==0)
					{
						sBasePath = String.Join("\\", aPathSegments, 0, aPathSegments.Length - 5);
					}
					else
					{
						sBasePath = String.Join("\\", aPathSegments, 0, aPathSegments.Length - 6);
					}
				}
				string sIEDFamilyName = aPathSegments[aPathSegments.Length - 2];
				if(sPCMObjectTypeName.Equals("REX521"))
					m_sMandatoryPath = sBasePath + "\\FI IED Common\\Mandatory Elements\\SCL_MandatoryElements" + sIEDFamilyName + "REX521.xml";
				else 
					m_sMandatoryPath = sBasePath + "\\FI IED Common\\Mandatory Elements\\SCL_MandatoryElements" + sIEDFamilyName + ".xml";

				if (m_MandatoryPart != null)
				{
					bool bMandatoryLoaded = m_MandatoryPart.LoadMandatoryElements(m_sMandatoryPath);
					if (bMandatoryLoaded)
					{
						xndLLN0DOIs = m_MandatoryPart.GetLLN0DOIs();
						xndLNDOIs = m_MandatoryPart.GetLNDOIs();
						xndLLN0DOs = m_MandatoryPart.GetLLN0DOs();
						xndLNDOs = m_MandatoryPart.GetLNDOs();
						xndLLN0FCDAs = m_MandatoryPart.GetLLN0FCDAs();
						xndDOTypesAndEnums = m_MandatoryPart.GetDOTypesAndEnums();
						hstRptCtrls = m_MandatoryPart.GetReportControls();
						xndLNs = m_MandatoryPart.GetLNs();
						xndLNodeTypes = m_MandatoryPart.GetLNodeTypes();
					}
				}
            
				if (m_StandardPart != null)
				{
					// Shares the StandardPart instance with the other overload, so it is reset
					// here as well before merging.
					m_StandardPart.Reset();
					for (int iFunctionList = 0; iFunctionList < 2; iFunctionList++)
					{
						int iFunctionCount = 0;
						if (iFunctionList == 0) //System Function
							iFunctionCount = aSystemFunctionFilePaths.Length;
						else if (iFunctionList == 1) //Application Function
							iFunctionCount = aApplicationFunctionFilePaths.Length;
                    
						for (int i = 0; i < iFunctionCount; i++)
						{
							if (iFunctionList == 0) //System Function
								sFileName = aSystemFunctionFilePaths[i];
							else if (iFunctionList == 1) //Application Function
								sFileName = aApplicationFunctionFilePaths[i];
                            
							if (sFileName != null && sFileName != "")
							{
								try
								{
									xStandardFunction.Load(sFileName);
									if (xStandardFunction.DocumentElement != null && 
										xStandardFunction.DocumentElement.Name == "SCL")
									{
										string sFunctionBlock = m_StandardPart.AddStandardPart(ref xDoc, ref xStandardFunction, ref xndLNDOIs);
										if (sFunctionBlock != null)
										{
											if (iFunctionList == 0) //System Function
												calSystemFunctions.Add(sFunctionBlock);
											else if (iFunctionList == 1) //Application Function
												calApplicationFunctions.Add(sFunctionBlock);
										}

										if (iFunctionList == 1) //Application Function
											calStandardFunctionIndex.Add(i);
									}
								}
								catch (Exception exc)
								{
									exc.HelpLink = sFileName;
									throw exc;
								}
							}
						}
					}
				}

				if (m_StandardPart != null)
				{
					m_StandardPart.SetLanguageSupport(ref xDoc);
					m_StandardPart.SetHeaderAndIEDAttribute(ref xDoc, sHeaderId, sVersion, sIEDName, sIEDType, sIEDConfigVersion);
					m_StandardPart.SetValidationAttributes(ref xDoc, sSchemaLocation);
                    
					m_StandardPart.SetLLN0DOIs(ref xDoc, ref xndLLN0DOIs); 
					m_StandardPart.SetLNDOs(ref xDoc, ref xndLLN0DOs, true);
					m_StandardPart.SetLNDOs(ref xDoc, ref xndLNDOs, false);
					m_StandardPart.AddLNs(ref xDoc, ref xndLNs);
					m_StandardPart.AddLNodeTypes(ref xDoc, ref xndLNodeTypes);
					m_StandardPart.SetLLN0FCDAs(ref xDoc,ref xndLLN0FCDAs);
					m_StandardPart.SetDOTypesAndEnumTypes(ref xDoc,ref xndDOTypesAndEnums);
					m_StandardPart.SetReportControls(ref xDoc, ref hstRptCtrls);
					m_StandardPart.AddDAIToNonStandardLNs(ref xDoc);
					m_StandardPart.SetLPHDPhysicalName(ref xDoc, sIEDType);
				}

				if (m_PrivatePart != null && m_MandatoryPart != null)
				{
					m_PrivatePart.SetValidationAttributes(ref xDoc, sSchemaLocation);
					m_PrivatePart.AddPCMObjectTypeName(ref xDoc, sPCMObjectTypeName);
					//Add private elements from application functions
					for (int i = 0; i < aApplicationFunctionFilePaths.Length; i++)
					{
						// As in the first overload, application files already merged as SCL are
						// skipped by index.
						if(!calStandardFunctionIndex.Contains(i))
						{
							sFileName = aApplicationFunctionFilePaths[i];
							if (sFileName != null && sFileName != "")
							{
								try
								{
									xStandardFunction.Load(sFileName);
									if (xStandardFunction.DocumentElement != null && 
										xStandardFunction.DocumentElement.Name != null && 
										xStandardFunction.DocumentElement.Name.IndexOf("SAObjects") > -1)
									{
										string sFunctionBlock = m_PrivatePart.AddPrivatePart(ref xDoc, ref xStandardFunction, bMenusEnabled, bParametersEnabled);
										if (sFunctionBlock != null && !calApplicationFunctions.Contains(sFunctionBlock))
										{
											calApplicationFunctions.Add(sFunctionBlock);
										}                               
									}
								}
								catch(Exception exc)
								{
									exc.HelpLink = sFileName;
									throw exc;
								}
							}
						}
					}
 
					m_PrivatePart.AddFunctionListDescriptions(ref xDoc, ref calApplicationFunctions, ref calSystemFunctions);

					XmlNodeList xndPrivates = m_MandatoryPart.GetPrivates();
					if(xndPrivates != null)
					{
						XmlElement xndPrivate = null;
						foreach(XmlElement tempXndPrivate in xndPrivates)
						{
							xndPrivate = tempXndPrivate;
							m_PrivatePart.AddPrivatePart(ref xDoc,ref xndPrivate);
						}
					}

				}
				if (m_SubstationPart != null)
					m_SubstationPart.AddSubstationPart(ref xDoc,MimicDecoder); //SclSubStation part
			}
			
			XmlDeclaration declaration = xDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, null);
			XmlElement root = xDoc.DocumentElement;
			xDoc.InsertBefore(declaration, root);
			
			if(m_StandardPart != null)
			{
				m_StandardPart.InjectValidationAttributes(ref xDoc, sSchemaLocation, schemaVersion);
			}
       
			return xDoc;
		}
    }
}
