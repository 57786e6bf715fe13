/*
 * Inserts Private elements into the first IED of a target SCL XmlDocument and adds the commonSA
 * namespace declaration and schema location to its root. Every public method first calls the
 * inherited SetNamespaceManager with type 2, so the target prefix and manager match the document
 * actually passed. It then finds /SCL/IED and uses XmlUtils.GetElement to pick the child to insert
 * before. Queries with the commonSA prefix resolve only when the target root declares that prefix
 * at the moment SetNamespaceManager runs.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace SCLFileGenerator
{
	/// <summary>
	/// Summary description for Private.
	/// </summary>
	public class PrivatePart : BasePart
	{
		#region Constructor
		public PrivatePart()
		{
		}
		#endregion
		
		#region Public methods

		/// <summary>
		/// This method adds the "Private" element received as a parameter
		/// to the target SCL file.
		/// </summary>
		/// <param name="aTargetSCL"></param>
		/// <param name="ePrivatePart"></param>
		/// <returns></returns>
		public bool AddPrivatePart(ref XmlDocument aTargetSCL, ref XmlElement ePrivatePart)
		{ 
			bool bResult = false;
			XmlElement eTempElement = null;
			XmlElement eAccessPoint = null;
			string [] sElementsToFind = null;
			string sPath = "";

			if (aTargetSCL != null && ePrivatePart != null)
			{
				// The manager is rebuilt on every call because the prefix depends on this
				// document: with a default namespace the path is /local:SCL/local:IED, and without
				// one it is /SCL/IED.
				SetNamespaceManager(ref aTargetSCL, 2);

				sPath  = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "IED"; 
	
				eTempElement = (XmlElement)aTargetSCL.SelectSingleNode(
					sPath, m_TargetNamespaceManager);

				if (eTempElement  != null)
				{
					// Services is tried before AccessPoint, so the Private lands before Services
					// when the IED has one, otherwise before the first AccessPoint; when neither
					// exists GetElement returns null and InsertBefore appends it as the last
					// child.
					sElementsToFind = new string []{ "Services", "AccessPoint" };
		
					// ImportNode with deep=true copies the element and its subtree into the target
					// document, because a node owned by another document cannot be inserted
					// directly.
					eAccessPoint = XmlUtils.GetElement(
						ref eTempElement, ref sElementsToFind, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);

					//add the private part
					eTempElement.InsertBefore(
						aTargetSCL.ImportNode(ePrivatePart, true), eAccessPoint);
					bResult = true;
				}
			}
			return bResult;
		}

		/// <summary>
		/// This method adds the "Private" elements received in 
		/// the "aSourcePrivate" document to the target SCL file.
		/// </summary>
		/// <param name="aTargetSCL"></param>
		/// <param name="aSourcePrivate"></param>
		/// <returns></returns>
		public string AddPrivatePart(ref XmlDocument aTargetSCL, ref XmlDocument aSourcePrivate,
			bool bMenusEnabled, bool bParametersEnabled)
		{
			// This stays null when either document or the IED is missing, or when no Function
			// object with a Name is found.
			string sFBName = null;
			XmlElement eIED = null;
			string sPath = "";
			if (aTargetSCL != null && aSourcePrivate != null)
			{
				// The source manager is built, but the commonSA queries below, including the one
				// run on the source root, use the target manager, so the prefix must be declared
				// in the target.
				SetNamespaceManager(ref aSourcePrivate, 1);
				SetNamespaceManager(ref aTargetSCL, 2);

				sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "IED"; 

				eIED = (XmlElement)aTargetSCL.SelectSingleNode(
					sPath, m_TargetNamespaceManager);

				if (eIED != null)
				{
					XmlElement eTempElement = null;
					XmlElement eReferenceElement = null;
					string [] sElementsToFind = null;

					// The path is relative to the IED, so only a direct Private child with this
					// type is reused; otherwise one is created in the target's default namespace
					// before the first AccessPoint, or appended when there is none.
					sPath = m_sTargetNSPrefix + "Private[@type='DRAVEVIO_CommonSA_FBDescription']";

					eTempElement = (XmlElement)eIED.SelectSingleNode(
						sPath, m_TargetNamespaceManager);

					if (eTempElement == null)
					{
						//add the DRAVEVIO_CommonSA_FBDescription private type
						eTempElement = aTargetSCL.CreateElement("Private", m_sTargetNameSpaceURI);
						eTempElement.SetAttribute("type", "DRAVEVIO_CommonSA_FBDescription");
						
						eReferenceElement = null;
						sElementsToFind = new string [] { "AccessPoint" };
						
						eReferenceElement = XmlUtils.GetElement(
							ref eIED, ref sElementsToFind, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);

						eIED.InsertBefore(eTempElement, eReferenceElement);
					}

					XmlElement eObject = null;
					XmlElement eObjectTypeFunction = null;

					// Whether the FBDescription Private already holds a container decides between
					// copying the whole source root and merging only its Object children.
					sPath = "commonSA:SAObjects";

					eObject = (XmlElement)eTempElement.SelectSingleNode(
						sPath, m_TargetNamespaceManager);
					
					//if there are no SAObjects copy the whole element
					if (eObject == null)
					{
						// The source root is imported with its subtree and stripped of all
						// attributes, namespace declarations included, before it is appended as
						// the new container.
						eObject = (XmlElement)aTargetSCL.ImportNode(
							aSourcePrivate.DocumentElement, true);

						eObject.RemoveAllAttributes();
						
						sPath = "commonSA:Object[@type='Function']";

						eObjectTypeFunction = (XmlElement)eObject.SelectSingleNode(
							sPath, m_TargetNamespaceManager);

						eTempElement.AppendChild(eObject);
					}
					// else select all the SAObjects and copy them
					else
					{
						// Each Object child of the source root is imported deep and appended to
						// the existing container, so running this twice on the same target
						// duplicates them.
						sPath = "commonSA:Object";

						XmlNodeList aSAObjectsList = aSourcePrivate.DocumentElement.SelectNodes(
							sPath, m_TargetNamespaceManager);

						if(aSAObjectsList != null && aSAObjectsList.Count > 0)
						{
							string sObjectType = null;
							XmlElement eTempElem = null;

							for(int i = 0; i < aSAObjectsList.Count;i++)
							{
								eTempElem = (XmlElement)aSAObjectsList.Item(i);

								if ( eTempElem != null)
								{
									// When several objects have type Function, the last one in
									// document order is kept here, unlike the first match taken in
									// the other branch; it is the source node, which is only read
									// for its name.
									if(eTempElem.GetAttribute ("type") == "Function")
									{
										eObjectTypeFunction = eTempElem;
									}
									
									//The attribute "type" is mandatory for SAObjects
									//inside the SAObjects container
									sObjectType = eTempElem.GetAttribute ("type");

									if(sObjectType != null)
									{
										eObject.AppendChild(
											aTargetSCL.ImportNode(eTempElem, true));
									}
								}
							}
						}
					}

					if (eObjectTypeFunction != null)
					{
						// Example: a Function object with Name "ABC" and a Node whose fbRevision
						// is "2" yields "ABC-2"; with no Node the result is "ABC", and a Node
						// without fbRevision gives "ABC-".
						sPath = "commonSA:Name";
					
						XmlElement eFBName = (XmlElement)eObjectTypeFunction.SelectSingleNode(
							sPath, m_TargetNamespaceManager);

						if(eFBName != null)
						{
							sFBName = eFBName.InnerText;

							sPath = "commonSA:Node";

							XmlElement eFBNode = (XmlElement)eObjectTypeFunction.SelectSingleNode(
								sPath, m_TargetNamespaceManager);

							if(eFBNode != null)
							{
								sFBName = sFBName + "-" + eFBNode.GetAttribute("fbRevision");
							}
						}
					}

					if(eObject != null)
					{
						//remove unnecessary SAObjects
						XmlElement eTempElementToRemove = null;

						// Pass 0 handles Parameters and pass 1 Menu, and an enabled flag skips its
						// pass. Only the first match in document order is removed, and the search
						// covers objects that were in the container before this call too.
						for(int i = 0;i< 2;i++)
						{
							if(i==0)
							{
								//If Parameters aren't defined remove the tag <Parameters> from the FB
								if(bParametersEnabled)
									continue;
								sPath = "commonSA:Object[@type='Function']/commonSA:Parameters";
							}
							else if(i==1)
							{
								//If Menu is not defined remove the tag <Menu> from the FB
								if(bMenusEnabled)
									continue;
								sPath = "commonSA:Object[@type='Function']/commonSA:Menu";
							}

							eTempElementToRemove = 
								(XmlElement)eObject.SelectSingleNode(
								sPath, m_TargetNamespaceManager);
							
							if(eTempElementToRemove != null && eTempElementToRemove.ParentNode != null)
								eTempElementToRemove.ParentNode.RemoveChild(eTempElementToRemove);
						}
					}
				}
			}
			return sFBName;
		}
				
		/// <summary>
		/// This method adds the private element for the PCMObject TypeName.
		/// Note! That we take the PCMObject's typename out not the FB's typename
		/// that can be seen from module list.
		/// </summary>
		/// <param name="aTargetSCL"></param>
		/// <param name="sPCMObjectTypeName"></param>
		/// <returns></returns>
		public bool AddPCMObjectTypeName(ref XmlDocument aTargetSCL, string sPCMObjectTypeName)
		{
			bool bResult	= false;
			string sPath	= "";

			if (aTargetSCL != null && sPCMObjectTypeName != null)
			{
				SetNamespaceManager(ref aTargetSCL, 2);

				XmlElement eIED = null;

				sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "IED"; 

				eIED = (XmlElement)aTargetSCL.SelectSingleNode(
					sPath, m_TargetNamespaceManager);
					
				if(eIED != null)
				{
					XmlElement eTempElement = null;
					XmlElement eReferenceElement = null;
					string [] sElementsToFind = null;

					// A new Private is created on every call without looking for an existing one,
					// so repeated calls add one element each.
					eTempElement = aTargetSCL.CreateElement("Private", m_sTargetNameSpaceURI);
					eTempElement.InnerText = sPCMObjectTypeName;
					eTempElement.SetAttribute("type", "DRAVEVIO_PCMObjectTypeName");

					eReferenceElement = null;
					sElementsToFind = new string [] { "AccessPoint" };
					
					eReferenceElement = XmlUtils.GetElement(
						ref eIED, ref sElementsToFind, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);

					eIED.InsertBefore(eTempElement, eReferenceElement);

					bResult = true;								
				}
			}
			return bResult;
		}

		/// <summary>
		/// This method adds "DRAVEVIO_CommonSA_FunctionListDescriptions" element
		/// to "Private" element that is added to IED.
		/// </summary>
		/// <param name="dSCLDocument"></param>
		/// <param name="aApplicationFunctions"></param>
		/// <param name="aSystemFunctions"></param>
		/// <returns></returns>
		internal bool AddFunctionListDescriptions(
			ref XmlDocument dSCLDocument, 
			ref System.Collections.ArrayList aApplicationFunctions, 
			ref System.Collections.ArrayList aSystemFunctions)
		{
			bool bResult = false;
			string sPath = null;
			// Component ids and FunctionInstanceRef values share this one counter across both
			// lists, and it advances only for entries that have a name before a hyphen.
			int iFunctionInstanceRefID = 1;
		
			if(dSCLDocument != null && aApplicationFunctions != null && aSystemFunctions != null)
			{
				SetNamespaceManager(ref dSCLDocument, 2);

				XmlElement eIED = null;
				XmlElement eReferenceElement = null;
				string [] sElementsToFind = null;

				sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "IED"; 

				eIED = (XmlElement)dSCLDocument.SelectSingleNode(
					sPath, m_TargetNamespaceManager);

				if (eIED != null)
				{
					//-------Private--------------------------
					XmlElement ePrivate = dSCLDocument.CreateElement("Private", m_sTargetNameSpaceURI);
					ePrivate.SetAttribute("type", "DRAVEVIO_CommonSA_FunctionListDescriptions");
						
					eReferenceElement = null;
					sElementsToFind = new string [] { "AccessPoint" };
						
					eReferenceElement = XmlUtils.GetElement(
						ref eIED, ref sElementsToFind, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);

					// A new Private and SAObjects container are added on every call; when both
					// lists are empty the container stays empty.
					eIED.InsertBefore(ePrivate, eReferenceElement);

					//---------SAObjects----------------------
					XmlElement eSAobjects = dSCLDocument.CreateElement("commonSA", "SAObjects", "commonSA.dravevio.com");
					ePrivate.AppendChild(eSAobjects);

					// Pass 0 takes the system functions and pass 1 the application functions, so
					// system entries get the lower ids; an empty list adds no Object.
					for(int iTemp = 0;iTemp < 2;iTemp++)
					{
						System.Collections.ArrayList aListToAdd = null;

						if(iTemp == 0)
						{
							aListToAdd = aSystemFunctions;
						}
						else if(iTemp == 1)
						{
							aListToAdd = aApplicationFunctions;
						}

						// Only add SAObject container if it has content
						if(aListToAdd.Count > 0)
						{
							//--------Object---------------------
							XmlElement eObject = dSCLDocument.CreateElement("commonSA", "Object", "commonSA.dravevio.com");
							if(iTemp == 0)
								eObject.SetAttribute("type", "SystemFunctions");
							else
								eObject.SetAttribute("type", "ApplicationFunctions");
							eSAobjects.AppendChild(eObject);

							//--------Application---------------
							XmlElement eApplication = dSCLDocument.CreateElement("commonSA", "Application", "commonSA.dravevio.com");
							eObject.AppendChild(eApplication);

							XmlElement eComponents = dSCLDocument.CreateElement("commonSA", "Components", "commonSA.dravevio.com");
							eApplication.AppendChild(eComponents);

							//--------Components------------------------
							for(int i = 0;i < aListToAdd.Count;i++)
							{
								string sFunctionBlock = (string)aListToAdd[i];

								if(sFunctionBlock != null)
								{	
									string sRevision = "";
									string sName = "";

									// The entry is split at the first hyphen. With the counter at
									// 1, "FB1-3" gives name "FB1", revision "3" and id 1, and
									// "FB1-" gives an empty revision. "FB1" (index -1) and "-3"
									// (index 0) are skipped without using an id.
									int iIndex = sFunctionBlock.IndexOf("-");

									if(iIndex > 0)
									{
										sName = sFunctionBlock.Substring(0, iIndex);

										if(sFunctionBlock.Length > iIndex + 1)
											sRevision = sFunctionBlock.Substring(iIndex+1);

										XmlElement eComponent = dSCLDocument.CreateElement("commonSA", "Component", "commonSA.dravevio.com");
										eComponent.SetAttribute("id", iFunctionInstanceRefID.ToString());
										eComponents.AppendChild(eComponent);

										XmlElement eFBRef = dSCLDocument.CreateElement("commonSA", "FBRef", "commonSA.dravevio.com");
										eFBRef.SetAttribute("fbRevision", sRevision);
										eFBRef.InnerText = sName;
										eComponent.AppendChild(eFBRef);

										//--------FunctionInstanceRef---------------

										XmlElement eFunctionInstanceRef = dSCLDocument.CreateElement("Private", m_sTargetNameSpaceURI);
										eFunctionInstanceRef.SetAttribute("type", "DRAVEVIO_CommonSA_FunctionInstanceRef");
										eFunctionInstanceRef.InnerText = iFunctionInstanceRefID.ToString();

										// contains() is a substring test, so the name FB1 also
										// matches an lnType such as XFB12; every matching LN under
										// every LDevice of the first IED gets the reference.
										sPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "IED/" 
											+ m_sTargetNSPrefix + "AccessPoint/" 
											+ m_sTargetNSPrefix + "Server/"
											+ m_sTargetNSPrefix + "LDevice/"
											+ m_sTargetNSPrefix + "LN"
											+ "[contains(@lnType,'" + sName + "')]";

										XmlNodeList aLNodesList = dSCLDocument.SelectNodes(
											sPath, m_TargetNamespaceManager);

										if(aLNodesList != null && aLNodesList.Count > 0)
										{
											XmlElement eTempLNode = null;
		
											for(int j = 0; j< aLNodesList.Count; j++)
											{
												eTempLNode = (XmlElement)aLNodesList.Item(j);

												if(eTempLNode != null)
												{
													//Add a new FunctionInstanceRef element
													//before the first DOI element

													//get the first DOI element as reference
													sElementsToFind = new string [] { "DOI" };

													eReferenceElement = XmlUtils.GetElement(
														ref eTempLNode, ref sElementsToFind, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);

													// A clone is inserted for each LN because a node can
													// have only one parent; it goes before the LN's
													// first DOI, or at the end when the LN has no DOI.
													eTempLNode.InsertBefore(eFunctionInstanceRef.Clone(), eReferenceElement);
												}
											}
										}
										iFunctionInstanceRefID += 1;
									}
								}
							}
						}
					}
				}
			}
			return bResult;
		}

		internal bool SetValidationAttributes(ref XmlDocument dSCLDocument, string sSchemaLocation)
		{
			bool bResult = false;

			System.Text.StringBuilder sbSchemaLocation = new System.Text.StringBuilder();
			string sTemp = "";
			
			if(dSCLDocument != null && dSCLDocument.DocumentElement != null)
			{
				// This declares on the root the commonSA prefix that the queries in this class
				// rely on.
				dSCLDocument.DocumentElement.SetAttribute (
					"xmlns:commonSA", "commonSA.dravevio.com");
				
				// GetAttribute returns an empty string when the root has no schemaLocation, so the
				// result then starts with a space; calling the method twice appends the pair
				// twice.
				sTemp = dSCLDocument.DocumentElement.GetAttribute ("xsi:schemaLocation");

				sbSchemaLocation.Append (sTemp);

				// sSchemaLocation is joined directly to the file name, so it needs its own
				// trailing separator: "schemas/" gives "schemas/commonSA.xsd".
				sbSchemaLocation.Append (" commonSA.dravevio.com " + sSchemaLocation + "commonSA.xsd");

				dSCLDocument.DocumentElement.SetAttribute ("xsi:schemaLocation", sbSchemaLocation.ToString()); 
			
				bResult = true;
			}
			return bResult;
		}
		#endregion 
	}
}
