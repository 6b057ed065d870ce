/*
 * Base class for diplomatic actions between a major empire and the pirate empire. The server
 * computes the relation points the action earns in ServerInitialize, and Serialize/Deserialize
 * carry that value to clients. In ClientInitialize each client then raises a diplomatic event when
 * the definition has population events or a score provider, transfers the relation points and
 * increments an optional property on the pirate empire. Load binds PirateEmpire to the first
 * pirate empire of the game.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using Cyrotor.Xna.Simulation;

public class PirateDiplomaticAction : EmpireAction
{
    /// <summary>
    /// Computed only in ServerInitialize and reaches clients through the binary serialization.
    /// </summary>
    private float relationPointsGain;

    public PirateDiplomaticAction(ulong entityActionID, PirateDiplomaticActionDefinition definition, Empire empire, EntityActionContext context)
        : base(entityActionID, definition, empire, context)
    {
        // Asserted in this constructor, so derived actions reached through either public
        // constructor get the check.
        Game.Assert(empire is MajorEmpire, "Only MajorEmpires can do diplomacy with MinorEmpires.");
    }

    public PirateDiplomaticAction(ulong entityActionID, PirateDiplomaticActionDefinition definition, Empire empire)
        : this(entityActionID, definition, empire, null)
    {
    }

    protected PirateDiplomaticAction()
    {
    }

    public PirateDiplomaticActionDefinition PirateDiplomaticActionDefinition
    {
        get
        {
            return this.Definition as PirateDiplomaticActionDefinition;
        }
    }

    public PirateEmpire PirateEmpire
    {
        get;
        private set;
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        Game game = Game.GetGame();
        Game.AssertNotNull(game);

        // Takes the first pirate empire enumerated; the assertion below fires when the game has
        // none.
        foreach (PirateEmpire pirateEmpire in game.EnumerablePirateEmpires)
        {
            this.PirateEmpire = pirateEmpire;
            break;
        }
        Game.AssertNotNull(this.PirateEmpire);

        return true;
    }

    public override void Release()
    {
        base.Release();
        this.PirateEmpire = null;
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        // Written after the base data, mirroring the read order in Deserialize.
        writer.Write(this.relationPointsGain);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.relationPointsGain = reader.ReadSingle();
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        PirateDiplomaticActionDefinition definition = PirateDiplomaticActionDefinition;
        Game.AssertNotNull(definition);

        var piratesManagementService = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManagementService);

        // The gain is computed against the pirates manager's PirateEmpire, not the one Load bound.
        this.relationPointsGain = definition.GetRelationPointsGain(this.Empire, piratesManagementService.PirateEmpire);
        return true;
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        PirateDiplomaticActionDefinition definition = PirateDiplomaticActionDefinition;
        Game.AssertNotNull(definition);

        if (definition.PopulationEvents != null || definition.ScoreProvider != null)
        {
            var eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventDiplomaticActionExecuted(this.Empire, definition.PopulationEvents, definition.ScoreProvider));
        }

        var piratesManagementService = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManagementService);
        piratesManagementService.TransferRelationPoints(this.Empire, this.relationPointsGain);

        // Adds 1 to the property's base value on the pirate empire, then calls Refresh on it.
        if (!StaticString.IsNullOrEmpty(definition.IncrementProperty))
        {
            float value = this.PirateEmpire.GetPropertyBaseValue(definition.IncrementProperty);
            this.PirateEmpire.SetPropertyBaseValue(definition.IncrementProperty, value + 1.0f);
            this.PirateEmpire.Refresh();
        }
    }
}
