/*
 * Answers a forced truce for one war instance by carrying the war instance's GUID and the chosen
 * ForceTruce.State. The public constructors accept either the GUID or the WarInstance itself, and
 * the state is serialized as an Int32.
 */
using Cyrotor;
using System.IO;

public class OrderAnswerForceTruce : Cyrotor.Unity.Game.Orders.Order
{
    
    public static StaticString AuthenticationPath = "GameClient/OrderAnswerForceTruce";

    
    public override StaticString Path { get { return AuthenticationPath; } }

    [Flow(Control.Local)]
    public GameEntityGUID WarInstanteGUID { get; private set; }

    [Flow(Control.Local)]
    public ForceTruce.State NewState { get; private set; }

    public OrderAnswerForceTruce(GameEntityGUID warInstanteGuid, ForceTruce.State newState)
    {
        this.WarInstanteGUID = warInstanteGuid;
        this.NewState = newState;
    }

    public OrderAnswerForceTruce(WarInstance warInstance, ForceTruce.State newState)
        : this(warInstance.GUID, newState)
    {
        // Empty.
    }

    /// <summary>
    /// Builds the order from raw values by casting the 64-bit id to a GameEntityGUID and the
    /// integer to the state enum, then delegating to the typed constructor.
    /// </summary>
    private OrderAnswerForceTruce(ulong warInstanteGuid, int newState)
        : this((GameEntityGUID)warInstanteGuid, (ForceTruce.State)newState)
    {
        // Empty.
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.WarInstanteGUID);
        writer.Write((int)this.NewState);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.WarInstanteGUID = reader.ReadUInt64();
        // Casting an Int32 to the enum never fails. An integer that matches no named state still
        // becomes a ForceTruce.State value.
        this.NewState = (ForceTruce.State)reader.ReadInt32();
    }

    public override string ToString()
    {
        return string.Format("{0}, warInstanceGUID: {1}, newState: {2}", base.ToString(), this.WarInstanteGUID, this.NewState);
    }
}
