/*
 * Carries a request to apply a named star system definition to a set of star system nodes, and
 * carries back a jagged array of entity GUIDs as output. The constructor fills the two input
 * properties, and GUIDs is left for later code to set. Pack and Unpack move the order over a
 * binary stream in one fixed sequence: base order data, node GUID count and values, output GUID
 * groups, then the definition name. Unpack must read in exactly the order Pack writes, so a new
 * field has to go in the same place in both.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderApplyStarSystemDefinition : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// No empire index is passed on, so the parameterless base constructor runs.
	/// </summary>
	public OrderApplyStarSystemDefinition(GameEntityGUID[] starSystemNodeGUIDs, StaticString definition)
	{
		NodeGUIDs = starSystemNodeGUIDs;
		DefinitionName = definition;
	}

	public override StaticString Path
	{
		get { return OrderApplyStarSystemDefinition.AuthenticationPath; }
	}

	[Flow(Control.Input)]
	public GameEntityGUID[] NodeGUIDs { get; private set; }

	[Flow(Control.Input)]
	public StaticString DefinitionName { get; private set; }

	[Flow(Control.Output)]
	public GameEntityGUID[][] GUIDs { get; set; }

	public static StaticString AuthenticationPath = "GameServer/OrderApplyStarSystemDefinition";

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(NodeGUIDs.Length);
		for (int i = 0; i < NodeGUIDs.Length; i++)
		{
			writer.Write((ulong)NodeGUIDs[i]);
		}

		// A null output array is written as a zero count, so after a round trip GUIDs is an empty
		// array rather than null.
		if (GUIDs != null)
		{
			writer.Write(GUIDs.Length);
			for (int i = 0; i < GUIDs.Length; i++)
			{
				// Each inner group has its own length prefix, e.g. groups {a, b} and {c} are
				// written as 2, 2, a, b, 1, c.
				writer.Write(GUIDs[i].Length);
				for (int j = 0; j < GUIDs[i].Length; j++)
				{
					writer.Write((ulong)GUIDs[i][j]);
				}
			}
		}
		else
		{
			writer.Write(0);
		}

		writer.Write((string)DefinitionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int numberOfNodes = reader.ReadInt32();
		NodeGUIDs = new GameEntityGUID[numberOfNodes];
		for (int i = 0; i < NodeGUIDs.Length; i++)
		{
			NodeGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}

		int numOfGUIDs = reader.ReadInt32();
		GUIDs = new GameEntityGUID[numOfGUIDs][];
		for (int i = 0; i < GUIDs.Length; i++)
		{
			// numOfGUIDs is reused as the length of inner group i; the outer loop bound is
			// GUIDs.Length, so overwriting it does not change the number of groups read.
			numOfGUIDs = reader.ReadInt32();
			GUIDs[i] = new GameEntityGUID[numOfGUIDs];
			for (int j = 0; j < numOfGUIDs; j++)
			{
				GUIDs[i][j] = (GameEntityGUID)reader.ReadUInt64();
			}
		}

		DefinitionName = reader.ReadString();
	}

	public override string ToString()
	{
		var result = base.ToString();
		result += " ; Name: " + (string)DefinitionName;
		result += " ; NodeGUIDs: ";
		for (int i = 0; i < NodeGUIDs.Length; i++)
			result += NodeGUIDs[i] + " ";

		if (GUIDs != null)
		{
			result += " ; GUIDs: ";
			for (int i = 0; i < GUIDs.Length; i++)
			{
				result += "[";
				for (int j = 0; j < GUIDs[i].Length; j++)
					result += GUIDs[i][j] + " ";
				result += "] ";
			}
		}

		return result;
	}
}
