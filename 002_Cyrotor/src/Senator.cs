/*
 * Keeps one senator of an empire's senate as a simulation object, tied to a single politics
 * definition and to the best-ranked active hero sharing that politics. The representative hero is
 * chosen by UpdateRepresentativeHero and kept current through the HeroRemoved/HeroUpdated entry
 * points and the hero's own events. Each change strips and re-adds the hero's "HeroSkillSenator"
 * descriptors, then refreshes the empire. Support-status and prime-senator descriptors are
 * switched on the simulation object. After deserialization, OnLoad must supply the Empire before
 * OnLoadGame turns the saved hero GUID back into a Hero and rebuilds its descriptors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class Senator : SimulationObjectWrapper, ISerializable, IGameEntity
{

    /// <summary>
    /// Names the object "Senator#" plus the GUID and adds the shared "ClassSenator" descriptor when
    /// the descriptor database has it. If the database lacks it, the senator is built without it
    /// and no error is raised.
    /// </summary>
    public Senator(GameEntityGUID guid, PoliticsDefinition politics) : base(string.Format("Senator#{0}", guid))
    {
        this.GUID = guid;
        this.Politics = politics;
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor descriptor;
        if (database.TryGetValue(Senator.ReadOnlyDescriptorName, out descriptor))
        {
            base.AddDescriptor(descriptor, false);
        }
    }

    /// <summary>
    /// Leaves GUID, Politics and Empire unset; the serialize methods fill GUID and Politics, and
    /// OnLoad fills Empire.
    /// </summary>
    public Senator()
    {
    }



    #region Heroes

    public Hero RepresentativeHero
    {
        get
        {
            return this.privateRepresentativeHero;
        }
        // Moves both event subscriptions from the old hero to the new one, so only the current
        // representative can trigger a refresh. serializableHeroGUID is kept in step: it is Zero
        // whenever no hero is set, and that is the value saving writes.
        set
        {
            if (this.privateRepresentativeHero != null)
            {
                this.privateRepresentativeHero.SkillsUpdated -= this.Hero_SkillsUpdated;
                this.privateRepresentativeHero.OnAssigned -= this.Hero_AssignmentChanged;
                this.serializableHeroGUID = GameEntityGUID.Zero;
            }
            this.privateRepresentativeHero = value;
            if (this.privateRepresentativeHero != null)
            {
                this.privateRepresentativeHero.SkillsUpdated += this.Hero_SkillsUpdated;
                this.privateRepresentativeHero.OnAssigned += this.Hero_AssignmentChanged;
                this.serializableHeroGUID = this.privateRepresentativeHero.GUID;
            }
        }
    }

    /// <summary>
    /// Picks, among the empire's active heroes whose definition politics equals this senator's
    /// politics name, the one that ranks highest by CompareTo_ForSenate. The comparison is strict,
    /// so on a tie the hero met first stays. Example: active heroes A (politics X), B (Y) and C (X)
    /// for a senator of politics X leave A and C; C wins only if C.CompareTo_ForSenate(A) &gt; 0.
    /// Needs Empire set.
    /// </summary>
    public void UpdateRepresentativeHero()
    {
        DepartmentOfEducation agency = this.Empire.GetAgency<DepartmentOfEducation>();
        Game.AssertNotNull(agency);
        ReadOnlyCollection<Hero> activeHeroes = agency.ActiveHeroes;
        Game.AssertNotNull(activeHeroes);
        Hero hero = null;
        for (int i = 0; i < activeHeroes.Count; i++)
        {
            Hero candidate = activeHeroes[i];
            if (candidate.Definition.Politics == this.Politics.Name)
            {
                if (hero == null)
                {
                    hero = candidate;
                }
                else if (candidate.CompareTo_ForSenate(hero) > 0)
                {
                    hero = candidate;
                }
            }
        }
        if (hero != null)
        {
            // Descriptors are stripped while the old hero is still assigned, because
            // RemoveAllHeroDescriptors acts on the current RepresentativeHero; swapping first
            // would leave the old hero holding senator skills.
            this.RemoveAllHeroDescriptors();
            this.RepresentativeHero = hero;
            this.RefreshHeroDescriptors();
        }
        else
        {
            this.RemoveAllHeroDescriptors();
            this.RepresentativeHero = null;
        }
    }

    public void DepartmentOfEducation_HeroRemoved(Hero hero)
    {
        // Heroes other than the current representative are ignored, so removing them does not
        // trigger a new selection.
        if (this.RepresentativeHero != null && this.RepresentativeHero == hero)
        {
            this.UpdateRepresentativeHero();
        }
    }

    public void DepartmentOfEducation_HeroUpdated(Hero hero)
    {
        // With no representative, any hero update may have made a matching hero available, so the
        // whole selection runs again. Updates to other heroes while a representative exists are
        // ignored.
        if (this.RepresentativeHero == null)
        {
            this.UpdateRepresentativeHero();
        }
        else if (this.RepresentativeHero == hero)
        {
            this.RefreshHeroDescriptors();
        }
    }

    /// <summary>
    /// Rebuilds rather than appends: everything of type "HeroSkillSenator" is removed first, so
    /// repeated calls never stack duplicate skills on the hero.
    /// </summary>
    private void RefreshHeroDescriptors()
    {
        if (base.SimulationObject == null)
        {
            return;
        }
        this.RemoveAllHeroDescriptors();
        if (this.RepresentativeHero == null)
        {
            return;
        }
        List<SimulationDescriptor> senateSkillDescriptors = this.RepresentativeHero.GetSenateSkillDescriptors();
        for (int i = 0; i < senateSkillDescriptors.Count; i++)
        {
            // RemoveAllHeroDescriptors removes by this type only, so a descriptor of another type
            // added here could never be taken off again.
            Game.Assert(senateSkillDescriptors[i].Type == "HeroSkillSenator", "The SimulationDescriptor '{0}' must be of type 'HeroSkillSenator'", new object[]
            {
                senateSkillDescriptors[i].Name
            });
            // These descriptors are not saved with the hero. They are re-created after a load by
            // OnLoadGame calling this method.
            Game.Assert(!senateSkillDescriptors[i].IsSerializable, "The SimulationDescriptor '{0}' must NOT be serializable", new object[]
            {
                senateSkillDescriptors[i].Name
            });
            this.RepresentativeHero.AddDescriptor(senateSkillDescriptors[i], false);
        }
        this.Empire.Refresh(false);
    }

    /// <summary>
    /// Public so callers can detach senate skills from the hero. Refreshes the empire so derived
    /// values drop the removed skills.
    /// </summary>
    public void RemoveAllHeroDescriptors()
    {
        if (this.RepresentativeHero == null)
        {
            return;
        }
        this.RepresentativeHero.RemoveDescriptorByType("HeroSkillSenator");
        this.Empire.Refresh(false);
    }

    private void Hero_SkillsUpdated(object sender, CollectionChangeEventArgs e)
    {
        this.RefreshHeroDescriptors();
    }

    private void Hero_AssignmentChanged(object sender, EventArgs e)
    {
        this.RefreshHeroDescriptors();
    }
                                            
    private Hero privateRepresentativeHero;
    #endregion

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        IGameService gameService = Services.GetService<IGameService>();
        // One call both writes and reads: the current GUID goes out as a ulong, and the returned
        // value is assigned back when loading.
        this.GUID = (GameEntityGUID)serializer.SerializeAttribute<ulong>("GUID", (ulong)this.GUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Politics is stored as a reference into the PoliticsDefinition database, not as a full
        // copy.
        DatabaseElementSerializer<PoliticsDefinition> value = new DatabaseElementSerializer<PoliticsDefinition>(this.Politics, Databases.GetDatabase<PoliticsDefinition>(false));
        value = serializer.SerializeElement<DatabaseElementSerializer<PoliticsDefinition>>("Politics", value);
        this.Politics = value.Element;
        // Only the hero GUID is stored; the Hero object is resolved later in OnLoadGame, once game
        // entities exist.
        this.serializableHeroGUID = (GameEntityGUID)serializer.SerializeElement<ulong>("RepresentativeHeroGUID", (ulong)this.serializableHeroGUID);
    }

    public GameEntityGUID GUID
    {
        get;
        private set;
    }

    public Empire Empire
    {
        get;
        protected set;
    }

    public PoliticsDefinition Politics
    {
        get;
        private set;
    }

    public PoliticsSupportStatusDefinition CurrentPoliticsSupportStatusDefinition
    {
        get;
        private set;
    }

    /// <summary>
    /// Reads the tag that SetPrimeSenator adds or removes.
    /// </summary>
    public bool IsPrimeSenator
    {
        get
        {
            return base.SimulationObject.Tags.Contains(Senator.ReadOnlyPrimeSenatorDescriptorName);
        }
    }

    /// <summary>
    /// Must run before any method that uses Empire, such as UpdateRepresentativeHero or
    /// RefreshHeroDescriptors.
    /// </summary>
    public void OnLoad(Senate senate)
    {
        this.Empire = senate.Empire;
        senate.AddChild(this);
    }

    public void OnLoadGame(Game game)
    {
        // Zero means no hero was saved. If the GUID cannot be found, an error is logged, no hero
        // is set and the stored GUID is kept unchanged.
        if (this.serializableHeroGUID != GameEntityGUID.Zero)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.Assert(gameEntityRepositoryService != null);
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(this.serializableHeroGUID, out gameEntity))
            {
                Game.LogError("Could not retrieve entity #{0}", new object[]
                {
                    this.serializableHeroGUID
                });
                return;
            }
            // The setter re-subscribes the hero events. The refresh that follows re-adds the
            // non-serialized senate skills.
            this.RepresentativeHero = (gameEntity as Hero);
            Game.AssertNotNull(this.RepresentativeHero);
            this.RefreshHeroDescriptors();
        }
    }

    /// <summary>
    /// Works on any simulation wrapper passed in, not on this senator. The descriptor is added only
    /// when its tag is absent, so repeated calls do not add it twice; removal goes by descriptor
    /// name. The character is refreshed in both cases.
    /// </summary>
    public void SetPrimeSenator(SimulationObjectWrapper character, bool isPrimeSenator)
    {
        if (isPrimeSenator)
        {
            if (!character.SimulationObject.Tags.Contains(Senator.ReadOnlyPrimeSenatorDescriptorName))
            {
                IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
                SimulationDescriptor descriptor;
                if (database.TryGetValue(Senator.ReadOnlyPrimeSenatorDescriptorName, out descriptor))
                {
                    character.AddDescriptor(descriptor, false);
                }
            }
        }
        else
        {
            character.RemoveDescriptorByName(Senator.ReadOnlyPrimeSenatorDescriptorName);
        }
        character.Refresh(false);
    }

    /// <summary>
    /// Passing the current definition does nothing. Otherwise the old status descriptors are
    /// removed before the new ones are added, and passing null just clears the status.
    /// </summary>
    public void SetPoliticsSupportStatus(PoliticsSupportStatusDefinition politicsSupportStatusDefinition)
    {
        if (politicsSupportStatusDefinition == this.CurrentPoliticsSupportStatusDefinition)
        {
            return;
        }
        if (this.CurrentPoliticsSupportStatusDefinition != null)
        {
            foreach (SimulationDescriptor descriptor in this.CurrentPoliticsSupportStatusDefinition.GetDescriptors())
            {
                base.RemoveDescriptor(descriptor);
            }
        }
        this.CurrentPoliticsSupportStatusDefinition = politicsSupportStatusDefinition;
        if (this.CurrentPoliticsSupportStatusDefinition != null)
        {
            foreach (SimulationDescriptor supportStatusDescriptor in this.CurrentPoliticsSupportStatusDefinition.GetDescriptors())
            {
                base.AddDescriptor(supportStatusDescriptor, false);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        base.Dispose(disposing);
        if (disposing)
        {
            this.Empire = null;
            // Going through the setter also unhooks the hero event handlers, so the disposed
            // senator no longer reacts to hero events.
            this.RepresentativeHero = null;
        }
    }

    public static readonly StaticString ReadOnlyDescriptorName = "ClassSenator";

    public static readonly StaticString ReadOnlyPrimeSenatorDescriptorName = "PrimeSenator";

    /// <summary>
    /// Mirror of the representative hero's GUID, kept by the RepresentativeHero setter and used for
    /// save and load.
    /// </summary>
    private GameEntityGUID serializableHeroGUID;
}
