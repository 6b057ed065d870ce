/*
 * Game-node context that also names an initiate-action definition. XML stores the definition as a
 * reference into the EntityActionDefinition database, and binary stores its name after the base
 * GUID. Both paths cast the definition they look up back to the specific type.
 */
using System.IO;
using Cyrotor.Serialization;

public class EntityActionContext_InitiatedAction : EntityActionContext_GameNode
{
	public EntityActionContext_InitiatedAction(GameNode node, InitiateEmpireActionFleetActionDefinition initiateActionDefinition) : base(node)
	{
		this.InitiateActionDefinition = initiateActionDefinition;
	}

	public EntityActionContext_InitiatedAction()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The wrapper reads or writes the definition as a database reference. A definition of a
		// different type ends up null after the cast.
		DatabaseElementSerializer<EntityActionDefinition> dbOperator = new DatabaseElementSerializer<EntityActionDefinition>(this.InitiateActionDefinition, Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false));
		EntityActionDefinition entityActionDefinition = (EntityActionDefinition)serializer.SerializeElement<DatabaseElementSerializer<EntityActionDefinition>>("InitiateActionDefinitionReference", dbOperator);
		this.InitiateActionDefinition = (entityActionDefinition as InitiateEmpireActionFleetActionDefinition);
	}

	public InitiateEmpireActionFleetActionDefinition InitiateActionDefinition { get; private set; }

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.InitiateActionDefinition.Name);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		// The name follows the base GUID, in the same order that Serialize writes it.
		string @string = reader.ReadString();
		this.InitiateActionDefinition = (EntityActionDefinition.GetEntityActionDefinition(@string) as InitiateEmpireActionFleetActionDefinition);
		// An unknown name, or the name of a definition of another type, leaves the property null
		// and trips this assertion.
		Game.AssertNotNull(this.InitiateActionDefinition);
	}
}
