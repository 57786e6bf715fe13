using System.Xml;
using System.Collections;

namespace SCLFileGenerator
{
	/// <summary>
	/// Summary description for XmlUtils.
	/// </summary>
	public class XmlUtils
	{
		public XmlUtils()
		{
		}

		/// <summary>
		/// Find elements from a element using XPath, so that elements are searched in
		/// the order that is given in array, so that elements in beginning of the list
		/// have greater priority in searching algorithm. 
		/// 
		/// ! Use for example if elements have to be inserted in the defined order
		/// ! or need for example because some elements may be optional
		/// </summary>
		/// <param name="sourceElement">source element</param>
		/// <param name="elementsToFind">elements to find (for example "LN0", "Settings")</param>
		/// <returns>for example "LN0" element or "Settings" element or cloned "Settings" element</returns>
		internal static XmlElement GetElement (
			ref XmlElement sourceElement, 
			ref string [] elementsToFind,
			ref XmlNamespaceManager NSManager,
			ref string sNS)
		{
			XmlElement eTempElement = null;
			IEnumerator aListEnumerator = null;
			string sPath = null;

			if(sourceElement != null && elementsToFind != null && NSManager != null)
			{
				// Start from beginning of list, because elements are normally defined in SCL in correct order
				aListEnumerator = elementsToFind.GetEnumerator();
				aListEnumerator.Reset();

				while(aListEnumerator.MoveNext())
				{
					// sNS is the prefix including its colon (e.g. "local:"), or empty when the
					// document has no default namespace.
					sPath = sNS + (string)aListEnumerator.Current;

					// Searches only direct children; the first name in the array that matches
					// wins, even if a later one appears earlier in the document.
					eTempElement = (XmlElement) sourceElement.SelectSingleNode (sPath, NSManager);

					// Break is found
					if(eTempElement != null)
					{
						break;
					}
				}
			}
			// Returns null when nothing matches, which callers pass to InsertBefore to append
			// instead.
			return eTempElement;
		}
	}
}
