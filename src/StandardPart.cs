/*
 * Builds or extends an IEC 61850 SCL configuration document by copying content from a source SCL
 * document and then patching it in place. AddStandardPart is the entry point for each source: on
 * an empty target it copies the whole source, otherwise it appends the source's LNs, the matching
 * DataSets and ReportControls, and the data type templates, adding caller-supplied DOIs to each
 * LN. The internal Set and Add methods then patch the target: header and IED attributes, LLN0 DOIs
 * and FCDAs, extra DOs in LNodeTypes, DOTypes and EnumTypes, ReportControls, language values,
 * nameplate lnNs entries and the LPHD physical name. All of them build XPath strings from the
 * prefix and namespace-manager state held in the base class, so SetNamespaceManager must have run
 * for the target before any method that does not call it itself. The list of LNodeType ids already
 * in the target survives across calls, so Reset must be called before starting on a new target.
 */
using System;
using System.Xml;
using System.Collections;

namespace SCLFileGenerator
{
	/// <summary>
	/// Adds Mimic Decoder generated standard part to SCL document
	/// </summary>
	public class StandardPart : BasePart
	{
		#region CONSTANTS

		/// <summary>
		/// Placeholder text searched for in the sAddr of a NamPlt DAI; AddStandardPart replaces it
		/// with the last character of the source Header id.
		/// </summary>
		private const string REPLACE_VERSION = "versionnumber of the functionblock";
		/// <summary>
		/// Used in two ways: as the IED element name in SetHeaderAndIEDAttribute's path, and as the
		/// text replaced with "NA" in the LPHD PhyNam sAddr.
		/// </summary>
		private const string REPLACE_IED = "IED";
		/// <summary>
		/// Cast to int and passed to SetNamespaceManager to choose whether the source or the target
		/// prefix and manager are rebuilt.
		/// </summary>
		private enum SET_NAMESPACE { SOURCE = 1, TARGET = 2 }
		private const string XML_SCL = "SCL";
		private const string XML_HEADER = "Header";
		private const string XML_TOOLID = "toolID";
		private const string XML_IED = "IED";
		private const string XML_SERVER = "Server";
		private const string XML_LDEVICE = "LDevice";
		private const string XML_LN = "LN";
		private const string XML_LN0 = "LN0";
		private const string XML_DOI = "DOI";
		private const string XML_DAI = "DAI";
		private const string XML_DO = "DO";
		private const string XML_VAL = "Val";
		private const string XML_NAME = "name";
		private const string XML_ID = "id";
		private const string XML_LNTYPE = "lnType";
		private const string XML_LNCLASS = "lnClass";
		private const string XML_PREFIX = "prefix";
		private const string XML_NAMEPLT = "NamPlt";
		private const string XML_PHYNAM = "PhyNam";
		private const string XML_SADDR = "sAddr";
		private const string XML_LPHD = "LPHD";
		private const string XML_RFUF = "RFUF";
		private const string XML_QVVR = "QVVR";
		private const string XML_RFLO = "RFLO";
		private const string XML_DATATYPETEMPLATES = "DataTypeTemplates";
		private const string XML_LNODETYPE = "LNodeType";
		private const string XML_DOTYPE = "DOType";
		private const string XML_ENUMTYPE = "EnumType";
		private const string XML_DATASET = "DataSet";
		private const string XML_FCDA = "FCDA";
		private const string XML_REPORTCONTROL = "ReportControl";
		private const string XML_DATSET = "datSet";
		/// <summary>
		/// Ids of the three generic DOTypes that SetDOTypesAndEnumTypes imports only when some
		/// LNodeType DO refers to them; the exact rules are given in that method.
		/// </summary>
		private const string XML_DOTYPE_FOR_GENERIC_SIMPLE_DEL = "GenericSimpleDEL";
		private const string XML_DOTYPE_FOR_GENERIC_LIMIT_DEL = "GenericLimitDEL";
		private const string XML_DOTYPE_FOR_GENERIC_SIMPLE_WYE = "GenericSimpleWYE";
		#endregion

		#region VARIABLES
		/// <summary>
		/// Ids of the LNodeTypes already present in the target. CopySCLDocument fills it from the
		/// copied document, and the append branch of AddStandardPart checks and extends it, so each
		/// LNodeType id is imported at most once. It keeps growing across calls until Reset clears
		/// it.
		/// </summary>
		private ArrayList m_AddedLNodeTypes = new ArrayList();
		#endregion

		#region CONSTRUCTORS

		/// <summary>
		/// Default constructor
		/// </summary>
		public StandardPart() : base()
		{
		}
		#endregion

		#region PUBLIC METHODS

		/// <summary>
		/// Reset all structures
		/// </summary>
		public void Reset()
		{
			// With the prefixes and URIs cleared, any XPath built before the next
			// SetNamespaceManager call carries no prefix. Call SetNamespaceManager for the
			// document before using the other methods again.
			m_sSourceNSPrefix = "";
			m_sTargetNSPrefix = "";
			m_sSourceNameSpaceURI = "";
			m_sTargetNameSpaceURI = "";
			// Without this step, LNodeTypes from a previous target would count as already present
			// and would be skipped for the new target.
			m_AddedLNodeTypes.Clear();
		}

		/// <summary>
		/// Adds standard part to SCL
		/// </summary>
		/// <param name="aTargetSCL">target SCL document</param>
		/// <param name="aSourceSCL">source SCL document</param>
		/// <param name="nlLNDOIs">LN DOI nodelist</param>
		/// <returns>MimicID</returns>
		public string AddStandardPart(ref XmlDocument aTargetSCL, ref XmlDocument aSourceSCL, ref XmlNodeList nlLNDOIs)
		{
			// Stays null when the source has no Header id. This is the only return value; all
			// other work is done in place on aTargetSCL.
			string sMimicID = null;
			XmlElement eSourceElement = null;
			XmlElement eTempLN = null;
			XmlElement eElement = null;
			XmlElement eNewDOI = null;
			XmlElement eReferenceElement = null;
			XmlElement eLNDOI = null;
			XmlElement eFirstDOI = null;
			XmlElement eNewLNodeType = null;
			XmlElement eLNodeType = null;
			XmlElement eDOType = null;
			XmlElement eEnumType = null;
			XmlAttribute attrTarget, attrSource;
			XmlNodeList nlElements = null;
			XmlNodeList nlSourceElements = null;
			XmlNodeList nlLNodeTypes = null;
			XmlNodeList nlDOTypes = null;
			string sPath = null;
			string sAddr = null;
			string sVersion = "";
			string sType = null;
			string sPrefix = "";
			int iOldInst = 0;
			int iNewInst = 0;
			string[] arrTags;
			IEnumerator myEnumerator = null;
			IEnumerator myEnumerator2 = null;
			
			

			// If either document is null, the method returns null and changes nothing.
			if (aTargetSCL != null && aSourceSCL != null)
			{
				// SetNamespaceManager clears and rebuilds the source namespace state for every call,
				// because each call may pass a different source document.
				SetNamespaceManager(ref aSourceSCL, (int) SET_NAMESPACE.SOURCE);
				// The path has no leading slash, but it is evaluated from the document node, so it
				// still names the id attribute of the root SCL's Header.
				sPath = m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + "Header/@id";
				XmlNode nodeTemp = aSourceSCL.SelectSingleNode(sPath, m_SourceNamespaceManager);
				if (nodeTemp != null)
				{
					sMimicID = nodeTemp.Value;
				}
				// An empty target with no child nodes at all takes the copy branch. Any content,
				// even an XML declaration alone, takes the append branch.
				XmlNode nodeSCL = aTargetSCL.FirstChild;
				if (nodeSCL == null)
				{
					//Add new SCD document
					arrTags = new string[] { XML_DOI };
					// CopySCLDocument also sets the target prefix and manager, which the path
					// built next depends on.
					CopySCLDocument(ref aTargetSCL, ref aSourceSCL);
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_IED + 
							"/" + m_sTargetNSPrefix + "AccessPoint/" + m_sTargetNSPrefix + XML_SERVER +
							"/" + m_sTargetNSPrefix + XML_LDEVICE+ "/" + m_sTargetNSPrefix + XML_LN;
					// Matches every LN under every LDevice of every IED, so the DOIs are added to
					// each LN of the copied document.
					nlElements = aTargetSCL.SelectNodes(sPath, m_TargetNamespaceManager);
					if (nlElements != null)
					{
						myEnumerator = nlElements.GetEnumerator();
						myEnumerator.Reset();
						while (myEnumerator.MoveNext())
						{
							eElement = (XmlElement)myEnumerator.Current;
							if (eElement != null)
							{
								// The reference DOI is fetched before any insertion, so the
								// imported DOIs land in list order ahead of the LN's original
								// DOIs. InsertBefore with a null reference appends them at the
								// end.
								eFirstDOI = XmlUtils.GetElement(ref eElement, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
								myEnumerator2 = nlLNDOIs.GetEnumerator();
								myEnumerator2.Reset();
								while (myEnumerator2.MoveNext())
								{
									eLNDOI = (XmlElement)myEnumerator2.Current;
									// Nodes in nlLNDOIs belong to another document and must be
									// imported before they can be inserted. A fresh import for
									// each LN gives every LN its own copy.
									eNewDOI = (XmlElement)aTargetSCL.ImportNode(eLNDOI, true);
									// Only the NamPlt DOI has its DAI sAddr checked for the
									// version placeholder.
									if (eNewDOI.GetAttribute("name").CompareTo(XML_NAMEPLT)==0)
									{
										sPath = m_sTargetNSPrefix+"DAI/@sAddr";
										attrTarget = (XmlAttribute)eNewDOI.SelectSingleNode(sPath, m_TargetNamespaceManager);
										sPath = m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + "Header/@id";
										// The source Header id is read again for each NamPlt DOI;
										// it is the same value as sMimicID.
										attrSource = (XmlAttribute)aSourceSCL.SelectSingleNode(sPath, m_SourceNamespaceManager);
										if (attrTarget != null && attrSource != null)
										{
											sAddr = attrTarget.Value;
											sVersion = attrSource.Value;
											if (sVersion.Length < 1)
											{
												sVersion = "0";
											}
											// Only the last character of the Header id is used.
											// For example, an id ending in 7 turns the placeholder
											// into 7, and an empty id gives 0.
											sAddr = sAddr.Replace(REPLACE_VERSION, sVersion.Substring(sVersion.Length - 1));
											attrTarget.Value = sAddr;
										}
									}
									eElement.InsertBefore(eNewDOI, eFirstDOI);
								}
							}
						}
					}
				}
				else
				{
					//Append into SCD document
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_IED +
						    "/" + m_sTargetNSPrefix + "AccessPoint/" + m_sTargetNSPrefix + XML_SERVER +
                            "/" + m_sTargetNSPrefix + XML_LDEVICE;
					// Only the first LDevice of the target receives the appended LNs.
					eElement = (XmlElement)aTargetSCL.SelectSingleNode(sPath, m_TargetNamespaceManager);
					sPath = "/" + m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + XML_IED +
							"/" + m_sSourceNSPrefix + "AccessPoint/" + m_sSourceNSPrefix + XML_SERVER +
							"/" + m_sSourceNSPrefix + XML_LDEVICE + "/" + m_sSourceNSPrefix + XML_LN;
					// In this branch the LNs are taken from the source document and imported one
					// by one. The copy branch, by contrast, patches the target's own LNs.
					nlSourceElements = aSourceSCL.SelectNodes(sPath, m_SourceNamespaceManager);
					if (eElement != null && nlSourceElements != null && nlSourceElements.Count > 0)
					{
						arrTags = new string[] { XML_DOI };
						myEnumerator = nlSourceElements.GetEnumerator();
						myEnumerator.Reset();
						while (myEnumerator.MoveNext())
						{
							eSourceElement = (XmlElement)myEnumerator.Current;
							if (eSourceElement != null)
							{
								// The LN is imported before DOIs are added, so the source document
								// stays unchanged.
								eTempLN = (XmlElement)aTargetSCL.ImportNode(eSourceElement, true);
								eFirstDOI = XmlUtils.GetElement(ref eTempLN, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
								myEnumerator2 = nlLNDOIs.GetEnumerator();
								myEnumerator2.Reset();
								while (myEnumerator2.MoveNext())
								{
									eLNDOI = (XmlElement)myEnumerator2.Current;
									eNewDOI = (XmlElement)aTargetSCL.ImportNode(eLNDOI, true);
									if (eNewDOI.GetAttribute("name").CompareTo(XML_NAMEPLT) == 0)
									{
										sPath = m_sTargetNSPrefix + "DAI/@sAddr";
										attrTarget = (XmlAttribute)eNewDOI.SelectSingleNode(sPath, m_TargetNamespaceManager);
										sPath = m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + "Header/@id";
										attrSource = (XmlAttribute)aSourceSCL.SelectSingleNode(sPath, m_SourceNamespaceManager);
										if (attrTarget != null && attrSource != null)
										{
											sAddr = attrTarget.Value;
											sVersion = attrSource.Value;
											if (sVersion.Length < 1)
											{
												sVersion = "0";
											}
											sAddr = sAddr.Replace(REPLACE_VERSION, sVersion.Substring(sVersion.Length - 1));
											attrTarget.Value = sAddr;
										}
									}
									// The version substitution works as in the copy branch. Each
									// imported DOI is patched separately because it is a new node.
									eTempLN.InsertBefore(eNewDOI, eFirstDOI);
								}
								eElement.AppendChild(eTempLN);
								sType = eTempLN.GetAttribute(XML_LNCLASS);
								if (sType != null)
								{
									// int.Parse throws when inst is missing or not numeric. The
									// old and new instance are equal here, so AddDataSets copies
									// the FCDAs with lnInst unchanged.
									iNewInst = int.Parse(eTempLN.GetAttribute("inst"));
									iOldInst = iNewInst;
									sPrefix = eTempLN.GetAttribute(XML_PREFIX);
									// Brings over each DataSet of the source LLN0 that references
									// this LN by class, instance and prefix, together with its
									// ReportControl.
									AddDataSets(ref aTargetSCL, ref aSourceSCL, iOldInst, iNewInst, sType, sPrefix);
								}
							}
						}
					}

					//Add LNodeTypes and dependant DOTypes and EnumTypes
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_DATATYPETEMPLATES;
					// eTempLN is reused here to hold the target DataTypeTemplates element.
					eTempLN = (XmlElement)aTargetSCL.SelectSingleNode(sPath, m_TargetNamespaceManager);
					if (eTempLN != null)
					{
						//LNodeType
						sPath = "/" + m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + XML_DATATYPETEMPLATES + 
								"/" + m_sSourceNSPrefix + XML_LNODETYPE + "[@lnClass != 'LLN0']";
						// LLN0 types are excluded, so the target keeps its own LLN0 LNodeType.
						nlLNodeTypes = aSourceSCL.SelectNodes(sPath, m_SourceNamespaceManager);
						if (nlLNodeTypes != null && nlLNodeTypes.Count > 0)
						{
							arrTags = new string[] { XML_DOTYPE, XML_ENUMTYPE};
							// The reference is looked up by the DOType and EnumType tags, so new
							// LNodeTypes go ahead of those elements, matching the element order of
							// the SCL schema.
							eReferenceElement = XmlUtils.GetElement(ref eTempLN, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
							myEnumerator = nlLNodeTypes.GetEnumerator();
							myEnumerator.Reset();
							while (myEnumerator.MoveNext())
							{
								eLNodeType = (XmlElement)myEnumerator.Current;
								if (eLNodeType != null)
								{
									sType = eLNodeType.GetAttribute(XML_ID);
									// Duplicates are detected by id through m_AddedLNodeTypes, not
									// by searching the target, so this only works if that list was
									// filled for this target.
									if (m_AddedLNodeTypes.IndexOf(sType) < 0)
									{
										m_AddedLNodeTypes.Add(sType);
										eNewLNodeType = (XmlElement)aTargetSCL.ImportNode(eLNodeType, true);
										eTempLN.InsertBefore(eNewLNodeType, eReferenceElement);
									}
								}
							}
						}
						//DOType
						sPath = "/" + m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + XML_DATATYPETEMPLATES +
								"/" + m_sSourceNSPrefix + XML_DOTYPE;
						// DOTypes are deduplicated by looking up their id in the target, and are
						// inserted ahead of the EnumType reference.
						nlDOTypes = aSourceSCL.SelectNodes(sPath, m_SourceNamespaceManager);
						if (nlDOTypes != null && nlDOTypes.Count > 0)
						{
							arrTags = new string[] { XML_ENUMTYPE };
							eReferenceElement = XmlUtils.GetElement(ref eTempLN, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
							myEnumerator = nlDOTypes.GetEnumerator();
							myEnumerator.Reset();
							while (myEnumerator.MoveNext())
							{
								eDOType = (XmlElement)myEnumerator.Current;
								if (eDOType != null)
								{
									// Example: a source DOType with id GenericSimpleDEL gives
									// DOType[@id='GenericSimpleDEL'] with the target prefix,
									// evaluated under DataTypeTemplates.
									sPath = string.Format(m_sTargetNSPrefix + "DOType[@id='{0}']", 
										eDOType.GetAttribute(XML_ID));
									if (eTempLN.SelectSingleNode(
										sPath, m_TargetNamespaceManager) == null)
									{
										eTempLN.InsertBefore(
											aTargetSCL.ImportNode(eDOType, true), 
											eReferenceElement);
									}
								}
							}
						}
						//EnumType
						sPath = "/" + m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + XML_DATATYPETEMPLATES +
								"/" + m_sSourceNSPrefix + XML_ENUMTYPE;
						nlDOTypes = aSourceSCL.SelectNodes(sPath, m_SourceNamespaceManager);
						if (nlDOTypes != null && nlDOTypes.Count > 0)
						{
							myEnumerator = nlDOTypes.GetEnumerator();
							myEnumerator.Reset();
							while (myEnumerator.MoveNext())
							{
								eEnumType = (XmlElement)myEnumerator.Current;
								if (eEnumType != null)
								{
									sPath = string.Format(
										m_sSourceNSPrefix + "EnumType[@id='{0}']", 
										eEnumType.GetAttribute(XML_ID));
									if (eTempLN.SelectSingleNode(
										sPath, m_TargetNamespaceManager) == null)
									{
										// With a null reference, InsertBefore appends, so
										// EnumTypes go to the end of DataTypeTemplates.
										eTempLN.InsertBefore(
											aTargetSCL.ImportNode(eEnumType, true), 
											null);
									}
								}
							}
						}
					}
				}
			}
			return sMimicID;
		}

		/// <summary>
		/// Add LNs to SCL document
		/// </summary>
		/// <param name="dSCLDocument">SCL document</param>
		/// <param name="nlLNs">LN nodelist</param>
		/// <returns>true or false</returns>
		internal bool AddLNs(ref XmlDocument dSCLDocument,
							 ref XmlNodeList nlLNs)
		{
			bool bReturn = false;
			string sPath = null;
			string[] arrTags = null;

			if (dSCLDocument != null)
			{
				if (nlLNs != null)
				{
					if (nlLNs.Count > 0)
					{
						// Rebuilds the target namespace state from this document, so this method
						// can run without an earlier setup call.
						SetNamespaceManager(ref dSCLDocument, (int) SET_NAMESPACE.TARGET);
						sPath = "//" + m_sTargetNSPrefix + XML_LDEVICE;
						// The descendant search takes the first LDevice in document order; other
						// LDevices are not touched.
						XmlElement eLDevice = (XmlElement)dSCLDocument.SelectSingleNode(sPath, m_TargetNamespaceManager);
						if (eLDevice != null)
						{
							arrTags = new string[] { XML_LN };
							XmlElement eFirstLN = XmlUtils.GetElement(ref eLDevice, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
							XmlElement eNewLN = null;
							IEnumerator myEnumerator = nlLNs.GetEnumerator();
							while (myEnumerator.MoveNext())
							{
								eNewLN = (XmlElement)myEnumerator.Current;
								eNewLN = (XmlElement)dSCLDocument.ImportNode(eNewLN, true);
								// All new LNs go in front of the same reference LN, so they keep
								// their list order and come before the existing LNs.
								eLDevice.InsertBefore(eNewLN, eFirstLN);
							}
							// True means an LDevice was found. False covers a null document, a
							// null or empty list, and a missing LDevice.
							bReturn = true;
						}
					}
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Add LNodeTypes to SCL document
		/// </summary>
		/// <param name="dSCLDocument">SCL document</param>
		/// <param name="nlLNodeTypes">LNodeType nodelist</param>
		/// <returns>true or false</returns>
		internal bool AddLNodeTypes(ref XmlDocument dSCLDocument,
									ref XmlNodeList nlLNodeTypes)
		{
			bool bReturn = false;
			string sPath = null;
			string[] arrTags = null;

			if (dSCLDocument != null)
			{
				if (nlLNodeTypes != null)
				{
					if (nlLNodeTypes.Count > 0)
					{
						// Rebuilds the target namespace state here as well, so no earlier setup
						// call is needed.
						SetNamespaceManager(ref dSCLDocument, (int) SET_NAMESPACE.TARGET);
						sPath = "//" + m_sTargetNSPrefix + XML_DATATYPETEMPLATES;
						XmlElement eDataTypeTemplates = (XmlElement)dSCLDocument.SelectSingleNode(sPath, m_TargetNamespaceManager);
						if (eDataTypeTemplates != null)
						{
							arrTags = new string[] { XML_LNODETYPE };
							XmlElement eFirstLNodeType = XmlUtils.GetElement(ref eDataTypeTemplates, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
							XmlElement eNewLNodeType = null;
							IEnumerator myEnumerator = nlLNodeTypes.GetEnumerator();
							while (myEnumerator.MoveNext())
							{
								eNewLNodeType = (XmlElement)myEnumerator.Current;
								eNewLNodeType = (XmlElement)dSCLDocument.ImportNode(eNewLNodeType, true);
								// Each insert goes directly after the same reference node, so the
								// new LNodeTypes end up in reverse list order: a list A, B with
								// reference X gives X, B, A. With a null reference, InsertAfter
								// puts the node first among the children.
								eDataTypeTemplates.InsertAfter(eNewLNodeType, eFirstLNodeType);
							}
							bReturn = true;
						}
					}
				}
			}
			return bReturn;
		}

		/// <summary>
		/// add SCL Document element to SCL attribs
		/// </summary>
		/// <param name="dSCLDocument">SCD document</param>
		/// <returns>true or false</returns>
		internal bool SetValidationAttributes(ref XmlDocument dSCLDocument, 
			                                  string sSchemaLocation)
		{
			bool bReturn = false;
			
			if (dSCLDocument != null)
			{
				if (dSCLDocument.DocumentElement != null)
				{
					// Writes the default namespace, the schema-instance prefix and a
					// schemaLocation naming SCL.xsd under sSchemaLocation. The location is
					// concatenated as is, so it needs its own trailing separator: "schemas/" gives
					// "schemas/SCL.xsd".
					dSCLDocument.DocumentElement.SetAttribute("xmlns", 
						"http://www.iec.ch/61850/2003/SCL");
					dSCLDocument.DocumentElement.SetAttribute("xmlns:xsi", 
						"http://www.w3.org/2001/XMLSchema-instance");
					dSCLDocument.DocumentElement.SetAttribute("xsi:schemaLocation", 
						"http://www.iec.ch/61850/2003/SCL " + sSchemaLocation + "SCL.xsd");
					bReturn = true;
				}
			}
			return bReturn;
		}

        /// <summary>
        /// Works like SetValidationAttributes but picks the SCL namespace from schemaVersion. A
        /// case-insensitive match on the literal in the first branch selects that namespace; any
        /// other value, null included, falls back to the namespace SetValidationAttributes writes.
        /// </summary>
        internal bool InjectValidationAttributes(ref XmlDocument dSCLDocument,
                                                  string sSchemaLocation, string schemaVersion)
        {
            bool bReturn = false;

            if (dSCLDocument != null)
            {
                if (dSCLDocument.DocumentElement != null)
                {
                    if (String.Compare(schemaVersion, "2006", true) == 0)
                    {
                        dSCLDocument.DocumentElement.SetAttribute("xmlns", "http://www.iec.ch/61850/2006/SCL");
                        dSCLDocument.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        dSCLDocument.DocumentElement.SetAttribute("xsi:schemaLocation", "http://www.iec.ch/61850/2006/SCL " + sSchemaLocation + "SCL.xsd");
                    }
                    else
                    {
                        dSCLDocument.DocumentElement.SetAttribute("xmlns", "http://www.iec.ch/61850/2003/SCL");
                        dSCLDocument.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        dSCLDocument.DocumentElement.SetAttribute("xsi:schemaLocation", "http://www.iec.ch/61850/2003/SCL " + sSchemaLocation + "SCL.xsd");
                    }
                    bReturn = true;
                }
            }
            return bReturn;
        }

		/// <summary>
		/// Set SCD document header and IED attributes
		/// </summary>
		/// <param name="dSCLDocument">SCD document</param>
		/// <param name="sHeaderId">Header ID</param>
		/// <param name="sVersion">Version</param>
		/// <param name="sIEDName">IED name</param>
		/// <param name="sIEDType">IED type</param>
		/// <param name="sIEDConfigVersion">IED configVersion</param>
		/// <returns>true or false</returns>
		internal bool SetHeaderAndIEDAttribute(ref XmlDocument dSCLDocument, 
											   string sHeaderId, 
											   string sVersion, 
											   string sIEDName, 
											   string sIEDType, 
											   string sIEDConfigVersion)
		{
			bool bReturn = false;
			XmlElement eElHeader = null;
			string sPath = null;
			
			if (dSCLDocument != null)
			{
				if (dSCLDocument.DocumentElement != null)
				{
					// Uses the target namespace state left by an earlier SetNamespaceManager call;
					// this method does not rebuild it.
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "Header";
					eElHeader = (XmlElement)dSCLDocument.SelectSingleNode(sPath, m_TargetNamespaceManager);
					if (eElHeader != null)
					{
						eElHeader.SetAttribute("id", sHeaderId);
						eElHeader.SetAttribute("version", sVersion);
					}
					// REPLACE_IED serves here as the element name, so this selects the first IED
					// child of SCL.
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + REPLACE_IED;
					eElHeader = (XmlElement)dSCLDocument.SelectSingleNode(sPath, m_TargetNamespaceManager);
					if (eElHeader != null)
					{
						eElHeader.SetAttribute("name", sIEDName);
						eElHeader.SetAttribute("type", sIEDType);
						eElHeader.SetAttribute("configVersion", sIEDConfigVersion);
						// The manufacturer attribute is always written with a fixed value,
						// whatever the arguments.
						eElHeader.SetAttribute("manufacturer", "DRAVEVIO");
					}
					// True once the document element exists, even if neither the Header nor the
					// IED was found.
					bReturn = true;
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Add LLN0 DOIs to SCD document
		/// </summary>
		/// <param name="aTargetSCL">SCD document</param>
		/// <param name="nlLLN0DOIs">LLN0 DOI nodelist</param>
		/// <returns>true or false</returns>
		internal bool SetLLN0DOIs(ref XmlDocument aTargetSCL, 
								  ref XmlNodeList nlLLN0DOIs)
		{
			bool bReturn = false;
			string sPath = null;
			XmlElement eLN0 = null;
			XmlElement eFirstDOI = null;
			XmlElement eDOI = null;
			string[] arrTags = new string[] {XML_DOI};
			IEnumerator myEnumerator = null;

			if (aTargetSCL != null)
			{
				if (nlLLN0DOIs != null)
				{
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_IED + 
							"/" + m_sTargetNSPrefix + "AccessPoint/" + m_sTargetNSPrefix + XML_SERVER +
							"/" + m_sTargetNSPrefix + XML_LDEVICE + "/" + m_sTargetNSPrefix + XML_LN0;
					// Only the first LN0 on the IED, AccessPoint, Server, LDevice path is updated,
					// and it relies on the target namespace state already being set.
					eLN0 = (XmlElement)aTargetSCL.SelectSingleNode(sPath, m_TargetNamespaceManager);
					if (eLN0 != null)
					{
						eFirstDOI = XmlUtils.GetElement(ref eLN0, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
						myEnumerator = nlLLN0DOIs.GetEnumerator();
						myEnumerator.Reset();
						while(myEnumerator.MoveNext())
						{
							eDOI = (XmlElement)myEnumerator.Current;
							if (eDOI != null)
							{
								// The imported DOIs go in list order ahead of the LN0's first
								// existing DOI; null entries are skipped.
								eLN0.InsertBefore(aTargetSCL.ImportNode(eDOI, true), eFirstDOI);
							}
						}
						bReturn = true;
					}
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Add LN DO to SCD document
		/// </summary>
		/// <param name="aTargetSCL">SCD document</param>
		/// <param name="nlLNDOs">LN DO nodelist</param>
		/// <param name="bLLN0">is LN0 or not</param>
		/// <returns>true or false</returns>
		internal bool SetLNDOs(ref XmlDocument aTargetSCL, 
							   ref XmlNodeList nlLNDOs, 
							   bool bLLN0)
		{
			bool bReturn = false;
			string sPath = null;
			XmlNodeList nlLNodeTypes = null;
			XmlElement eLNodeType = null;
			XmlElement eLNDO = null;
			XmlElement eFirstDO = null;
			string[] arrTags = new string[] {XML_DO};
			IEnumerator myEnumerator = null;
			IEnumerator myEnumerator2 = null;
	
			if (aTargetSCL != null)
			{
				if (nlLNDOs != null)
				{
					// With bLLN0 true the path selects LNodeTypes whose lnClass is LLN0; otherwise
					// it selects all the others. For example, false gives LNodeType[@lnClass  !=
					// 'LLN0'].
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_DATATYPETEMPLATES +
							"/" + m_sTargetNSPrefix + XML_LNODETYPE + "[@lnClass " + 
							(bLLN0 ? " = " : " != ") + "'LLN0']";
					nlLNodeTypes = aTargetSCL.SelectNodes(sPath, m_TargetNamespaceManager);
					myEnumerator = nlLNodeTypes.GetEnumerator();
					myEnumerator.Reset();
					while (myEnumerator.MoveNext())
					{
						eLNodeType = (XmlElement)myEnumerator.Current;
						if (eLNodeType != null)
						{
							eFirstDO = XmlUtils.GetElement(ref eLNodeType, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
							myEnumerator2 = nlLNDOs.GetEnumerator();
							myEnumerator2.Reset();
							while (myEnumerator2.MoveNext())
							{
								eLNDO = (XmlElement)myEnumerator2.Current;
								if (eLNDO != null)
								{
									// Every selected LNodeType gets its own imported copy of every
									// DO, placed before its first existing DO.
									eLNodeType.InsertBefore(aTargetSCL.ImportNode(eLNDO, true), eFirstDO);
								}
							}
							// True if at least one LNodeType matched; when none match, the result
							// stays false.
							bReturn = true;
						}
					}
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Insert LN0 FCDAs to SCD document
		/// </summary>
		/// <param name="aTargetSCL">SCD document</param>
		/// <param name="nlLLN0FCDAs">LN0 FCDA nodelist</param>
		/// <returns>true or false</returns>
		internal bool SetLLN0FCDAs(ref XmlDocument aTargetSCL, 
								   ref XmlNodeList nlLLN0FCDAs)
		{
			bool bReturn = false;
			string sPath = null;
			XmlElement eDataSet = null;
			XmlElement eLN0 = null;
			XmlElement eElement = null;
			string[] arrTags = new string[] { XML_DATASET, XML_REPORTCONTROL, XML_DOI };
			IEnumerator myEnumerator = null;

			if (aTargetSCL != null)
			{
				if (nlLLN0FCDAs != null)
				{
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_IED + 
							"/" + m_sTargetNSPrefix + "AccessPoint/" + m_sTargetNSPrefix + XML_SERVER +
							"/" + m_sTargetNSPrefix + XML_LDEVICE + "/" + m_sTargetNSPrefix + XML_LN0;
					eLN0 = (XmlElement)aTargetSCL.SelectSingleNode(sPath, m_TargetNamespaceManager);
					if (eLN0 != null)
					{
						// The FCDAs always go into the DataSet named StatUrg, which is created if
						// the LN0 does not have one.
						sPath = m_sTargetNSPrefix + "DataSet[@name='StatUrg']";
						eDataSet = (XmlElement)eLN0.SelectSingleNode(sPath, m_TargetNamespaceManager);
						if (eDataSet == null)
						{
							// The DataSet is created in the target namespace URI so it matches the
							// surrounding SCL elements instead of falling into the empty
							// namespace.
							eDataSet = aTargetSCL.CreateElement("DataSet", m_sTargetNameSpaceURI);
							eDataSet.SetAttribute("name", "StatUrg");
							// The reference is found by the DataSet, ReportControl and DOI tags,
							// so the new DataSet is placed ahead of those children.
							eElement = XmlUtils.GetElement(ref eLN0, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
							eLN0.InsertBefore(eDataSet, eElement);
						}
						if (eDataSet != null)
						{
							myEnumerator = nlLLN0FCDAs.GetEnumerator();
							myEnumerator.Reset();
							while(myEnumerator.MoveNext())
							{
								eElement = (XmlElement)myEnumerator.Current;
								if (eElement != null)
								{
									// AppendChild keeps the FCDAs in list order after any already
									// present. There is no duplicate check, so a repeated FCDA is
									// added again.
									eDataSet.AppendChild(aTargetSCL.ImportNode(eElement, true));
								}
							}
							bReturn = true;
						}
					}
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Adds DOtypes and EnumTypes
		/// </summary>
		/// <param name="aTargetSCL">SCD document</param>
		/// <param name="nlDOTypesAndEnums">DOTypes and EnumTypes nodelist</param>
		/// <returns>true or false</returns>
		internal bool SetDOTypesAndEnumTypes(ref XmlDocument aTargetSCL, 
			                                 ref XmlNodeList nlDOTypesAndEnums)
		{
			bool bReturn = false;
			bool bDEL_simple_wanted = false;
			bool bWYE_simple_wanted = false;
			bool bDEL_limit_wanted = false;
			string sPath = null;
			XmlElement eElement = null;
			XmlElement eElement2 = null;
			string sID = null;
			IEnumerator myEnumerator = null;

			if (aTargetSCL != null)
			{
				if (nlDOTypesAndEnums !=  null)
				{
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_DATATYPETEMPLATES;
					eElement = (XmlElement)aTargetSCL.SelectSingleNode(sPath, m_TargetNamespaceManager);
					if (eElement != null)
					{
						// Each of the three lookups sets a flag when any LNodeType DO in the
						// target uses that generic DOType, so that unused generic types can be
						// left out.
						sPath = m_sTargetNSPrefix + XML_LNODETYPE + "/" + m_sTargetNSPrefix + XML_DO + 
							"[@type='" + XML_DOTYPE_FOR_GENERIC_SIMPLE_DEL + "']";
						eElement2 = (XmlElement)eElement.SelectSingleNode(sPath, m_TargetNamespaceManager);
						if (eElement2 != null)
						{
							bDEL_simple_wanted = true;
						}
						sPath = m_sTargetNSPrefix + XML_LNODETYPE + "/" + m_sTargetNSPrefix + XML_DO + 
							"[@type='" + XML_DOTYPE_FOR_GENERIC_LIMIT_DEL + "']";
						eElement2 = (XmlElement)eElement.SelectSingleNode(sPath, m_TargetNamespaceManager);
						if (eElement2 != null)
						{
							bDEL_limit_wanted = true;
						}
						sPath = m_sTargetNSPrefix + XML_LNODETYPE + "/" + m_sTargetNSPrefix + XML_DO + 
							"[@type='" + XML_DOTYPE_FOR_GENERIC_SIMPLE_WYE + "']";
						eElement2 = (XmlElement)eElement.SelectSingleNode(sPath, m_TargetNamespaceManager);
						if (eElement2 != null)
						{
							bWYE_simple_wanted = true;
						}
						myEnumerator = nlDOTypesAndEnums.GetEnumerator();
						myEnumerator.Reset();
						while (myEnumerator.MoveNext())
						{
							eElement2 = (XmlElement)myEnumerator.Current;
							if (eElement2 != null)
							{
								// When both simple types are in use, every node is imported,
								// including GenericLimitDEL even if no DO refers to it.
								if (bDEL_simple_wanted && bWYE_simple_wanted)
								{
									// Appending places nodes after the existing templates. There
									// is no id check, so a type already present is added again.
									eElement.AppendChild(aTargetSCL.ImportNode(eElement2, true));
								}
								else
								{
									sID = eElement2.GetAttribute(XML_ID);
									// Otherwise each of the three generic ids is filtered by its
									// own flag, and every other DOType or EnumType is imported.
									// Example: if only GenericSimpleDEL is used, it is imported
									// while GenericSimpleWYE and GenericLimitDEL are skipped.
									if (sID.CompareTo(XML_DOTYPE_FOR_GENERIC_SIMPLE_DEL) == 0 || sID.CompareTo(XML_DOTYPE_FOR_GENERIC_SIMPLE_WYE) == 0 ||
										sID.CompareTo(XML_DOTYPE_FOR_GENERIC_LIMIT_DEL) == 0)
									{
										if (bDEL_simple_wanted && sID.CompareTo(XML_DOTYPE_FOR_GENERIC_SIMPLE_DEL) == 0)
										{
											eElement.AppendChild(aTargetSCL.ImportNode(eElement2, true));
										}
										else if (bWYE_simple_wanted && sID.CompareTo(XML_DOTYPE_FOR_GENERIC_SIMPLE_WYE) == 0)
										{
											eElement.AppendChild(aTargetSCL.ImportNode(eElement2, true));
										}
										else if (bDEL_limit_wanted && sID.CompareTo(XML_DOTYPE_FOR_GENERIC_LIMIT_DEL) == 0)
										{
											eElement.AppendChild(aTargetSCL.ImportNode(eElement2, true));
										}
									}
									else
									{
										eElement.AppendChild(aTargetSCL.ImportNode(eElement2, true));
									}
								}
							}
						}
						// True once DataTypeTemplates exists, whether or not anything was
						// imported.
						bReturn = true;
					}
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Adds ReportControls
		/// </summary>
		/// <param name="aTargetSCL">SCD document</param>
		/// <param name="hReportControls">ReportControls hashtable</param>
		/// <returns>true or false</returns>
		internal bool SetReportControls(ref XmlDocument aTargetSCL, 
										ref Hashtable hReportControls)
		{
			bool bReturn = false;
			bool bFound = false;
			string sPath = null;
			string sTempValue = null;
			string sName = null;
			XmlElement eElement = null;
			XmlElement eFirstDOI = null;
			XmlElement eDataSet = null;
			XmlElement eReportControl = null;
			XmlNodeList nlDataSets = null;
			XmlNodeList nlReportControls = null;
			string[] arrTags = new string[] { XML_DOI };
			IEnumerator myEnumerator = null;
			IEnumerator myEnumerator2 = null;

			if (aTargetSCL != null)
			{
				if (hReportControls !=  null)
				{
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_IED + 
							"/" + m_sTargetNSPrefix + "AccessPoint/" + m_sTargetNSPrefix + XML_SERVER +
							"/" + m_sTargetNSPrefix + XML_LDEVICE + "/" + m_sTargetNSPrefix + XML_LN0;
					eElement = (XmlElement)aTargetSCL.SelectSingleNode(sPath, m_TargetNamespaceManager);
					if (eElement != null)
					{
						sTempValue = m_sTargetNSPrefix + "DataSet";
						// Both lists are taken once before any insert, so ReportControls added in
						// the loop are not seen as already existing.
						nlDataSets = eElement.SelectNodes(sTempValue, m_TargetNamespaceManager);
						sTempValue = m_sTargetNSPrefix + "ReportControl";
						nlReportControls = eElement.SelectNodes(sTempValue, m_TargetNamespaceManager);
					}
					if (eElement != null && nlDataSets != null && nlReportControls != null)
					{
						// New ReportControls are inserted before the LN0's first DOI.
						eFirstDOI = XmlUtils.GetElement(ref eElement, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
						myEnumerator = nlDataSets.GetEnumerator();
						myEnumerator.Reset();
						while (myEnumerator.MoveNext())
						{
							bFound = false;
							eDataSet = (XmlElement)myEnumerator.Current;
							if (eDataSet != null)
							{
								sName = eDataSet.GetAttribute("name");
								// The hashtable's keys are DataSet names, and each value is the
								// ReportControl element to import for that DataSet.
								if (hReportControls.ContainsKey(sName))
								{
									if (nlReportControls.Count > 0)
									{
										myEnumerator2 = nlReportControls.GetEnumerator();
										myEnumerator2.Reset();
										while (myEnumerator2.MoveNext())
										{
											eReportControl = (XmlElement)myEnumerator2.Current;
											if (eReportControl != null)
											{
												sTempValue = eReportControl.GetAttribute("datSet");
												// A ReportControl whose datSet equals the DataSet
												// name already covers it, so no new one is added.
												// Example: DataSet StatUrg with an existing
												// ReportControl datSet='StatUrg' is skipped.
												if (sTempValue.CompareTo(sName) == 0)
												{
													bFound = true;
												}
											}
										}
									}
									if (bFound == false)
									{
										// The value is cast to XmlElement, so a non-element value
										// makes the cast throw.
										eElement.InsertBefore(
											aTargetSCL.ImportNode(
											(XmlElement)hReportControls[sName], true), eFirstDOI);
									}
								}
							}
						}
						bReturn = true;
					}
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Set language support for SCL document
		/// </summary>
		/// <param name="dSCLDocument">SCD document</param>
		/// <returns>true or false</returns>
		internal bool SetLanguageSupport(ref XmlDocument dSCLDocument)
		{
			bool bReturn = false;
			string sPath = null;

			if (dSCLDocument != null)
			{
				if (dSCLDocument.DocumentElement != null)
				{
					SetNamespaceManager(ref dSCLDocument, (int) SET_NAMESPACE.TARGET);
					// Selects each child of any LDevice whose qualified name starts with LN, which
					// covers both LN and LN0 elements.
					sPath = "//" + m_sTargetNSPrefix + XML_LDEVICE + "/" + m_sTargetNSPrefix + "*[starts-with(name(),'" + XML_LN + "')]";
					XmlNodeList nlElements = dSCLDocument.SelectNodes(sPath, m_TargetNamespaceManager);
					XmlElement eLN = null;
					XmlElement eElement = null;
					XmlElement eParent = null;
					string sValue = null;
					string sValue2 = null;
					// Relative path to the Val of DAI d under a Beh, Mod, Health or NamPlt DOI of
					// the current LN.
					sPath = m_sTargetNSPrefix + XML_DOI + "[@name='Beh' or @name='Mod' or @name='Health' or @name='NamPlt']/" + 
						m_sTargetNSPrefix + XML_DAI + "[@name='d']/" + m_sTargetNSPrefix + XML_VAL;

					IEnumerator myEnumerator = nlElements.GetEnumerator();
					while (myEnumerator.MoveNext())
					{
						eLN = (XmlElement)myEnumerator.Current;
						sValue = eLN.GetAttribute(XML_LNTYPE);
						XmlNodeList nlElements2 = eLN.SelectNodes(sPath, m_TargetNamespaceManager);
						
						IEnumerator myEnumerator2 = nlElements2.GetEnumerator();
						while (myEnumerator2.MoveNext())
						{
							eElement = (XmlElement)myEnumerator2.Current;
							if (eElement.ParentNode != null)
							{
								// Two levels up from Val is the DOI, whose upper-cased name
								// becomes the suffix.
								eParent = (XmlElement)eElement.ParentNode.ParentNode;
								sValue2 = eParent.GetAttribute(XML_NAME);
								if(sValue2 != null)
									sValue2 = sValue2.ToUpper();
							}
							// Example: an LN with lnType MMXU_1 and a Mod DOI gets the Val text
							// MMXU_1_MOD, replacing any previous text.
							eElement.InnerText = sValue + "_" + sValue2;
						}
					}
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Add DAI nodes to non-standard LN's so they can be detected as
		/// non-standard LN's
		/// </summary>
		/// <param name="dSCLDocument">SCD document</param>
		/// <returns>true or false</returns>
		internal bool AddDAIToNonStandardLNs(ref XmlDocument dSCLDocument)
		{
			bool bReturn = false;
			string sPath = null;

			if (dSCLDocument != null)
			{
				SetNamespaceManager(ref dSCLDocument, (int)SET_NAMESPACE.TARGET);
				// Matches the NamPlt DOI of every LN whose lnClass is RFUF, QVVR or RFLO.
				sPath = "//" + m_sTargetNSPrefix + XML_LN + "[@" + XML_LNCLASS + "='" + XML_RFUF + "' or " 
					+ "@" + XML_LNCLASS + "='" + XML_QVVR + "' or " + "@" + XML_LNCLASS + "='" + XML_RFLO + "']" 
					+ "/" + m_sTargetNSPrefix + XML_DOI + "[@name='" + XML_NAMEPLT+ "']";
				XmlNodeList nlNamPlts = dSCLDocument.SelectNodes(sPath, m_TargetNamespaceManager);
				if (nlNamPlts.Count > 0)
				{
					IEnumerator myEnum = nlNamPlts.GetEnumerator();
					XmlElement eNamPlt = null;
					while (myEnum.MoveNext())
					{
						eNamPlt = (XmlElement)myEnum.Current;
						
						// Each call adds a new lnNs DAI with a Val child in the target namespace;
						// running the method twice gives two of them.
						XmlElement eNewDAI = dSCLDocument.CreateElement(XML_DAI, m_sTargetNameSpaceURI);
						eNewDAI.SetAttribute(XML_NAME, "lnNs");
						eNewDAI.SetAttribute("valKind", "Set");
						eNamPlt.AppendChild(eNewDAI);
						XmlElement eNewVal = dSCLDocument.CreateElement(XML_VAL, m_sTargetNameSpaceURI);
						eNewVal.InnerText = "DRAVEVIO";
						eNewDAI.AppendChild(eNewVal);
					}
					// True only if at least one matching NamPlt was found.
					bReturn = true;
				}
			}
			return bReturn;
		}

		/// <summary>
		/// Set LPHD LN's physical name
		/// </summary>
		/// <param name="dSCLDocument">SCD document</param>
		/// <param name="sIEDType">IED type</param>
		/// <returns>true or false</returns>
		internal bool SetLPHDPhysicalName(ref XmlDocument dSCLDocument, string sIEDType)
		{
			bool bReturn = false;
			string sPath = null;

			if (dSCLDocument != null)
			{
				SetNamespaceManager(ref dSCLDocument, (int)SET_NAMESPACE.TARGET);
				sPath = "//" + m_sTargetNSPrefix + 
						XML_LN + "[@" + XML_LNCLASS + "='" + XML_LPHD + "']/" + 
						m_sTargetNSPrefix + XML_DOI + "[@name='" + XML_PHYNAM + "']/" + 
						m_sTargetNSPrefix + XML_DAI + "/@" + XML_SADDR;
				// Only the first matching sAddr in document order is changed.
				XmlAttribute attrSadr = (XmlAttribute) dSCLDocument.SelectSingleNode(sPath, m_TargetNamespaceManager);
				if (attrSadr != null)
				{
					string sValue = attrSadr.Value;
					// Every occurrence of IED in the address is replaced, case-sensitively.
					// Example: IED/PhyNam becomes NA/PhyNam.
					sValue = sValue.Replace(REPLACE_IED, "NA");
					attrSadr.Value = sValue;
					bReturn = true;
				}
			}
			return bReturn;
		}
		#endregion

		#region PRIVATE METHODS

		/// <summary>
		/// Copy SCL document to target
		/// </summary>
		/// <param name="aSourceSCL">source SCL document</param>
		/// <param name="aTargetSCL">target SCL document</param>
		/// <returns>true or false</returns>
		private bool CopySCLDocument(ref XmlDocument aTargetSCL, ref XmlDocument aSourceSCL)
		{
			bool bReturn = false;
			XmlElement eElement = null;
			XmlNodeList nlLNodeTypes = null;
			string sType = null;
			string sPath = null;
			IEnumerator myEnumerator = null;

			if (aTargetSCL != null && aSourceSCL != null)
			{
				// The whole source root is deep-imported, so the target gets its own copy and
				// later edits leave the source untouched. The target must not already have a
				// document element, because an XmlDocument allows only one.
				XmlNode myElement = aTargetSCL.ImportNode(aSourceSCL.DocumentElement.Clone(), true);
				aTargetSCL.AppendChild(myElement);
				// The paths below, and the path the caller builds next, use the target prefix set
				// here.
				SetNamespaceManager(ref aTargetSCL, (int) SET_NAMESPACE.TARGET);
				sPath = "/" + m_sTargetNSPrefix + XML_SCL + "/" + m_sTargetNSPrefix + 
						XML_HEADER + "[@" + XML_TOOLID + "]";
				eElement = (XmlElement)aTargetSCL.SelectSingleNode(sPath, m_TargetNamespaceManager);
				if (eElement != null)
				{
					// Only an existing toolID is overwritten with m_sToolID; a Header without one
					// is left as it is.
					if (eElement.HasAttribute(XML_TOOLID))
					{
						eElement.SetAttribute(XML_TOOLID, m_sToolID);
					}
				}
				sPath = "/" + m_sTargetNSPrefix + XML_SCL + "/" + m_sTargetNSPrefix + 
						XML_DATATYPETEMPLATES + "/" + m_sTargetNSPrefix + XML_LNODETYPE;
				// Every LNodeType id of the copy, LLN0 included, is recorded so that later append
				// calls skip those types.
				nlLNodeTypes = aTargetSCL.SelectNodes(sPath, m_TargetNamespaceManager);
				myEnumerator = nlLNodeTypes.GetEnumerator();
				myEnumerator.Reset();
				while (myEnumerator.MoveNext())
				{
					eElement = (XmlElement)myEnumerator.Current;
					if (eElement != null)
					{
						sType = eElement.GetAttribute(XML_ID);
						if (m_AddedLNodeTypes.IndexOf(sType) < 0)
						{
							m_AddedLNodeTypes.Add(sType);
						}
					}
				}
				bReturn = true;
			}
			return bReturn;
		}

		/// <summary>
		/// Adds DataSets according to removed onestop FCDAs
		/// </summary>
		/// <param name="aTargetSCL">target SCL document</param>
		/// <param name="aSourceSCL">source SCL document</param>
		/// <param name="iOldInst">old instance</param>
		/// <param name="iNewInst">new instance</param>
		/// <param name="sLNClass">LN class</param>
		/// <param name="sPrefix">LN prefix</param>
		/// <returns>true or false</returns>
		private bool AddDataSets(ref XmlDocument aTargetSCL, 
			                     ref XmlDocument aSourceSCL, 
								 int iOldInst, 
								 int iNewInst, 
								 string sLNClass, 
								 string sPrefix)
		{
			bool bRet = false;
			XmlElement eDataSet = null;
			XmlElement eFCDA = null;
			XmlElement eFCDA2 = null;
			XmlElement eLN0 = null;
			XmlElement eRCB = null;
			XmlElement eElement = null;
			XmlNodeList nlFCDAs = null;
			// DataSet positions in XPath are 1-based, so counting starts at 1.
			int iDataSetIndex = 1;
			string[] arrTags = { XML_REPORTCONTROL, XML_DOI };
			string[] arrTags2 = { XML_DOI };
			string sPath = null;
			string sDataSetName = null;
			IEnumerator myEnumerator = null;

			if (aTargetSCL != null && aSourceSCL != null)
			{
				if (sLNClass != null)
				{
					sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + XML_IED + 
							"/" + m_sTargetNSPrefix + "AccessPoint/" + m_sTargetNSPrefix + XML_SERVER +
							"/" + m_sTargetNSPrefix + XML_LDEVICE + "/" + m_sTargetNSPrefix + XML_LN0;
					eLN0 = (XmlElement)aTargetSCL.SelectSingleNode(sPath, m_TargetNamespaceManager);
					if (eLN0 != null)
					{
						// At most eight positional DataSet entries in the source LLN0 are scanned;
						// an index with no FCDA matching this LN is passed over.
						while (iDataSetIndex < 9)   // data set indexes are from 1 to 8
						{
							sPath = "/" + m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + XML_IED +
									"/" + m_sSourceNSPrefix + "AccessPoint/" + m_sSourceNSPrefix + XML_SERVER +
									"/" + m_sSourceNSPrefix + XML_LDEVICE + "/" + m_sSourceNSPrefix +
									XML_LN0 + "/" + m_sSourceNSPrefix + XML_DATASET + "[{0}]/" + 
									m_sSourceNSPrefix + XML_FCDA + "[@" + XML_LNCLASS + "='" + 
									"{1}' and @lnInst='{2}' and @" + XML_PREFIX + "='{3}']";
							// Example: index 2, class MMXU, instance 1 and an empty prefix select
							// the FCDAs in the source LLN0's second DataSet with lnClass MMXU,
							// lnInst 1 and prefix equal to the empty string. An FCDA with no
							// prefix attribute does not match.
							sPath = string.Format(sPath, iDataSetIndex, sLNClass, iOldInst, sPrefix);
							nlFCDAs = aSourceSCL.SelectNodes(sPath, m_SourceNamespaceManager);
							if (nlFCDAs != null && nlFCDAs.Count > 0)
							{
								sPath = "/" + m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + XML_IED +
										"/" + m_sSourceNSPrefix + "AccessPoint/" + m_sSourceNSPrefix + XML_SERVER +
										"/" + m_sSourceNSPrefix + XML_LDEVICE + "/" + m_sSourceNSPrefix +
										XML_LN0 + "/" + m_sSourceNSPrefix + XML_DATASET + "[{0}]/@" + XML_NAME;
								sPath = string.Format(sPath, iDataSetIndex);
								// The name is read from the same DataSet position, so the target
								// DataSet takes the source name.
								sDataSetName = aSourceSCL.SelectSingleNode(sPath, m_SourceNamespaceManager).Value;
								if (sDataSetName != null)
								{
									//Find if DataSet exists already
									eDataSet = (XmlElement)eLN0.SelectSingleNode(
										string.Format(m_sSourceNSPrefix + XML_DATASET + 
										"[@" + XML_NAME + "='{0}']", sDataSetName), m_SourceNamespaceManager);
									if (eDataSet == null) // NO, create one
									{
										// A new DataSet is placed ahead of the reference found by
										// the ReportControl or DOI tags, so DataSets stay before
										// those children.
										eDataSet = aTargetSCL.CreateElement(XML_DATASET, m_sTargetNameSpaceURI);
										eDataSet.SetAttribute(XML_NAME, sDataSetName);
										eElement = XmlUtils.GetElement(ref eLN0, ref arrTags, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
										eLN0.InsertBefore(eDataSet, eElement);
									}
									if (eDataSet != null)
									{
										myEnumerator = nlFCDAs.GetEnumerator();
										myEnumerator.Reset();
										while (myEnumerator.MoveNext())
										{
											eFCDA = (XmlElement)myEnumerator.Current;
											if (eFCDA != null)
											{
												eFCDA2 = (XmlElement)aTargetSCL.ImportNode(eFCDA, true);
												// lnInst is rewritten to the new instance on the
												// imported copy only.
												eFCDA2.SetAttribute("lnInst", iNewInst.ToString());
												eDataSet.AppendChild(eFCDA2);
											}
										}
									}
									//Find correct RCB and move it to right page
									sPath = string.Format(m_sTargetNSPrefix + XML_REPORTCONTROL + "[@" + 
														XML_DATSET + "='{0}']", sDataSetName);
									// A ReportControl is copied only if the target LN0 has none
									// pointing at this DataSet, so repeated matches on the same
									// DataSet name add it just once.
									if (eLN0.SelectSingleNode(sPath, m_TargetNamespaceManager) == null)
									{
										sPath = "/" + m_sSourceNSPrefix + "SCL/" + m_sSourceNSPrefix + XML_IED +
												"/" + m_sSourceNSPrefix + "AccessPoint/" + m_sSourceNSPrefix + XML_SERVER +
												"/" + m_sSourceNSPrefix + XML_LDEVICE + "/" + m_sSourceNSPrefix +
												XML_LN0 + "/" + m_sSourceNSPrefix + XML_REPORTCONTROL + 
												"[@" + XML_DATSET + "='{0}']";
										sPath = string.Format(sPath, sDataSetName);
										eRCB = (XmlElement)aSourceSCL.SelectSingleNode(sPath, m_SourceNamespaceManager);
										if (eRCB != null)
										{
											eElement = XmlUtils.GetElement(ref eLN0, ref arrTags2, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
											// The source ReportControl goes in front of the
											// reference found by the DOI tag in the target LN0.
											eLN0.InsertBefore(aTargetSCL.ImportNode(eRCB, true), eElement);
										}
									}
								}
							}
							// The index advances whether or not this position matched, so the loop
							// ends after position 8.
							iDataSetIndex++;
						}
					}
				}
			}
			return bRet;
		}
		#endregion
	}
}
