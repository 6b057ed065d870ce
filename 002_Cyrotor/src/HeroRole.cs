using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;

/// <summary>
/// Represents a the status to be assigned to an hero
/// </summary>
public class HeroRole : ISimulationBindable, ISerializable, IDisposable
{
    /// <summary>
    /// Descriptor put on a hero while it holds a role; looked up once and shared by all roles.
    /// </summary>
    static readonly StaticString AssignedHeroDescriptorName = "HeroAssigned";

    /// <summary>
    /// Only the GUID is saved; Load resolves it back to the assignation entity.
    /// </summary>
    GameEntityGUID serializableAssignationGUID;

    static SimulationDescriptor assignedHeroDescriptor = null;

    /// <summary>
    /// Constructs a new <see cref="HeroRole"/>
    /// </summary>
    public HeroRole(IHeroAssignation assignation)
    {
        Game.Assert(assignation != null);
        this.Assignation = assignation;
        this.serializableAssignationGUID = this.Assignation.GUID;
    }

    protected HeroRole()
    { }

    /// <summary>
    /// Serializes the object.
    /// </summary>
    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    { }

    /// <summary>
    /// Serializes the object.
    /// </summary>
    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.serializableAssignationGUID = serializer.SerializeElement<GameEntityGUID>("AssignationGUID", this.serializableAssignationGUID);
    }

    /// <summary>
    /// Gets the <see cref="IHeroAssignation"/>
    /// </summary>
    public virtual IHeroAssignation Assignation
    {
        get;
        protected set;
    }

    /// <summary>
    /// Gets the <see cref="SimulationDescriptor"/> named HeroAssigned
    /// </summary>
    private static SimulationDescriptor AssignedHeroDescriptor
    {
        get
        {
            // If the database lacks the descriptor, the field stays null and the lookup repeats on
            // the next read.
            if (HeroRole.assignedHeroDescriptor == null)
            {
                IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
                SimulationDescriptor descriptor;
                if (database.TryGetValue(AssignedHeroDescriptorName, out descriptor))
                {
                    // It must not be serializable, because Load re-adds it through Bind.
                    Game.Assert(!descriptor.IsSerializable, "SimulationDescriptor '{0}' should not be serializable.", descriptor.Name);
                    HeroRole.assignedHeroDescriptor = descriptor;
                }
            }

            return HeroRole.assignedHeroDescriptor;
        }
    }

    /// <summary>
    /// Binds the <see cref="Hero"/> regarding to this <see cref="HeroRole"/>
    /// </summary>
    public void Bind(Hero hero, bool autoUnbind = false)
    {
        // Unbinding first lets Bind be called again on a hero that is already bound.
        if (autoUnbind)
        {
            this.Unbind(hero);
        }

        this.Assignation.AssignHero(hero);
        this.BindSimulation(hero, autoUnbind);
    }

    /// <summary>
    /// Unbinds the <see cref="Hero"/> regarding to this <see cref="HeroRole"/>
    /// </summary>
    public void Unbind(Hero hero)
    {
        // Reverse order of Bind: the simulation is cleared before the hero is unassigned.
        this.UnbindSimulation(hero);
        this.Assignation.UnassignHero(hero);
    }

	public void Dispose()
	{
		Assignation = null;
	}

    /// <summary>
    /// Binds the <see cref="SimulationObjectWrapper"/> regarding to this <see cref="HeroRole"/>
    /// </summary>
    public void BindSimulation(SimulationObjectWrapper hero, bool autoUnbind = false)
    {
        Game.Assert(hero is Hero);

        if (autoUnbind)
        {
            this.UnbindSimulation(hero);
        }

        // Added before the assignation's own simulation binding; UnbindSimulation likewise removes
        // it first.
        hero.AddDescriptor(HeroRole.AssignedHeroDescriptor, false);
        this.Assignation.BindHeroSimulation(hero as Hero);
    }

    /// <summary>
    /// Unbinds the <see cref="SimulationObjectWrapper"/> regarding to this <see cref="HeroRole"/>
    /// </summary>
    public void UnbindSimulation(SimulationObjectWrapper hero)
    {
        Game.Assert(hero is Hero);

        hero.RemoveDescriptor(HeroRole.AssignedHeroDescriptor);
        this.Assignation.UnbindHeroSimulation(hero as Hero);
    }

    /// <summary>
    /// Loads the simulation informations related to this role.
    /// </summary>
    public void Load(Hero hero)
    {
        // Nothing is loaded when the saved GUID is invalid.
        if (this.serializableAssignationGUID.IsValid)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.Assert(gameEntityRepositoryService != null);

            IGameEntity entity;
            if (gameEntityRepositoryService.TryGetValue(this.serializableAssignationGUID, out entity))
            {
                this.Assignation = (entity as IHeroAssignation);
                Game.Assert(this.Assignation != null);
                // Re-applies the role descriptor, which is never saved.
                this.Bind(hero);
            }
            else
            {
                Game.LogError("Could not retrieve entity with GUID '{0}'.", this.serializableAssignationGUID);
            }
        }
    }
}
