/*
 * Models an encounter arena as an encounter entity that owns extra entities attached while it
 * runs. The constructor binds it to its definition and orbit node and builds its simulation
 * object. AddAdditionalEntity then appends entities, which are exposed both as a read-only view
 * and as sub-entities. Disposing the arena disposes them too. The arena adds the Arena tag to its
 * base tags and offers no battle actions.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using System.Collections.ObjectModel;


public class EncounterArena : EncounterEntity, IBattleActionProvider
{
	/// <summary>
	/// Descriptor returned by SimulationObjectDefaultDescriptor, shared by every arena instance.
	/// </summary>
	private static StaticString defaultSimulationClass = "ClassArena";
	private List<EncounterEntity> additionalEntities = new List<EncounterEntity>();
    private ReadOnlyCollection<EncounterEntity> readOnlyAdditionalEntities;
	/// <summary>
	/// Throws ArgumentNullException when arenaDefinition is null. The arena's own GUID also serves
	/// as its group encounter GUID.
	/// </summary>
	public EncounterArena(GameEntityGUID encounterEntityGUID, EncounterArenaDefinition arenaDefinition, GameNode orbit)
		: base(encounterEntityGUID, null)
	{
		if (arenaDefinition == null)
		{
			throw new ArgumentNullException("arenaDefinition");
		}
		this.ArenaDefinition = arenaDefinition;
		this.Orbit = orbit;
		this.GroupEncounterGUID = encounterEntityGUID;
		this.BuildSimulationObject("Arena");
	}
	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Arena;
		}
	}
	public GameNode Orbit { get; private set; }
	public EncounterArenaDefinition ArenaDefinition { get; private set; }
    /// <summary>
    /// The wrapper is made once and kept. AsReadOnly wraps the list rather than copying it, so
    /// entities added later show through the same wrapper.
    /// </summary>
    public ReadOnlyCollection<EncounterEntity> AdditionalEntities
    {
        get
        {
            if (this.readOnlyAdditionalEntities == null)
            {
                this.readOnlyAdditionalEntities = this.additionalEntities.AsReadOnly();
            }
            return this.readOnlyAdditionalEntities;
        }
    }
	/// <summary>
	/// Walks the list by index, so entities added while the enumeration is suspended are still
	/// reached.
	/// </summary>
	public override IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			int index = 0;
			while (index < this.additionalEntities.Count)
			{
				yield return this.additionalEntities[index];
				index++;
			}
			yield break;
		}
	}
	public override StaticString SimulationObjectDefaultDescriptor
	{
		get
		{
			return defaultSimulationClass;
		}
	}
	/// <summary>
	/// There is no duplicate check: adding the same entity twice lists it twice.
	/// </summary>
	public void AddAdditionalEntity(EncounterEntity additionalEntity)
	{
		this.additionalEntities.Add(additionalEntity);
		this.AddChild(additionalEntity);
		this.Refresh(false);
	}
	public override EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
	{
		EncounterEntityTags encounterEntityTags = base.GetEntityTags(referenceEntity);
		encounterEntityTags |= EncounterEntityTags.Arena;
		return encounterEntityTags;
	}
	/// <summary>
	/// Arenas supply no battle actions, so the sequence is always empty.
	/// </summary>
	public IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		yield break;
	}
	/// <summary>
	/// The base is disposed first, then every additional entity, and only then is the list emptied.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			this.ArenaDefinition = null;
			for (int index = 0; index < this.additionalEntities.Count; index++)
			{
				this.additionalEntities[index].Dispose();
			}
			this.additionalEntities.Clear();
			this.disposed = true;
		}
	}
}
