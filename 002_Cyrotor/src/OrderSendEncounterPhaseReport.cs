/*
 * Sends a phase report for an encounter. The constructor rejects a null report. Pack writes the
 * GUID and then lets the report pack itself. Unpack builds a fresh EncounterPhaseReport and has it
 * read its own data from the stream.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSendEncounterPhaseReport : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderSendEncounterPhaseReport";

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

	[Order.Flow(Order.Control.Serialization)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.Serialization)]
	public EncounterPhaseReport PhaseReport { get; private set; }

    public OrderSendEncounterPhaseReport(GameEntityGUID encounterGUID, EncounterPhaseReport phaseReport)
    {
        // Ensures PhaseReport is set, because Pack calls into it without a check.
        if (phaseReport == null)
        {
            throw new ArgumentNullException("report");
        }
        this.EncounterGUID = encounterGUID;
        this.PhaseReport = phaseReport;
    }

	
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		this.PhaseReport.Pack(writer);
	}

	
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		// A new report is created on every Unpack, replacing any previous one.
		this.PhaseReport = new EncounterPhaseReport();
		this.PhaseReport.Unpack(reader);
	}
}
