// Stand-in for the larger program's mimic (single-line diagram) decoder: the symbol types that
// SCLFileGenerator's SubstationPart reads, with only the members it uses.
using System.Collections;

namespace MIMIC
{
	/// <summary>
	/// Direction of a mimic symbol
	/// </summary>
	public enum Direction { up, down, left, right }

	/// <summary>
	/// A named connection point of the mimic
	/// </summary>
	public class Node
	{
		public string m_sNodeName;
		public int m_iX;
		public int m_iY;
	}

	/// <summary>
	/// A ground symbol
	/// </summary>
	public class Ground
	{
		public int m_iPosX;
		public int m_iPosY;
		public Direction m_eDirection;

		public Ground(int iPosX, int iPosY, Direction eDirection)
		{
			m_iPosX = iPosX;
			m_iPosY = iPosY;
			m_eDirection = eDirection;
		}
	}

	/// <summary>
	/// The feeder (in/out) triangle symbol and its node
	/// </summary>
	public class Triangle
	{
		public int m_iPosX;
		public int m_iPosY;
		public Direction m_eDirection;
		public Node m_Node;
	}

	/// <summary>
	/// A busbar and its nodes
	/// </summary>
	public class Busbar
	{
		public string m_sBusbarName;
		public ArrayList m_aNodes;
	}

	/// <summary>
	/// A switching device object of the mimic
	/// </summary>
	public class MIMICObject
	{
		public byte m_byObjectType;
		public ushort m_ui16PlaceX;
		public ushort m_ui16PlaceY;
		public Hashtable m_hAttributes = new Hashtable();
		public ArrayList m_aNodes;
	}
}
