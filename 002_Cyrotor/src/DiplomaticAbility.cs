/*
 * Pairs a diplomatic ability definition with the turn it was activated on, and saves both: the
 * turn as an attribute, and the definition as a database element tied to the
 * DiplomaticAbilityDefinition database. The parameterless constructor leaves it empty, with no
 * definition and turn -1, for the serializer to fill. Name falls back to StaticString.Empty while
 * Definition is null.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class DiplomaticAbility : ISerializable
{
    public DiplomaticAbility()
    {
        this.Definition = null;
        this.ActivationTurn = -1;
    }

    public DiplomaticAbility(DiplomaticAbilityDefinition definition, int activationTurn)
    {
        this.Definition = definition;
        this.ActivationTurn = activationTurn;
    }

    public DiplomaticAbilityDefinition Definition { get; private set; }

    public int ActivationTurn { get; private set; }

    /// <summary>
    /// Returns Empty instead of null, so callers can compare or log the name of an ability whose
    /// Definition is not set.
    /// </summary>
    public StaticString Name
    {
        get
        {
            if (this.Definition == null)
            {
                return StaticString.Empty;
            }

            return this.Definition.Name;
        }
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.ActivationTurn = serializer.SerializeAttribute<int>("ActivationTurn", this.ActivationTurn);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The definition is wrapped in a DatabaseElementSerializer bound to the
        // DiplomaticAbilityDefinition database. The value returned by SerializeElement is assigned
        // back, which is how Definition is restored when reading.
        var diplomaticAbilityDefinitionSerializer = new DatabaseElementSerializer<DiplomaticAbilityDefinition>(this.Definition, Databases.GetDatabase<DiplomaticAbilityDefinition>(false));

        this.Definition = serializer.SerializeElement<DatabaseElementSerializer<DiplomaticAbilityDefinition>>("Definition", diplomaticAbilityDefinitionSerializer);
    }
}
