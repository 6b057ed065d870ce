/*
 * Describes a request to cancel a fleet mission by its GUID. The GUID is written after the base
 * data and read back as a 64-bit unsigned value.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCancelFleetMission : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderCancelFleetMission";

    public override StaticString Path
    {
        get
        {
            return OrderCancelFleetMission.AuthenticationPath;
        }
    }
    [Flow(Order.Control.Serialize)]
    public GameEntityGUID MissionGUID
    {
        get;
        set;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(MissionGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.MissionGUID = reader.ReadUInt64();
    }

    /// <summary>
    /// Uses the parameterless base constructor, so no empire index is set here; MissionGUID stays
    /// publicly settable afterwards.
    /// </summary>
    public OrderCancelFleetMission(GameEntityGUID missionGUID)
    {
        this.MissionGUID = missionGUID;
    }
}
