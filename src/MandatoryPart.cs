/*
 * Loads a separate XML file of required SCL fragments and hands out pieces of it as node lists for
 * other code to copy. LoadMandatoryElements must run first: it parses the file and calls the
 * inherited SetNamespaceManager with type 1, which fills the source prefix and namespace manager
 * that every getter splices into its XPath. Each getter builds a path rooted at SCLElements. It
 * returns null when no document is loaded, and otherwise the matches, which may be an empty list.
 * GetReportControls instead returns a table keyed by the datSet attribute.
 */
using System.Xml;

namespace SCLFileGenerator
{
	/// <summary>
	/// Summary description for Mandatory.
	/// </summary>
	public class MandatoryPart : BasePart
	{
		/// <summary>
		/// Mandatory elements' document
		/// </summary>
		private XmlDocument m_dMandatoryElements = null;

		/// <summary>
		/// Default constructor
		/// </summary>
		public MandatoryPart()
		{
		}

		#region Public methods (utility functions)

		/// <summary>
		/// Handles the loading of the mandatory elements file and
		/// sets the namespace manager attributes.
		/// </summary>
		/// <param name="sFilePath"></param>
		/// <returns></returns>
		
		internal bool LoadMandatoryElements(string sFilePath)
		{ 
			// Clearing the field first means a null or empty path leaves every getter returning
			// null rather than data from an earlier load.
			bool bResult = false;
			m_dMandatoryElements = null;

			if(sFilePath != null && sFilePath != "")
			{
				// The field is assigned before Load, so if Load throws on a missing file or bad
				// XML, the object left behind has no DocumentElement and the getters still return
				// null.
				m_dMandatoryElements = new XmlDocument();
				// A null resolver stops external DTDs and entities referenced by the file from
				// being fetched.
				m_dMandatoryElements.XmlResolver = null;
				m_dMandatoryElements.Load(sFilePath);
					
				// Type 1 fills the source-side fields; when the root declares a default namespace
				// the prefix becomes "local:", so a path reads /local:SCLElements/local:Private,
				// otherwise /SCLElements/Private.
				SetNamespaceManager(ref m_dMandatoryElements, 1);
				
				bResult = true;
			}
			return bResult;
		}

		internal XmlNodeList GetPrivates()
		{
			XmlNodeList aPrivates =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/" 
					+ m_sSourceNSPrefix + "Private";

				aPrivates = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aPrivates;
		}

		internal XmlNodeList GetLLN0DOIs()
		{
			XmlNodeList aElements =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/" 
					+ m_sSourceNSPrefix + "LLN0DOIs/"
					+ m_sSourceNSPrefix + "DOI";

				aElements = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aElements;
		}
			
		internal XmlNodeList GetLNDOIs()
		{ 
			XmlNodeList aElements =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/" 
					 + m_sSourceNSPrefix + "LNDOIs/"
					 + m_sSourceNSPrefix + "DOI";

				aElements = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aElements;
		}

		internal XmlNodeList GetLLN0DOs()
		{
			XmlNodeList aElements =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/" 
					  + m_sSourceNSPrefix + "LNodeType[@lnClass='LLN0']/"
					  + m_sSourceNSPrefix + "DO";

				aElements = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aElements;
		}
		
		internal XmlNodeList GetLNDOs()
		{
			XmlNodeList aElements =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/" 
					 + m_sSourceNSPrefix + "LNodeType[@lnClass='LN']/"
					 + m_sSourceNSPrefix + "DO";

				aElements = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aElements;
		}

		internal XmlNodeList GetLNodeTypes()
		{ 
			XmlNodeList aElements =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				// In XPath a != test against a missing attribute is false, so LNodeType elements
				// without lnClass are left out along with the LN and LLN0 ones.
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/" 
					+ m_sSourceNSPrefix + "LNodeType[@lnClass!='LN' and @lnClass!='LLN0']";

				aElements = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aElements;
		}
		internal XmlNodeList GetLNs()
		{ 
			XmlNodeList aElements =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/" 
					+ m_sSourceNSPrefix + "LNs/" + m_sSourceNSPrefix + 
					"LN";

				aElements = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aElements;
		}
		internal XmlNodeList GetDOTypesAndEnums()
		{
			XmlNodeList aElements =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				// name() compares the qualified name, so a child written with a prefix, such as
				// x:DOType, does not match even though the wildcard step accepts it.
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/" 
					+ m_sSourceNSPrefix + "DOTypesAndEnums/" 
					+ m_sSourceNSPrefix + "*[name()='DOType' or name()='DAType' or name()='EnumType']";

				aElements = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aElements;
		}
		internal XmlNodeList GetLLN0FCDAs()
		{
			XmlNodeList aElements =  null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				// Only FCDA children of the data set named StatUrg are returned.
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/"  
					+ m_sSourceNSPrefix + "LLN0DataSet/" + m_sSourceNSPrefix + "DataSet[@name='StatUrg']/"
					+ m_sSourceNSPrefix + "FCDA";

				aElements = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);
			}
			
			return aElements;
		}

		internal System.Collections.Hashtable GetReportControls()
		{
			XmlNodeList aReportControlList =  null;
			System.Collections.Hashtable aReportControls = new System.Collections.Hashtable();
			XmlElement eReportControl = null;
			System.Collections.IEnumerator aListEnumerator = null;

			if(m_dMandatoryElements != null && m_dMandatoryElements.DocumentElement != null)
			{
				string sPath = "/" + m_sSourceNSPrefix + "SCLElements/"  
					+ m_sSourceNSPrefix + "ReportControls/" 
					+ m_sSourceNSPrefix + "ReportControl[@datSet]";

				aReportControlList = m_dMandatoryElements.SelectNodes(
					sPath, m_SourceNamespaceManager);

				if (aReportControlList != null && aReportControlList.Count > 0)
				{
					aListEnumerator = aReportControlList.GetEnumerator();

					aListEnumerator.Reset();

					while (aListEnumerator.MoveNext())
					{
						eReportControl = (XmlElement)aListEnumerator.Current;

						if(eReportControl != null)
						{
							// Hashtable.Add throws ArgumentException when two report controls
							// share a datSet value; the value stored is the element node from the
							// loaded document.
							aReportControls.Add(eReportControl.GetAttribute("datSet"), eReportControl);
						}
					}
				}
			}

			return aReportControls;
		}
		#endregion 
	}
}
