using System;
using System.Xml;

namespace SCLFileGenerator
{
	/// <summary>
	/// Summary description for BasePart.
	/// </summary>
	public class BasePart
	{
		#region Constants
		// -----------------------------------------------------------------------------------------------------
		// Constants
		// -----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Prefix for local namespace 
		/// </summary>
		protected const string LOCAL_NS = "local";
		#endregion
		
		#region Variables
		// -----------------------------------------------------------------------------------------------------
		// Variables 
		// -----------------------------------------------------------------------------------------------------
		/// <summary>
		/// Source document's namespace manager
		/// </summary>
		protected XmlNamespaceManager m_SourceNamespaceManager;

		/// <summary>
		/// Target document's namespace manager
		/// </summary>
		protected XmlNamespaceManager m_TargetNamespaceManager;

		/// <summary>
		/// Element's tool ID attribute
		/// </summary>
		protected string m_sToolID = "SCLFileGenerator ver 1.24";
		
		/// <summary>
		/// Namespace prefix of the source file
		/// </summary>
		protected string m_sSourceNSPrefix = "";

		/// <summary>
		/// Namespace prefix of the target file
		/// </summary>
		protected string m_sTargetNSPrefix = "";
		
		/// <summary>
		/// Default Namespace URI of the source file
		/// </summary>
		protected string m_sSourceNameSpaceURI = "";

		/// <summary>
		/// Default Namespace URI of the target file
		/// </summary>
		protected string m_sTargetNameSpaceURI = "";

		#endregion
	
		#region Constructor
		// -----------------------------------------------------------------------------------------------------
		// Constructor
		// -----------------------------------------------------------------------------------------------------
		// The default constructor is sufficient, so none is defined here.
		#endregion
		
		#region Protected methods (utility functions)

		/// <summary>
		/// Set the namespace manager attributes for the documents
		/// </summary>
		/// <param name="aDocument"></param>
		/// <param name="shType"></param>
		protected void SetNamespaceManager(
			ref XmlDocument aDocument, short shType)
		{
			// shType 1 fills the source manager and prefix fields, 2 fills the target ones; any
			// other value leaves aNSManager null, and the AddNamespace call below would then throw
			// on the first non-xml namespace.
			string sKey = null;
			if (aDocument != null)
			{
				XmlNamespaceManager aNSManager = null;
				if (shType == 1)
				{
					m_SourceNamespaceManager = new XmlNamespaceManager(aDocument.NameTable);
					aNSManager = m_SourceNamespaceManager;
					m_sSourceNSPrefix = "";
					m_sSourceNameSpaceURI = "";
				}
				else if (shType == 2)
				{
					m_TargetNamespaceManager = new XmlNamespaceManager(aDocument.NameTable);
					aNSManager = m_TargetNamespaceManager;
					m_sTargetNSPrefix = "";
					m_sTargetNameSpaceURI = "";
				}
				// Only namespaces in scope on the document element are registered, so a namespace
				// declared first on a deeper element cannot be used in XPath through these
				// managers.
				System.Xml.XPath.XPathNavigator nav = aDocument.DocumentElement.CreateNavigator();
				if (nav.MoveToFirstNamespace())
				{
					do
					{
						// Skips the built-in "xml" prefix, and also any prefix that merely starts
						// with "xml" (e.g. "xmlx").
						if (!nav.Name.StartsWith("xml"))
						{
							// Get the default Namespace URI
							if (nav.Name == "")
							{
								// XPath 1.0 cannot address the default namespace without a prefix,
								// so it is bound to "local" and paths are built as
								// "local:SCL/local:IED".
								sKey = LOCAL_NS;
								if (shType == 1)
								{
									m_sSourceNSPrefix = LOCAL_NS;
									m_sSourceNSPrefix += ":";
									m_sSourceNameSpaceURI = nav.Value;
								}
								else if (shType == 2)
								{
									m_sTargetNSPrefix = LOCAL_NS;
									m_sTargetNSPrefix += ":";
									m_sTargetNameSpaceURI = nav.Value;
								}
							}
							else
								sKey = nav.Name;

							// A prefix with no default namespace leaves the NS prefix field empty,
							// so built paths fall back to unprefixed names.
							aNSManager.AddNamespace(sKey, nav.Value);
						}
					} while (nav.MoveToNextNamespace());
				}
			}
		}

		#endregion
	}
}
