/*
 * Records one empire's renouncement of an alliance: the turn it ends, the empire that started it
 * and the other empires involved. Each empire is held twice, as an Empire reference and as a GUID.
 * Serialization writes only the end turn and the GUIDs, so after loading, Initiator and
 * OtherEmpires stay unset until LoadGame rebuilds them from the entity repository. LoadGame
 * therefore has to run after SerializeElements. The public constructor fills both forms at once,
 * while the protected parameterless one sets nothing.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using Cyrotor.Serialization;

public class AllianceRenouncement : Cyrotor.Serialization.ISerializable
{
    public AllianceRenouncement(int endTurn, Empire initiator, GameEntityGUID allianceGUID, List<Empire> otherEmpires)
    {
        Game.AssertNotNull(initiator);
        Game.AssertNotNull(otherEmpires);
        Game.Assert(otherEmpires.Count > 0);
        this.EndTurn = endTurn;
        this.Initiator = initiator;
        // ToArray copies the list, so later changes to the caller's list do not reach this object.
        this.OtherEmpires = otherEmpires.ToArray();
        this.AllianceGUID = allianceGUID;
        this.InitiatorGUID = initiator.GUID;
        // The GUID array keeps the same index order as OtherEmpires, which lets LoadGame rebuild
        // OtherEmpires slot by slot.
        this.OtherEmpireGUIDs = new GameEntityGUID[this.OtherEmpires.Length];
        for (int i = 0; i < this.OtherEmpires.Length; i++)
        {
            this.OtherEmpireGUIDs[i] = this.OtherEmpires[i].GUID;
        }
    }

    protected AllianceRenouncement()
    {
    }

    public int EndTurn { get; private set; }

    public Empire Initiator { get; private set; }

    public Empire[] OtherEmpires { get; private set; }

    public GameEntityGUID AllianceGUID { get; private set; }

    public GameEntityGUID InitiatorGUID { get; private set; }

    public GameEntityGUID[] OtherEmpireGUIDs { get; private set; }

    public void LoadGame()
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        Game.AssertNotNull(this.OtherEmpireGUIDs);
        Game.Assert(this.InitiatorGUID.IsValid);
        Game.Assert(this.OtherEmpireGUIDs.Length > 0);
        Empire instance = null;
        // If the initiator is missing, an error is logged and loading goes on, leaving Initiator
        // at its previous value (null after deserialization).
        if (gameEntityRepositoryService.TryGetValue<Empire>(this.InitiatorGUID, out instance))
        {
            this.Initiator = instance;
        }
        else
        {
            Game.LogError("Error while loading alliance renouncement : empire#{0} is not in repository", new object[] { this.InitiatorGUID });
        }

        // A fresh array is always allocated, and any slot whose GUID is not in the repository
        // stays null, so OtherEmpires can hold nulls after a load.
        this.OtherEmpires = new Empire[this.OtherEmpireGUIDs.Length];
        for (int i = 0; i < this.OtherEmpireGUIDs.Length; i++)
        {
            GameEntityGUID gameEntityGUID = this.OtherEmpireGUIDs[i];
            if (gameEntityRepositoryService.TryGetValue<Empire>(gameEntityGUID, out instance))
            {
                this.OtherEmpires[i] = instance;
            }
            else
            {
                Game.LogError("Error while loading alliance renouncement : empire#{0} is not in repository", new object[] { gameEntityGUID });
            }
        }
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // The same call writes on save and reads on load, which is why its result is assigned
        // back.
        this.EndTurn = serializer.SerializeAttribute<int>("EndTurn", this.EndTurn);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.AllianceGUID = serializer.SerializeElement<GameEntityGUID>("AllianceGUID", this.AllianceGUID);
        this.InitiatorGUID = serializer.SerializeElement<GameEntityGUID>("InitiatorGUID", this.InitiatorGUID);
        // Only the GUIDs are persisted; the matching Empire references come from LoadGame.
        this.OtherEmpireGUIDs = serializer.SerializeElement<GameEntityGUID>("OtherEmpireGUIDs", this.OtherEmpireGUIDs);
    }
}
