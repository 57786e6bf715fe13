/*
 * Builds the Substation section of an SCL XmlDocument from the IED sections it already holds and,
 * in one overload, from a MIMICDecoder's single-line diagram data. Both AddSubstationPart
 * overloads insert a fixed Substation/VoltageLevel/Bay skeleton before the IED element found
 * through XmlUtils.GetElement, then call CreateLNodes. CreateLNodes reads the IEDs' LDevices and
 * fills the bay with LNode references and ConductingEquipment elements. The mimic overload goes on
 * only when CreateLNodes returns true: it clones virtual slave equipment, copies positions,
 * attributes and terminals from matching mimic objects, removes unmatched equipment, and adds a
 * feeder symbol, connectivity nodes and busbar bays. Equipment and mimic objects are joined
 * through name-to-type tables that appear three times and must stay in step.
 */
using System;
using System.Xml;
using System.Collections;
using MIMIC;

namespace SCLFileGenerator
{
	/// <summary>
	/// Implements SCL file SubstationPart creation
	/// </summary>
	public class SubstationPart : BasePart 
	{
		public SubstationPart() 
		{
		}
				
		/// <summary>
		/// Adds a Substation part under the IED elements in the SCL
		/// <param name="aTargetSCL">The SCL file XmlDocument where the file is generated</param>
		/// </summary>
		/// <returns>True, if the operation is successful</returns>					
		public bool AddSubstationPart(ref XmlDocument aTargetSCL) 
		{
			// Returns the result of CreateLNodes, so false for a null document or root and also
			// when no LDevice exists. In that second case the Substation skeleton has already been
			// inserted and stays in the document.
			bool bRet = false;
			string[] arrElementOrder = null;
			XmlElement eFirstIED = null;
			XmlElement eVoltage = null;

			if (aTargetSCL != null && aTargetSCL.DocumentElement != null)
			{
				XmlElement eSCL = aTargetSCL.DocumentElement;

				// Set SCL namespaces
				SetNamespaceManager(ref aTargetSCL, 2);

 
				//Create Substation
				XmlElement eSubstationPart = aTargetSCL.CreateElement("Substation", m_sTargetNameSpaceURI);
				eSubstationPart.SetAttribute("name","TEMPLATE");

				// One-step element path handed to XmlUtils.GetElement, which searches the root
				// using the namespace manager and prefix prepared by SetNamespaceManager.
				arrElementOrder = new string[1] 
					{
						"IED"
					};

				// Get the first IED element
				eFirstIED = XmlUtils.GetElement(ref eSCL, ref arrElementOrder, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);      
				// XmlNode.InsertBefore appends when the reference node is null, so a document
				// without any IED still gets the Substation, as the last child of the root.
				aTargetSCL.DocumentElement.InsertBefore(eSubstationPart, eFirstIED);


				//Create VoltageLevel under Substation
				XmlElement eVoltageLevel = aTargetSCL.CreateElement("VoltageLevel", m_sTargetNameSpaceURI);
				eVoltageLevel.SetAttribute("name","3");
				eSubstationPart.AppendChild(eVoltageLevel);


				//Create Voltage under VoltageLevel
				eVoltage = aTargetSCL.CreateElement("Voltage", m_sTargetNameSpaceURI);
				eVoltage.SetAttribute("multiplier","k");
				eVoltage.SetAttribute("unit","V");
				// Voltage is fixed at text 20 with multiplier k and unit V (20 kV); no value here
				// is taken from the IED data.
				eVoltage.InnerText = "20";
				eVoltageLevel.AppendChild(eVoltage);


				//Create Bay under VoltageLevel
				XmlElement eBay = aTargetSCL.CreateElement("Bay", m_sTargetNameSpaceURI);
				// This Bay is the element CreateLNodes fills with LNodes and ConductingEquipment;
				// everything it adds ends up under this single bay.
				eBay.SetAttribute("name","BAY");			
				eVoltageLevel.AppendChild(eBay);

				//Create standard set of LNodes to the Bay
				bRet = this.CreateLNodes(ref aTargetSCL,ref eBay);
			}


			return bRet;
		}
			
	
		/// <summary>
		/// Adds a Substation part under the IED elements in the SCL
		/// <param name="aTargetSCL">The SCL file XmlDocument where the file is generated</param>
		/// <param name="MimicDecoder">Object containing mimic data</param>
		/// </summary>
		/// <returns>True, if the operation is successful</returns>					
		public bool AddSubstationPart(ref XmlDocument aTargetSCL, MIMICDecoder MimicDecoder) 
		{
			// Same skeleton as the other overload. Returns true only when CreateLNodes succeeded
			// and the whole mimic pass below has run; a null document or root, or a document
			// without LDevices, gives false. An exception from int.Parse on a master attribute is
			// not caught and leaves the method.
			bool bRet = false;
			string[] arrElementOrder = null;
			XmlElement eFirstIED = null;
			XmlElement eVoltage = null;

			if (aTargetSCL != null && aTargetSCL.DocumentElement != null)
			{
				XmlElement eSCL = aTargetSCL.DocumentElement;

				// Set SCL namespaces
				SetNamespaceManager(ref aTargetSCL, 2);

				//Create Substation
				XmlElement eSubstationPart = aTargetSCL.CreateElement("Substation", m_sTargetNameSpaceURI);
				// The names TEMPLATE, "3" and BAY set on these elements reappear below as the
				// literal prefix "TEMPLATE/3/BAY/" of terminal and connectivity node paths, so
				// changing one here means changing those strings as well.
				eSubstationPart.SetAttribute("name","TEMPLATE");

				arrElementOrder = new string[1] 
					{
						"IED"
					};

				// Get the first IED element
				eFirstIED = XmlUtils.GetElement(ref eSCL, ref arrElementOrder, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);      
				aTargetSCL.DocumentElement.InsertBefore(eSubstationPart, eFirstIED);


				//Create VoltageLevel under Substation
				XmlElement eVoltageLevel = aTargetSCL.CreateElement("VoltageLevel", m_sTargetNameSpaceURI);
				eVoltageLevel.SetAttribute("name","3");
				eSubstationPart.AppendChild(eVoltageLevel);


				//Create Voltage under VoltageLevel
				eVoltage = aTargetSCL.CreateElement("Voltage", m_sTargetNameSpaceURI);
				eVoltage.SetAttribute("multiplier","k");
				eVoltage.SetAttribute("unit","V");
				eVoltage.InnerText = "20";
				eVoltageLevel.AppendChild(eVoltage);


				//Create Bay under VoltageLevel
				XmlElement eBay = aTargetSCL.CreateElement("Bay", m_sTargetNameSpaceURI);
				eBay.SetAttribute("name","BAY");			
				eVoltageLevel.AppendChild(eBay);

				//Create standard set of LNodes to the Bay
				if (this.CreateLNodes(ref aTargetSCL,ref eBay)) 
				{
					// Add virtual switches and backup switches!!

					// Create namespace attribute
					string sSXYNS = "http://www.iec.ch/61850/2003/SCLcoordinates";
					// Declares the two extra namespaces on the root with the prefixes sxy and
					// esld. Coordinates x and y below are set in sSXYNS, and dir, master and the
					// copied mimic attributes in sESLDNS.
					aTargetSCL.DocumentElement.SetAttribute("xmlns:sxy",sSXYNS);
					
					// Create namespace attribute
					string sESLDNS = "http://www.dravevio.com/61850/2006/SCL_SLD";
					aTargetSCL.DocumentElement.SetAttribute("xmlns:esld",sESLDNS);

					//Create conducting equipments from the mimic file
					//if there is already a LN for equipment, that one is used,
					//although some different attributes are written from mimic file.
					ArrayList aObjects= MimicDecoder.GetObjects();				

					// Selects every ConductingEquipment in a Bay of the Substation; the target
					// namespace prefix is repeated before each step so that the query matches
					// elements in the SCL namespace.
					string sXPath=@"/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "Substation/" + m_sTargetNSPrefix + "VoltageLevel/" + m_sTargetNSPrefix + "Bay/" + m_sTargetNSPrefix + "ConductingEquipment";
					bool bVirtual = false;
					// Clones are collected here and appended only after the loop.
					// xnListConductingEquipments is selected before any clone exists, so the loop
					// never clones a clone.
					ArrayList aSlaveConductingEquipments = new ArrayList();
					XmlNodeList xnListConductingEquipments = aTargetSCL.SelectNodes(sXPath, this.m_TargetNamespaceManager);

					//First create virtual slave objects, as we must set Master attribute value in non-virutal objects
					foreach (MIMICObject mimicObject in aObjects) 
					{					
						// A mimic object counts as virtual only when its attribute table holds a
						// "virtual" entry equal to "true", ignoring case. The empty catch leaves
						// bVirtual false if reading the entry throws.
						bVirtual = false;

						try 
						{
							if (mimicObject.m_hAttributes != null && mimicObject.m_hAttributes["virtual"] != null) 
							{
								if (mimicObject.m_hAttributes["virtual"].ToString().ToLower() == "true") bVirtual = true;
							}
						}
						catch {}

						if (bVirtual)
						{
							// For a virtual mimic object, every equipment whose name maps to that
							// object's type is cloned. Two virtual objects of the same type
							// therefore give two clones of the same equipment.
							foreach (XmlElement eConductingEquipment in xnListConductingEquipments) 
							{
								string sName = eConductingEquipment.GetAttribute("name");								

								// Maps an equipment name to a mimic object type number, e.g. "Q3"
								// gives 11; unlisted names give 0. This chain is repeated below
								// and inverted in GetConductingEquipmentName, so all three must
								// change together.
								int iEquipmentType = 0;
								if (sName == "Q01") iEquipmentType = 1;
								else if (sName == "Q02") iEquipmentType = 2;
								else if (sName == "Q3") iEquipmentType = 11;
								else if (sName == "Q4") iEquipmentType = 12;
								else if (sName == "Q5") iEquipmentType = 13;
								else if (sName == "Q6") iEquipmentType = 14;
								else if (sName == "Q7") iEquipmentType = 15;
								else if (sName == "Q91") iEquipmentType = 21;
								else if (sName == "Q92") iEquipmentType = 22;
								else if (sName == "Q93") iEquipmentType = 23;
								else if (sName == "Q94") iEquipmentType = 24;
								else if (sName == "Q95") iEquipmentType = 25;
								else if (sName == "Q96") iEquipmentType = 26;
								else if (sName == "Q97") iEquipmentType = 27;
								else if (sName == "Q98") iEquipmentType = 28;
								else if (sName == "Q11") iEquipmentType = 41;
								else if (sName == "Q12") iEquipmentType = 42;
								else if (sName == "Q100") iEquipmentType = 31;
								else if (sName == "Q101") iEquipmentType = 32;
								else if (sName == "Q102") iEquipmentType = 33;
								else if (sName == "Q103") iEquipmentType = 34;
								else iEquipmentType = 0;

								if (mimicObject.m_byObjectType == iEquipmentType)
								{							
									// Clone copies the element with its attributes and children.
									// The children (the LNodes from CreateLNodes) are then
									// stripped, so a slave keeps only the copied attributes and
									// the added virtual="true".
									XmlElement eNewSlaveConductingEquipment = (XmlElement)eConductingEquipment.Clone();
				
									// Children are first copied into a separate list because
									// ChildNodes is a live list, and removing entries while
									// enumerating it directly would change it under the loop.
									ArrayList aChildNodes = new ArrayList();
									foreach (XmlNode xnChild in eNewSlaveConductingEquipment.ChildNodes) 
									{		
										aChildNodes.Add(xnChild);
									}
									foreach (XmlNode xnChild in aChildNodes) 
									{		
										eNewSlaveConductingEquipment.RemoveChild(xnChild);
									}
									XmlAttribute xaVirtualAttr = aTargetSCL.CreateAttribute("virtual");
									xaVirtualAttr.Value = "true";
									eNewSlaveConductingEquipment.Attributes.Append(xaVirtualAttr);
									aSlaveConductingEquipments.Add(eNewSlaveConductingEquipment);
								}
							}
						}
					}

					// Slaves go to the end of the bay, after the LNodes and the equipment built by
					// CreateLNodes. They are picked up by the second selection below.
					foreach (XmlElement eSlaveConductingEquipment in aSlaveConductingEquipments) 
					{		
						eBay.AppendChild(eSlaveConductingEquipment);
					}


					XmlElement eConductingEquipmentForSetAttrs = null;
					//Set attributes to conductingequipments
					xnListConductingEquipments = aTargetSCL.SelectNodes(sXPath, this.m_TargetNamespaceManager);

					// Equipment with a known name but no matching mimic object is collected here.
					// It is removed only after the enumeration has finished.
					ArrayList unEvaluatedConductingEquipments = new ArrayList();

					IEnumerator ieConductingEquipments = xnListConductingEquipments.GetEnumerator();
					// Mimic positions are multiplied by 3 before being written, e.g. PlaceX 40
					// becomes x="120". The same factor scales the ground line, the triangle and
					// the ground connectivity node.
					int iUnitMultiplier = 3;			

					while  (ieConductingEquipments.MoveNext()) 
					{
						eConductingEquipmentForSetAttrs = (XmlElement)ieConductingEquipments.Current;


						string sName = eConductingEquipmentForSetAttrs.GetAttribute("name");
				
						// Same name-to-type chain as above. Equipment whose name is not in it
						// (type 0), such as a Q104 generated by CreateLNodes, is skipped and stays
						// in the bay untouched.
						int iEquipmentType = 0;
						if (sName == "Q01") iEquipmentType = 1;
						else if (sName == "Q02") iEquipmentType = 2;
						else if (sName == "Q3") iEquipmentType = 11;
						else if (sName == "Q4") iEquipmentType = 12;
						else if (sName == "Q5") iEquipmentType = 13;
						else if (sName == "Q6") iEquipmentType = 14;
						else if (sName == "Q7") iEquipmentType = 15;
						else if (sName == "Q91") iEquipmentType = 21;
						else if (sName == "Q92") iEquipmentType = 22;
						else if (sName == "Q93") iEquipmentType = 23;
						else if (sName == "Q94") iEquipmentType = 24;
						else if (sName == "Q95") iEquipmentType = 25;
						else if (sName == "Q96") iEquipmentType = 26;
						else if (sName == "Q97") iEquipmentType = 27;
						else if (sName == "Q98") iEquipmentType = 28;
						else if (sName == "Q11") iEquipmentType = 41;
						else if (sName == "Q12") iEquipmentType = 42;
						else if (sName == "Q100") iEquipmentType = 31;
						else if (sName == "Q101") iEquipmentType = 32;
						else if (sName == "Q102") iEquipmentType = 33;
						else if (sName == "Q103") iEquipmentType = 34;
						else iEquipmentType = 0;

						if (iEquipmentType != 0)
						{
							// Find counterpart from mimic
							// First, set an indicator that no counterpart found
							bool bEqFoundFromMimic = false;
							// groundDummy lives for one equipment element across all mimic objects
							// matched to it. The first "grounded" node creates it, and later
							// "grounded" nodes draw a line to it.
							Ground groundDummy = null;

			
							// Here the virtual flag is read from the XML attribute. Clones carry
							// virtual="true" and originals have no such attribute, so originals
							// match only non-virtual mimic objects and clones only virtual ones.
							bool bObjectIsVirtual = false;
							try 
							{
								if (eConductingEquipmentForSetAttrs.Attributes!= null && eConductingEquipmentForSetAttrs.Attributes["virtual"] != null) 
								{
									if (eConductingEquipmentForSetAttrs.Attributes["virtual"].Value.ToLower() == "true") bObjectIsVirtual = true;
								}
							}
							catch {}

							foreach (MIMICObject eMimicObject in aObjects) 
							{					
								bVirtual = false;

								try 
								{
									if (eMimicObject.m_hAttributes!= null && eMimicObject.m_hAttributes["virtual"] != null) 
									{
										if (eMimicObject.m_hAttributes["virtual"].ToString().ToLower() == "true") bVirtual = true;
									}
								}
								catch {}


								// A match needs an equal type and an equal virtual flag. Every
								// matching mimic object is applied in turn, so with several
								// matches the later one's attributes overwrite the earlier ones,
								// and each match appends its own terminals.
								if (eMimicObject.m_byObjectType == iEquipmentType && bObjectIsVirtual == bVirtual)
								{
									// If found, begin to set the attributes from mimic file!
									int iX, iY;
									iX = eMimicObject.m_ui16PlaceX * iUnitMultiplier;
									iY = eMimicObject.m_ui16PlaceY * iUnitMultiplier;
									eConductingEquipmentForSetAttrs.SetAttribute("x",sSXYNS, iX.ToString());
									eConductingEquipmentForSetAttrs.SetAttribute("y",sSXYNS, iY.ToString());

									if (eMimicObject.m_hAttributes != null) 
									{
										// Every mimic attribute except id, type and virtual is
										// copied into the esld namespace under its own key. A
										// master value is read as a type number and replaced by
										// the equipment name: "11" becomes "Q3", and an unlisted
										// number gives an empty string.
										foreach (string sKey in eMimicObject.m_hAttributes.Keys) 
										{
											if (sKey != "id" && sKey != "type" && sKey != "virtual") // These attributes we don't want from mimic file
											{	
												if (sKey.ToLower() == "master") eConductingEquipmentForSetAttrs.SetAttribute(sKey,sESLDNS, GetConductingEquipmentName(int.Parse(eMimicObject.m_hAttributes[sKey].ToString())));													
												else eConductingEquipmentForSetAttrs.SetAttribute(sKey,sESLDNS, eMimicObject.m_hAttributes[sKey].ToString());
											}
										}
									}

									try 
									{
										// Slave clones get "_Slave" appended to their name, e.g.
										// Q3 becomes Q3_Slave. The empty catch keeps the original
										// name if reading the attributes throws.
										if (eConductingEquipmentForSetAttrs.Attributes!= null && eConductingEquipmentForSetAttrs.Attributes["virtual"] != null) 
										{
											if (eConductingEquipmentForSetAttrs.Attributes["virtual"].Value == "true") 
											{
												string sNewEqName = eConductingEquipmentForSetAttrs.Attributes["name"].Value + "_Slave";
												eConductingEquipmentForSetAttrs.SetAttribute("name", sNewEqName);
											}
										}
									}
									catch {}

									// and create an terminal element from that object
									foreach (Node mimicConductengEquipmentNode in eMimicObject.m_aNodes) 
									{
										string sNodeName = mimicConductengEquipmentNode.m_sNodeName;

										XmlElement eTerminal = aTargetSCL.CreateElement("Terminal", m_sTargetNameSpaceURI);
										// A node name longer than 7 characters that starts with
										// "Busbar" belongs to a busbar bay. For example,
										// "Busbar1/N1" gives connectivityNode
										// "TEMPLATE/3/Busbar1/N1". Any other name is placed in
										// BAY, e.g. "N5" gives "TEMPLATE/3/BAY/N5".
										if (sNodeName.Length > 7 && sNodeName.Substring(0,6) == "Busbar")
										{
											eTerminal.SetAttribute("connectivityNode","TEMPLATE/3/" + sNodeName);
										}
										else
										{
											eTerminal.SetAttribute("connectivityNode","TEMPLATE/3/BAY/" + mimicConductengEquipmentNode.m_sNodeName);
										}

										eTerminal.SetAttribute("substationName","TEMPLATE");
										eTerminal.SetAttribute("voltageLevelName","3");

										if (sNodeName.Length > 7 && sNodeName.Substring(0,6) == "Busbar")
										{
											// The busbar name is split at its first slash:
											// "Busbar1/N1" gives bayName "Busbar1" and cNodeName
											// "N1", matching the bays and connectivity nodes built
											// from GetBusbars below.
											int i = sNodeName.IndexOf("/",0,sNodeName.Length);
											eTerminal.SetAttribute("bayName",sNodeName.Substring(0,i));
											eTerminal.SetAttribute("cNodeName",sNodeName.Substring(i+1, sNodeName.Length - i - 1));
										}
										else
										{
											eTerminal.SetAttribute("bayName","BAY");
											eTerminal.SetAttribute("cNodeName",sNodeName);
										}


										// Create connection to ground
										if (groundDummy!= null && mimicConductengEquipmentNode.m_sNodeName == "grounded") // Now only create connection from the first to the bay
										{
											// When the dummy has a zero x or y, it takes the
											// current node's position, so the line ends at this
											// node instead.
											if (groundDummy.m_iPosX == 0 || groundDummy.m_iPosY == 0)
											{
												groundDummy.m_iPosX = mimicConductengEquipmentNode.m_iX;
												groundDummy.m_iPosY = mimicConductengEquipmentNode.m_iY;
											}
											// Create private element to terminal

											XmlElement ePrivate = aTargetSCL.CreateElement("Private",m_sTargetNameSpaceURI);

											// The Private element holds a line whose end point is
											// the dummy's scaled position and direction. The first
											// grounded terminal of an equipment gets no Private;
											// only the later ones do.
											ePrivate.SetAttribute("type","DRAVEVIO SLD");

											XmlElement eLine = aTargetSCL.CreateElement("esld","Line",sESLDNS);
											XmlElement eStopAt = aTargetSCL.CreateElement("esld","StopAt",sESLDNS);
											iX = groundDummy.m_iPosX * iUnitMultiplier;
											iY = groundDummy.m_iPosY * iUnitMultiplier;


											eStopAt.SetAttribute("x",sSXYNS,iX.ToString());
											eStopAt.SetAttribute("y",sSXYNS,iY.ToString());
											// The dummy is always created facing up, so
											// GetEsldDirection returns "north" here.
											eStopAt.SetAttribute("dir",sESLDNS,this.GetEsldDirection(groundDummy.m_eDirection));


											eLine.AppendChild(eStopAt);
											ePrivate.AppendChild(eLine);

											eTerminal.AppendChild(ePrivate);

										}
										else if (mimicConductengEquipmentNode.m_sNodeName == "grounded") // First create grounded object dummy
										{
											// On the first grounded node, only the position is
											// remembered. The terminal itself is still appended
											// below like any other.
											groundDummy = new Ground(mimicConductengEquipmentNode.m_iX,mimicConductengEquipmentNode.m_iY,Direction.up);
										}

										eConductingEquipmentForSetAttrs.AppendChild(eTerminal);
									}
									bEqFoundFromMimic = true;
								}
							}
							if (!bEqFoundFromMimic) 
							{
								unEvaluatedConductingEquipments.Add(eConductingEquipmentForSetAttrs);
							}
						}
					}


					// Remove extra conducting equipments
					foreach (XmlElement eUnEvaluatedConductingEquipment in unEvaluatedConductingEquipments) 
					{
						// RemoveChild on eBay works because every selected equipment is a direct
						// child of the single Bay created above.
						eBay.RemoveChild(eUnEvaluatedConductingEquipment);
					}

					// Add TriangleSymbol to the bay if there is any
					Triangle triTriangle = MimicDecoder.GetTriangleSymbol();
					// The decoder may return null. Otherwise one extra ConductingEquipment, IFL1
					// of type IFL, is appended with scaled coordinates and a single terminal in
					// BAY named after the triangle's node.
					if (triTriangle!=null) 
					{
						int iX = triTriangle.m_iPosX*iUnitMultiplier;
						int iY = triTriangle.m_iPosY*iUnitMultiplier;


						XmlElement eNewConductingEquipment = aTargetSCL.CreateElement("ConductingEquipment", m_sTargetNameSpaceURI);
						eNewConductingEquipment.SetAttribute("name", "IFL1");
						eNewConductingEquipment.SetAttribute("desc", "in/out feeder");
						eNewConductingEquipment.SetAttribute("type", "IFL");												
						eNewConductingEquipment.SetAttribute("x",sSXYNS, iX.ToString());
						eNewConductingEquipment.SetAttribute("y",sSXYNS, iY.ToString());
						// Maps up to north, down to south, right to west and left to east. Any
						// other direction writes no dir attribute.
						switch (triTriangle.m_eDirection)
						{
							case Direction.up:
								eNewConductingEquipment.SetAttribute("dir",sESLDNS,"north");
							break;
					
							case Direction.down:
								eNewConductingEquipment.SetAttribute("dir",sESLDNS,"south");
							break;
					
							case Direction.right:
								eNewConductingEquipment.SetAttribute("dir",sESLDNS,"west");
							break;

							case Direction.left:
								eNewConductingEquipment.SetAttribute("dir",sESLDNS,"east");
							break;
						}
						eBay.AppendChild(eNewConductingEquipment);
						
						XmlElement eTerminal = aTargetSCL.CreateElement("Terminal", m_sTargetNameSpaceURI);
						eTerminal.SetAttribute("connectivityNode","TEMPLATE/3/BAY/" + triTriangle.m_Node.m_sNodeName);
						eTerminal.SetAttribute("substationName","TEMPLATE");
						eTerminal.SetAttribute("voltageLevelName","3");
						eTerminal.SetAttribute("bayName","BAY");
						eTerminal.SetAttribute("cNodeName",triTriangle.m_Node.m_sNodeName);

						eNewConductingEquipment.AppendChild(eTerminal);					
					}

					// From here on only virtual connections, so no need to place
					ArrayList aMimicNodes = MimicDecoder.GetNodes();		
					// Every mimic node other than "grounded" becomes a ConnectivityNode in BAY.
					// However many grounded nodes there are, only a single ConnectivityNode is
					// made for them, tracked by bIsGroundCreated.
					ArrayList aGroundSymbols = MimicDecoder.GetGroundSymbols();	
					bool bIsGroundCreated = false;

					foreach (Node mimicNode in aMimicNodes) 
					{

						if (mimicNode.m_sNodeName != "grounded")
						{
							XmlElement eNewConnectivityNode = aTargetSCL.CreateElement("ConnectivityNode", m_sTargetNameSpaceURI);
							eNewConnectivityNode.SetAttribute("name", mimicNode.m_sNodeName);
							eNewConnectivityNode.SetAttribute("pathName", "TEMPLATE/3/BAY/" + mimicNode.m_sNodeName);

							eBay.AppendChild(eNewConnectivityNode);
						}
						else
						{
							if (!bIsGroundCreated)
							{
								XmlElement eNewConnectivityNode = aTargetSCL.CreateElement("ConnectivityNode", m_sTargetNameSpaceURI);
								eNewConnectivityNode.SetAttribute("name", mimicNode.m_sNodeName);
								eNewConnectivityNode.SetAttribute("pathName", "TEMPLATE/3/BAY/" + mimicNode.m_sNodeName);
								
								// The ground node's position comes from the first ground symbol if
								// the decoder has any, otherwise from the node itself when either
								// coordinate is nonzero. A node at (0,0) with no ground symbols
								// gets no position. The empty catch still keeps the node if
								// reading the symbol throws.
								try 
									{
										// Create coordinates for dummy ground
										if (aGroundSymbols!= null && aGroundSymbols.Count >0) 
										{
											int iX, iY;
											iX = ((Ground)aGroundSymbols[0]).m_iPosX * iUnitMultiplier;
											iY = ((Ground)aGroundSymbols[0]).m_iPosY * iUnitMultiplier;
											eNewConnectivityNode.SetAttribute("x",sSXYNS, iX.ToString());
											eNewConnectivityNode.SetAttribute("y",sSXYNS, iY.ToString());

											// Create direction for dummy ground

											switch (((Ground)aGroundSymbols[0]).m_eDirection)
											{
												case Direction.up:
													eNewConnectivityNode.SetAttribute("dir",sESLDNS,"north");
													break;
					
												case Direction.down:
													eNewConnectivityNode.SetAttribute("dir",sESLDNS,"south");
													break;
					
												case Direction.right:
													eNewConnectivityNode.SetAttribute("dir",sESLDNS,"west");
													break;

												case Direction.left:
													eNewConnectivityNode.SetAttribute("dir",sESLDNS,"east");
													break;
											}
										}
										else if (mimicNode.m_iX != 0 || mimicNode.m_iY != 0) 
										{
											int iX, iY;
											iX = mimicNode.m_iX * iUnitMultiplier;
											iY = mimicNode.m_iY * iUnitMultiplier;
											eNewConnectivityNode.SetAttribute("x",sSXYNS, iX.ToString());
											eNewConnectivityNode.SetAttribute("y",sSXYNS, iY.ToString());									
										}
									}
									catch {}
									// Appended whether or not coordinates were written. The flag
									// is set afterwards, so later grounded nodes are skipped.
									eBay.AppendChild(eNewConnectivityNode);
									bIsGroundCreated = true;
								}
						}


					}

					// Each busbar becomes its own Bay under the VoltageLevel, placed after BAY and
					// named by the busbar.
					ArrayList aBusbars =  MimicDecoder.GetBusbars();
					if (aBusbars!=null) 
					{
						foreach (Busbar busBusbar in aBusbars)
						{
							XmlElement eNewBay = aTargetSCL.CreateElement("Bay", m_sTargetNameSpaceURI);
							eNewBay.SetAttribute("name", busBusbar.m_sBusbarName);
							eVoltageLevel.AppendChild(eNewBay);

							foreach (Node mimicNode in busBusbar.m_aNodes) 
							{
								XmlElement eNewConnectivityNode = aTargetSCL.CreateElement("ConnectivityNode", m_sTargetNameSpaceURI);

								// The name keeps the part after the first slash and pathName keeps
								// the full name: "Busbar1/N1" gives name "N1" and pathName
								// "TEMPLATE/3/Busbar1/N1". Without a slash, IndexOf returns -1 and
								// the whole name is used.
								int i = mimicNode.m_sNodeName.IndexOf("/",0,mimicNode.m_sNodeName.Length);
								eNewConnectivityNode.SetAttribute("name",mimicNode.m_sNodeName.Substring(i+1, mimicNode.m_sNodeName.Length - i - 1));
								eNewConnectivityNode.SetAttribute("pathName", "TEMPLATE/3/" + mimicNode.m_sNodeName);
						
								eNewBay.AppendChild(eNewConnectivityNode);
							}
						}

					}


					// Set return value
					bRet = true;
				}
			}


			return bRet;
		}

		
		/// <summary>
		/// Gets name of the conducting equipment from mimic object types
		/// <param name="iObjectType">Type of conducting equipment from mimic object type definitions</param>
		/// </summary>
		/// <returns>Conducting equipment name as string</returns>	
		private string GetConductingEquipmentName(int iObjectType)
		{

			// Inverse of the name-to-type chains in AddSubstationPart, used only for the master
			// attribute. For example, 41 returns "Q11", and any number not listed returns an empty
			// string.
			switch (iObjectType)
			{
				case 1 : return "Q01";
				case 2 : return "Q02";
				case 11 : return "Q3";
				case 12 : return "Q4";
				case 13 : return "Q5";
				case 14 : return "Q6";
				case 15 : return "Q7";
				case 21 : return "Q91";
				case 22 : return "Q92";
				case 23 : return "Q93";
				case 24 : return "Q94";
				case 25 : return "Q95";
				case 26 : return "Q96";
				case 27 : return "Q97";
				case 28 : return "Q98";
				case 41 : return "Q11";
				case 42 : return "Q12";
				case 31 : return "Q100";
				case 32 : return "Q101";
				case 33 : return "Q102";
				case 34 : return "Q103";
				default: return "";
			}
		}


		/// <summary>
		/// Gets English language string representation of direction from mimic direction
		/// <param name="dir">Direction from the mimic file</param>
		/// </summary>
		/// <returns>Direction as string</returns>	
		private string GetEsldDirection(Direction dir)
		{

			// Maps down to south, up to north, right to east and left to west; any other value
			// gives an empty string. Only the ground line end point uses this method.
			switch (dir)
			{
				case Direction.down : return "south";
				case Direction.up : return "north";
				case Direction.right : return "east";
				case Direction.left : return "west";
				default: return "";
			}
		}



		/// <summary>
		/// Creates standard LNodes to Bay
		/// <param name="aTargetSCL">The SCL file XmlDocument where the file is generated</param>
		/// <param name="eBay">Bay-element where the LNodes are generated</param>
		/// </summary>
		/// <returns>True, if the operation is successful</returns>							
		private bool CreateLNodes(ref XmlDocument aTargetSCL,ref XmlElement eBay) 
		{

			// Walks every IED and each of its LDevices. For each LDevice it first inserts
			// bay-level LNodes for the listed classes, then attaches an LNode for each
			// switching-related LN to a ConductingEquipment it finds or creates in the bay.
			// Returns true once any LDevice has been processed.
			bool bRet = false;
			string sXPath = null;
			string[] arrElementOrder = null;
			// Names equipment for instances missing from the table below as Q100, Q101 and so on.
			// It is local, so every call starts again at 100.
			int breakerIndex = 100;

			if (aTargetSCL != null && eBay != null) 
			{
				string sIEDName =  null;
				string sInstName = null;
				XmlNodeList xmlNodeListIEDs;
				XmlElement eIedInList;


				// Only IED elements that are direct children of the root are selected.
				sXPath = @"/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "IED";
				xmlNodeListIEDs = aTargetSCL.SelectNodes(sXPath, m_TargetNamespaceManager);
		
				eIedInList = null;

				//Populate all IED's
				IEnumerator ieIeds = xmlNodeListIEDs.GetEnumerator();
				while  (ieIeds.MoveNext()) 
				{
					eIedInList = (XmlElement) ieIeds.Current;

					sIEDName = eIedInList.GetAttribute("name");		

					// The .// step finds LDevice elements at any depth below the IED.
					sXPath = @".//" + m_sTargetNSPrefix + "LDevice";

					XmlNodeList xmlNodeListLDevices = eIedInList.SelectNodes(sXPath, m_TargetNamespaceManager);
				


					XmlElement eLDevInList = null;

					//Populate all LDevices
					IEnumerator ieLDevices = xmlNodeListLDevices.GetEnumerator();

			
					while  (ieLDevices.MoveNext()) 
					{
						eLDevInList = (XmlElement) ieLDevices.Current;

						sInstName = eLDevInList.GetAttribute("inst");

						// Selects child elements whose name starts with LN (both LN0 and LN) and
						// whose lnClass starts with one of the strings. Because starts-with is
						// used, 'P' matches every class starting with P and 'M' every class
						// starting with M.
						sXPath = m_sTargetNSPrefix + "*[starts-with(name(),'LN') and (starts-with(@lnClass,'LLN0') or starts-with(@lnClass,'P') or starts-with(@lnClass,'RB') or starts-with(@lnClass,'M') or starts-with(@lnClass,'RFUF') or starts-with(@lnClass,'RDRE') or starts-with(@lnClass,'QVVR') or starts-with(@lnClass,'GGIO') or starts-with(@lnClass,'SIMG'))]";
						XmlNodeList xmlNodeListLNodesInLDevice = eLDevInList.SelectNodes(sXPath, this.m_TargetNamespaceManager);


						XmlElement eLNInLDevice = null;
						XmlElement eLNode = null;
						
						//Populate the createable LNs in IED
						IEnumerator ieLNodesInLDevice = xmlNodeListLNodesInLDevice.GetEnumerator();

			
						while  (ieLNodesInLDevice.MoveNext()) 
						{
							eLNInLDevice = (XmlElement) ieLNodesInLDevice.Current;

							eLNode = aTargetSCL.CreateElement("LNode", m_sTargetNameSpaceURI);

							eLNode.SetAttribute("iedName", sIEDName);
							eLNode.SetAttribute("ldInst", sInstName);
							eLNode.SetAttribute("lnClass", eLNInLDevice.GetAttribute("lnClass"));

							// Prefix and inst are not copied for LN0. For other LNs, GetAttribute
							// returns an empty string when the attribute is missing, so prefix or
							// lnInst may be written empty.
							if (eLNInLDevice.Name != "LN0") 
							{
								eLNode.SetAttribute("prefix", eLNInLDevice.GetAttribute("prefix"));
								eLNode.SetAttribute("lnInst", eLNInLDevice.GetAttribute("inst"));
							}

							arrElementOrder = new string[1] 
							{
								"ConductingEquipment"
							};

							// Find the place where it is inserted based on ConductingEquipment tags
							XmlElement eFirstCEInList = XmlUtils.GetElement(ref eBay, ref arrElementOrder, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);      
							eBay.InsertBefore(eLNode, eFirstCEInList);

						}

				
						//Populate all executable LNs
						sXPath = m_sTargetNSPrefix + "LN[@lnClass = 'CSWI' or @lnClass = 'CILO' or starts-with(@lnClass,'RSYN') or starts-with(@lnClass,'RREC') or @lnClass = 'XCBR' or @lnClass = 'XSWI']";
					
						// Second pass over the same LDevice: only LN elements with these control
						// and switch classes (or classes starting with RSYN or RREC) are tied to
						// equipment.
						xmlNodeListLNodesInLDevice = eLDevInList.SelectNodes(sXPath, this.m_TargetNamespaceManager);
						XmlElement eConductingEquipmentInList = null;
					
						ieLNodesInLDevice = xmlNodeListLNodesInLDevice.GetEnumerator();
						string sInstance = null;
						string sPrefix = null;
						
						while  (ieLNodesInLDevice.MoveNext()) 
						{
							

							eLNInLDevice = (XmlElement) ieLNodesInLDevice.Current;
							sInstance = eLNInLDevice.GetAttribute("inst");
							sPrefix = eLNInLDevice.GetAttribute("prefix");											


							// Find a correct conducting equipment
							sXPath = m_sTargetNSPrefix +
								"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='" + 
								sInstance + "']]";
							// Equipment is matched by any child LNode with the same lnInst. LNs of
							// different classes that share an instance number, even across
							// LDevices and IEDs, therefore land in the same equipment.
							eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager); 


							// Modify indexes from 120 etc. from all possible controls to found conducring equipment
							if ( eConductingEquipmentInList == null &&
								(sInstance.Equals("120") || sInstance.Equals("80") || sInstance.Equals("70")))
							{
								// Instances 120, 80 and 70 are grouped. When no equipment holds
								// the instance itself, the other two are tried in the order shown,
								// e.g. 70 tries 80 and then 120.
								switch( sInstance )
								{
									case "120":
										// If not 80, check also 70
										sXPath = m_sTargetNSPrefix + 
											"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='80']]";
										eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager); 
										if (eConductingEquipmentInList == null ) {
											sXPath = m_sTargetNSPrefix + 
												"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='70']]";
											eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager);
										}
										break;
									
									case "80":
										// Check also 120, as commands from all indexes must be in the same conducting equipment
										sXPath = m_sTargetNSPrefix + 
											"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='120']]";
										eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager); 
										if (eConductingEquipmentInList == null ) {
											sXPath = m_sTargetNSPrefix + 
												"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='70']]";
											eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager);
										}
										break;

									case "70":
										// Check 80 and 120
										sXPath = m_sTargetNSPrefix + 
											"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='80']]";
										eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager); 
										if (eConductingEquipmentInList == null ) {
											sXPath = m_sTargetNSPrefix + 
												"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='120']]";
											eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager);
										}
										break;												
									
								}
							}

							// Check also for FB 121 and 71
							if ( eConductingEquipmentInList == null &&
								(sInstance.Equals("121") || sInstance.Equals("71"))) 
							{
								// Instances 121 and 71 are grouped the same way, each trying only
								// the other.
								switch( sInstance ) 
								{
									case "121":
										// Check also 71
										sXPath = m_sTargetNSPrefix + 
											"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='71']]";
										eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager); 
										break;
									
									case "71":
										// Check also 121
										sXPath = m_sTargetNSPrefix + 
											"ConductingEquipment[" + m_sTargetNSPrefix + "LNode[@lnInst='121']]";
										eConductingEquipmentInList = (XmlElement) eBay.SelectSingleNode(sXPath, m_TargetNamespaceManager); 
										break;												
									
								}
							}


							// Name and desc follow the instance table below. Unlisted instances
							// take the next number from breakerIndex: the first gives Q100 and the
							// second Q101, which the mimic pass maps to types 31 and 32.
							if (eConductingEquipmentInList == null)
							{
								//Create the conducting equipment, if not found

								eConductingEquipmentInList = aTargetSCL.CreateElement("ConductingEquipment",m_sTargetNameSpaceURI);

								if (sInstance.Equals("120") || sInstance.Equals("80") || sInstance.Equals("70"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q01");
									eConductingEquipmentInList.SetAttribute("desc", "Circuit Breaker 1");
								}
								else if (sInstance.Equals("121") || sInstance.Equals("71"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q02");
									eConductingEquipmentInList.SetAttribute("desc", "Circuit Breaker 2");
								}
								else if (sInstance.Equals("122"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q3");
									eConductingEquipmentInList.SetAttribute("desc", "Disconnector 1");
								}
								else if (sInstance.Equals("123"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q4");
									eConductingEquipmentInList.SetAttribute("desc", "Disconnector 2");
								}
								else if (sInstance.Equals("124"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q5");
									eConductingEquipmentInList.SetAttribute("desc", "Disconnector 3");
								}
								else if (sInstance.Equals("125"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q6");
									eConductingEquipmentInList.SetAttribute("desc", "Disconnector 4");
								}
								else if (sInstance.Equals("126"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q7");
									eConductingEquipmentInList.SetAttribute("desc", "Disconnector 5");
								}
								else if (sInstance.Equals("127"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q91");
									eConductingEquipmentInList.SetAttribute("desc", "Switch Controller 1");
								}
								else if (sInstance.Equals("128"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q92");
									eConductingEquipmentInList.SetAttribute("desc", "Switch Controller 2");
								}
								else if (sInstance.Equals("129"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q93");
									eConductingEquipmentInList.SetAttribute("desc", "Switch Controller 3");
								}
								else if (sInstance.Equals("130"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q94");
									eConductingEquipmentInList.SetAttribute("desc", "Switch Controller 4");
								}
								else if (sInstance.Equals("131"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q95");
									eConductingEquipmentInList.SetAttribute("desc", "Switch Controller 5");
								}
								else if (sInstance.Equals("132"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q96");
									eConductingEquipmentInList.SetAttribute("desc", "Switch Controller 6");
								}
								else if (sInstance.Equals("133"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q97");
									eConductingEquipmentInList.SetAttribute("desc", "Switch Controller 7");
								}
								else if (sInstance.Equals("134"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q98");
									eConductingEquipmentInList.SetAttribute("desc", "Switch Controller 8");
								}
								else if (sInstance.Equals("139"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q11");
									eConductingEquipmentInList.SetAttribute("desc", "Three state disconnector 1");
								}
								else if (sInstance.Equals("140"))
								{
									eConductingEquipmentInList.SetAttribute("name", "Q12");
									eConductingEquipmentInList.SetAttribute("desc", "Three state disconnector 2");
								}
								else {
									eConductingEquipmentInList.SetAttribute("name", "Q" + breakerIndex);
									eConductingEquipmentInList.SetAttribute("desc", "Switching device");
									breakerIndex++;
								}

								// Set the type
										
								string sUpper = sPrefix.ToUpper();
								// Prefixes DCO, DCO3, ESW and ESW3 (in any case) give DIS.
								// Otherwise prefix CB or instance 80, 70 or 71 gives CBR, and
								// anything else gives an empty type. The prefix test runs first,
								// so ESW on instance 80 gives DIS.
								if ( sUpper.Equals("DCO") || sUpper.Equals("DCO3") || sUpper.Equals("ESW") || sUpper.Equals("ESW3"))
									eConductingEquipmentInList.SetAttribute("type", "DIS");
								else if ( sUpper.Equals("CB") || sInstance.Equals("80") || sInstance.Equals("70") || sInstance.Equals("71"))
									eConductingEquipmentInList.SetAttribute("type", "CBR");


								else
									eConductingEquipmentInList.SetAttribute("type", "");
										
										
								// Insert the element in the correct order
								eBay.AppendChild(eConductingEquipmentInList);

							}


							// Create LNode
							if (eConductingEquipmentInList != null) 
							{
								// Not inserting but appending
								eLNode = aTargetSCL.CreateElement("LNode", m_sTargetNameSpaceURI);

								// Populate common attributes
								eLNode.SetAttribute("iedName",sIEDName);
								// This LNode is appended inside the equipment and carries lnInst,
								// so a later LN with the same instance finds this equipment
								// through the lookup above.
								eLNode.SetAttribute("ldInst",sInstName);
								eLNode.SetAttribute("lnClass",eLNInLDevice.GetAttribute("lnClass"));
								eLNode.SetAttribute("lnInst", sInstance);
								eLNode.SetAttribute("prefix", sPrefix);
								
								eConductingEquipmentInList.AppendChild(eLNode);

							}

							
						}


						// Set once per LDevice and never reset, so true only means at least one
						// LDevice existed. A document without IEDs or LDevices returns false.
						bRet = true;
					}
				}

			}

		
			return bRet;
		}

	}
}
