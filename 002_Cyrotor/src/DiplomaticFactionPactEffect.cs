/*
 * Serializable instance of a faction pact effect: a definition applied with respect to one empire.
 * Only the empire's index is saved, so after deserialization LoadGame must be called with the game
 * to turn that index back into an Empire. Until then, Empire is null. The definition is saved
 * through a DatabaseElementSerializer bound to the definition database.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class DiplomaticFactionPactEffect : ISerializable
{
    private int targetEmpireIndex;

    /// <summary>
    /// Used for deserialization. Definition and Empire stay null and targetEmpireIndex stays 0
    /// until serialization and LoadGame fill them.
    /// </summary>
    protected DiplomaticFactionPactEffect()
    {
    }

    public DiplomaticFactionPactEffect(DiplomaticFactionPactEffectDefinition definition, Empire empire)
    {
        this.Definition = definition;
        this.Empire = empire;
        // The index is copied at construction, so the public constructor needs a non-null empire.
        this.targetEmpireIndex = empire.Index;
    }

    public DiplomaticFactionPactEffectDefinition Definition { get; private set; }

    public Empire Empire { get; private set; }	

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.targetEmpireIndex = serializer.SerializeAttribute<int>("targetEmpireIndex", this.targetEmpireIndex);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        IDatabase<DiplomaticFactionPactEffectDefinition> database = Databases.GetDatabase<DiplomaticFactionPactEffectDefinition>(false);
        var definitionSerializer = new DatabaseElementSerializer<DiplomaticFactionPactEffectDefinition>(this.Definition, database);
		this.Definition = serializer.SerializeElement<DatabaseElementSerializer<DiplomaticFactionPactEffectDefinition>>("Definition", definitionSerializer);
    }

    public void LoadGame(Game game)
    {
        // Indexes game.Empires directly, so the saved index must be valid for the loaded game.
        this.Empire = game.Empires[this.targetEmpireIndex];
    }
}
