/*
 * Asks to form a minigame team named TeamName from a list of empire indexes, for the minigame
 * entity given by its GUID. Pack writes the empire count and indexes, then the GUID and the team
 * name, and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBuildMinigameTeam : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderBuildMinigameTeam";

	/// <summary>
	/// No empire index is passed on, so the parameterless base constructor runs.
	/// </summary>
	public OrderBuildMinigameTeam(int[] empires, GameEntityGUID minigameGUID, StaticString team)
	{
		Empires = empires;
		MinigameGUID = minigameGUID;
		TeamName = team;
	}

	public override StaticString Path
	{
		get { return OrderBuildMinigameTeam.AuthenticationPath; }
	}

	[Flow(Control.Input)]
	public int[] Empires { get; private set; }

	[Flow(Control.Input)]
	public GameEntityGUID MinigameGUID { get; private set; }

	[Flow(Control.Input)]
	public StaticString TeamName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Empires must be non-null. The length prefix lets Unpack size the array, e.g. {0, 3} is
		// written as 2, 0, 3.
		writer.Write(Empires.Length);
		for (int i = 0; i < Empires.Length; i++)
			writer.Write(Empires[i]);
		
		writer.Write((ulong)MinigameGUID);
		writer.Write((string)TeamName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int countEmpireIndex = reader.ReadInt32();
		Empires = new int[countEmpireIndex];
		for (int i = 0; i < countEmpireIndex; i++)
			Empires[i] = reader.ReadInt32();

		MinigameGUID = (GameEntityGUID)reader.ReadUInt64();
		TeamName = reader.ReadString();
	}
}
