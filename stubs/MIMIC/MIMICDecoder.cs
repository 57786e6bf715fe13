// Stand-in for the larger program's mimic (single-line diagram) decoder: it decodes a mimic file
// of a plain XML form (root Mimic with Object, Node, Ground, Triangle and Busbar elements) into
// the lists that SCLFileGenerator's SubstationPart reads.
using System;
using System.Collections;
using System.Xml;

namespace MIMIC
{
	/// <summary>
	/// Decodes a mimic file
	/// </summary>
	public class MIMICDecoder
	{
		private ArrayList m_aObjects = new ArrayList();
		private ArrayList m_aNodes = new ArrayList();
		private ArrayList m_aGroundSymbols = new ArrayList();
		private ArrayList m_aBusbars = new ArrayList();
		private Triangle m_Triangle = null;

		public MIMICDecoder(string sFilePath)
		{
			XmlDocument dMimic = new XmlDocument();
			dMimic.Load(sFilePath);

			foreach (XmlElement eElement in dMimic.DocumentElement.SelectNodes("*"))
			{
				switch (eElement.Name)
				{
					case "Object":
						MIMICObject mimicObject = new MIMICObject();
						foreach (XmlAttribute xaAttribute in eElement.Attributes)
						{
							if (xaAttribute.Name == "x")
								mimicObject.m_ui16PlaceX = UInt16.Parse(xaAttribute.Value);
							else if (xaAttribute.Name == "y")
								mimicObject.m_ui16PlaceY = UInt16.Parse(xaAttribute.Value);
							else
								mimicObject.m_hAttributes[xaAttribute.Name] = xaAttribute.Value;
						}
						mimicObject.m_byObjectType = Byte.Parse(eElement.GetAttribute("type"));
						mimicObject.m_aNodes = GetNodes(eElement);
						m_aObjects.Add(mimicObject);
						break;
					case "Node":
						m_aNodes.Add(GetNode(eElement));
						break;
					case "Ground":
						m_aGroundSymbols.Add(new Ground(Int32.Parse(eElement.GetAttribute("x")),
							Int32.Parse(eElement.GetAttribute("y")), GetDirection(eElement)));
						break;
					case "Triangle":
						m_Triangle = new Triangle();
						m_Triangle.m_iPosX = Int32.Parse(eElement.GetAttribute("x"));
						m_Triangle.m_iPosY = Int32.Parse(eElement.GetAttribute("y"));
						m_Triangle.m_eDirection = GetDirection(eElement);
						m_Triangle.m_Node = GetNode((XmlElement)eElement.SelectSingleNode("Node"));
						break;
					case "Busbar":
						Busbar busBusbar = new Busbar();
						busBusbar.m_sBusbarName = eElement.GetAttribute("name");
						busBusbar.m_aNodes = GetNodes(eElement);
						m_aBusbars.Add(busBusbar);
						break;
				}
			}
		}

		public ArrayList GetObjects()
		{
			return m_aObjects;
		}

		public ArrayList GetNodes()
		{
			return m_aNodes;
		}

		public ArrayList GetGroundSymbols()
		{
			return m_aGroundSymbols;
		}

		public ArrayList GetBusbars()
		{
			return m_aBusbars;
		}

		/// <summary>
		/// The feeder triangle, or null when the mimic has none
		/// </summary>
		public Triangle GetTriangleSymbol()
		{
			return m_Triangle;
		}

		private static ArrayList GetNodes(XmlElement eParent)
		{
			ArrayList aNodes = new ArrayList();
			foreach (XmlElement eNode in eParent.SelectNodes("Node"))
			{
				aNodes.Add(GetNode(eNode));
			}
			return aNodes;
		}

		private static Node GetNode(XmlElement eNode)
		{
			Node mimicNode = new Node();
			mimicNode.m_sNodeName = eNode.GetAttribute("name");
			mimicNode.m_iX = Int32.Parse(eNode.GetAttribute("x"));
			mimicNode.m_iY = Int32.Parse(eNode.GetAttribute("y"));
			return mimicNode;
		}

		private static Direction GetDirection(XmlElement eElement)
		{
			return (Direction)Enum.Parse(typeof(Direction), eElement.GetAttribute("dir"));
		}
	}
}
