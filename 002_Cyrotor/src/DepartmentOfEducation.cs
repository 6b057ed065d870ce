/*
 * Manages one empire's heroes and the gauges that unlock new ones. Heroes are built from
 * definitions (ship design, ship, then hero), added to the active list and the entity repository,
 * and removed again. Gauge classes collect points from score-provider events and late resource
 * collection. When a gauge's points reach HeroUnlockThreshold, the academy queues the empire. An
 * offer order then adds a pending HeroChoice, a prepare order picks its hero, and at server turn
 * end a recruit order is posted for each pending choice. Each order type has a preprocessor that
 * validates it and fills in derived fields, and a processor that applies it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine.Assertions;
using Base.Simulation.Game.Orders.DepartmentOfEducation;

/// <summary>
/// Each attribute links an order type to a name; the class has a matching pair of private methods
/// for each name: a Preprocessor that returns bool and a Processor that returns IEnumerator.
/// </summary>
[OrderProcessor(typeof(OrderAddHeroUnlockGaugeClassPoints), "AddHeroUnlockGaugeClassPoints")]
[OrderProcessor(typeof(OrderAssignHero), "AssignHero")]
[OrderProcessor(typeof(OrderHealHero), "HealHero")]
[OrderProcessor(typeof(OrderInjureHero), "InjureHero")]
[OrderProcessor(typeof(OrderOfferHeroChoice), "OfferHeroChoice")]
[OrderProcessor(typeof(OrderPrepareHeroChoice), "PrepareHeroChoice")]
[OrderProcessor(typeof(OrderRecruitHero), "RecruitHero")]
[OrderProcessor(typeof(OrderRenameHero), "RenameHero")]
[OrderProcessor(typeof(OrderSetHeroProperties), "SetHeroProperties")]
[OrderProcessor(typeof(OrderUnassignHero), "UnassignHero")]
[OrderProcessor(typeof(OrderUnlockHeroSkill), "UnlockHeroSkill")]
public class DepartmentOfEducation : Agency
{
	/// <summary>
	/// The owning empire is handed to the Agency base, which exposes it as this.empire and
	/// this.Empire.
	/// </summary>
	public DepartmentOfEducation(Empire owner) : base(owner)
	{ }

	public static readonly StaticString HeroUnlockFrozenTag = new StaticString("HeroUnlockFrozen");

	public static readonly StaticString MaximumHeroesPerEmpireKey = new StaticString("Gameplay/Empire/Agencies/DepartmentOfEducation/MaximumHeroCount");
	public static readonly StaticString UnlockTechnologyDescriptor = new StaticString("TechnologyAcademyEmbassy");
    public static readonly StaticString UnlockConstructibleDescriptor = new StaticString("StarSystemImprovementAcademyEmbassy");

    /// <summary>
    /// One gauge per HeroUnlockGaugeDefinition, built in OnLoad unless serialization already
    /// restored them. Each gauge is constructed with its array position as its index, so order
    /// GaugeIndex values and PendingHeroChoices entries index straight into this array.
    /// </summary>
    public HeroUnlockGauge[] HeroUnlockGauges;

	/// <summary>
	/// Starts at 100 and is overwritten by RefreshGaugePointsToUnlock; a gauge whose points reach
	/// this value gets its empire queued for an unlock at turn end.
	/// </summary>
	public int HeroUnlockThreshold = 100;

	/// <summary>
	/// Each entry ties a gauge index to the hero definitions offered for it. Lookups by gauge index
	/// everywhere in this class use the first matching entry. The count of entries also feeds
	/// HeroCount in the threshold formula.
	/// </summary>
	public List<HeroChoice> PendingHeroChoices = new List<HeroChoice>();

	private static readonly StaticString ReadOnlyClassEducation = new StaticString("ClassEducation");

	/// <summary>
	/// Static cache shared by every instance: the threshold formula is read from the registry and
	/// tokenized on the first refresh only, and reused after that.
	/// </summary>
	private static object[] heroUnlockThresholdFormulaTokens = null;

	/// <summary>
	/// One static context is shared by every instance, so each use locks it and clears it before
	/// registering its own variables.
	/// </summary>
	private static InterpreterContext interpreterContext = new InterpreterContext();
	
	/// <summary>
	/// Maps a class name to its class gauge across all gauges. If two gauges define the same class
	/// name, only the first one loaded is kept, so score events credit only that one.
	/// </summary>
	private readonly Dictionary<StaticString, HeroUnlockClassGauge> gaugesClassesByClassName = new Dictionary<StaticString, HeroUnlockClassGauge>();

	private List<Hero> activeHeroes = new List<Hero>();

	/// <summary>
	/// Comes from serialization, or is created in OnLoad with the gauge definitions' descriptors
	/// applied. It is added as a child of the empire's simulation object.
	/// </summary>
	private SimulationObjectWrapper educationSimulationObjectWrapper;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private Academy academy;

	public event CollectionChangeEventHandler ActiveHeroesCollectionChange;

	public event EventHandler HeroAssigned;
	public event EventHandler<HeroRecruitedEventArgs> HeroRecruited;

	private IEventService eventService;
	private IEndTurnService endTurnService;
	private IPlayerControllerRepositoryService playerControllerRepositoryService;
	private IGameEntityRepositoryService gameEntityRepositoryService;

	/// <summary>
	/// Fetched from the game service on first access and cached, so the game must exist before this
	/// is read.
	/// </summary>
	public Academy Academy
	{
		get
		{
			if (this.academy == null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				this.academy = (gameService.Game as Game).Academy;
			}

			return this.academy;
		}
	}

	public SimulationObjectWrapper EducationSimulationObjectWrapper
	{
		get
		{
			return this.educationSimulationObjectWrapper;
		}
	}

	/// <summary>
	/// AsReadOnly builds a new wrapper on every call over the same list; callers can read but not
	/// change the list.
	/// </summary>
	public ReadOnlyCollection<Hero> ActiveHeroes
	{
		get
		{
			return this.activeHeroes.AsReadOnly();
		}
	}
	
	/// <summary>
	/// True once the empire property reaches 1 or the academy has been discovered. Callers also
	/// check HeroRecruitmentLocked, which overrides this.
	/// </summary>
	public bool HeroRecruitmentUnlocked
	{
		get
		{
			if (this.empire.GetPropertyValue(SimulationProperties.Empire.HeroRecruitmentUnlocked) >= 1f)
			{
				return true;
			}

			if (this.Academy.HasBeenDiscovered)
			{
				return true;
			}

			return false;
		}
	}
	
	public bool HeroRecruitmentLocked
	{
		get
		{
			return this.empire.GetPropertyValue(SimulationProperties.Empire.HeroRecruitmentLocked) >= 1f;
		}
	}

	public bool HeroHealingLocked
	{
		get
		{
			return this.empire.GetPropertyValue(SimulationProperties.Empire.HeroHealingLocked) >= 1f;
		}
	}

	/// <summary>
	/// A gauge index in range tells that gauge a hero was recruited and removes the first pending
	/// choice for it; a value such as -1 skips both steps. The hero is then built by the other
	/// overload.
	/// </summary>
	public Hero CreateHero(HeroDefinition heroDefinition, GameEntityGUID heroGUID, GameEntityGUID shipGUID, GameEntityGUID shipDesignGUID, uint shipDesignModel, int level, int gaugeIndex)
	{
		if (gaugeIndex >= 0 && gaugeIndex < HeroUnlockGauges.Length)
		{
			this.HeroUnlockGauges[gaugeIndex].OnHeroRecruited();
			// The loop stops after the first match, so only one pending choice per gauge is
			// removed per recruit.
			for (int i = 0; i < this.PendingHeroChoices.Count; i++)
			{
				if (this.PendingHeroChoices[i].GaugeIndex == gaugeIndex)
				{
					this.PendingHeroChoices.RemoveAt(i);
					break;
				}
			}
		}

		return this.CreateHero(heroDefinition, heroGUID, shipGUID, shipDesignGUID, shipDesignModel, level);
	}

	/// <summary>
	/// Builds the hero's ship design from the definition's ShipDesignReference and registers it as
	/// available before creating the ship. The hero is not yet active or registered; RecruitHero
	/// must be called for that.
	/// </summary>
	public Hero CreateHero(HeroDefinition heroDefinition, GameEntityGUID heroGUID, GameEntityGUID shipGUID, GameEntityGUID shipDesignGUID, uint shipDesignModel, int level)
	{
		DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);

		Game.Assert(!string.IsNullOrEmpty(heroDefinition.ShipDesignReference));
		ShipDesign shipDesign = departmentOfDefense.CreateShipDesignFromDefinitionName(shipDesignGUID, shipDesignModel, 0, heroDefinition.ShipDesignReference);
		departmentOfDefense.RegisterShipDesign(shipDesign);
		departmentOfDefense.AddShipDesign(shipDesign, DepartmentOfDefense.ShipDesignState.Available);
		HeroShip heroShip = departmentOfDefense.CreateHeroShip(shipGUID, shipDesign);

		// The academy supplies the instance number, which is how several copies of the same
		// definition are told apart.
		return new Hero(heroDefinition, heroGUID, heroShip, level, this.Academy.GetHeroInstanceNumber(heroDefinition));
	}

	/// <summary>
	/// Loads the hero into the empire, then adds it to the active list and the repository before
	/// notifying listeners. The collection-change step recomputes the threshold, because HeroCount
	/// has grown. The gauge index only travels in the event args, and -1 means no gauge.
	/// </summary>
	public Hero RecruitHero(Hero hero, int gaugeIndex = -1)
	{
		hero.Load(this.empire);
		this.activeHeroes.Add(hero);
		this.gameEntityRepositoryService.Register(hero);
		this.Academy.OnHeroRecruited(hero);
		this.OnActiveHeroesCollectionChange(CollectionChangeAction.Add, hero);
		// Descriptors are refreshed after Load and registration, so the ship sees the hero in its
		// loaded state.
		hero.HeroShip.RefreshHeroDescriptors();

		if (this.HeroRecruited != null)
		{
			HeroRecruited(this, new HeroRecruitedEventArgs(empire.Index, hero, gaugeIndex));
		}

		return hero;
	}

	/// <summary>
	/// The role is cleared first so the hero leaves its assignation before it disappears from the
	/// list and repository. Unload comes last, after listeners have seen the removal.
	/// </summary>
	public void RemoveHero(Hero hero)
	{
		if (hero.Role != null)
		{
			hero.SetRole(null);
		}

		this.activeHeroes.Remove(hero);
		this.gameEntityRepositoryService.Unregister(hero);
		this.Academy.OnHeroRemoved(hero);
		this.OnActiveHeroesCollectionChange(CollectionChangeAction.Remove, hero);
		hero.Unload();
	}

	public Dictionary<StaticString, float> GetGaugeClassScores(int gaugeId)
	{
		// Callers must pass an index inside HeroUnlockGauges; out-of-range values trip the
		// assertion.
		Game.Assert(gaugeId >= 0 && gaugeId < this.HeroUnlockGauges.Length);
		return this.HeroUnlockGauges[gaugeId].CalculateClassScores();
	}

	/// <summary>
	/// Ranks heroes by Level, then by Experience, and the first hero wins a full tie. An empty list
	/// returns null. Example: heroes at level 3/XP 50, level 3/XP 80 and level 2/XP 999 give the
	/// second one.
	/// </summary>
	public Hero FindMostPowerfulHero()
	{
		Hero bestHero = null;
		float bestSkillPoints = float.MinValue;
		float bestExperience = float.MinValue;
		for (int i = 0; i < this.ActiveHeroes.Count; i++)
		{
			var hero = this.ActiveHeroes[i];
			// Despite the variable name, the primary ranking key is the hero's level.
			float heroSkillPoints = hero.Level;
			float heroExperience = hero.Experience;

			bool bestHeroIsBetter = heroSkillPoints > bestSkillPoints;
			bool bestHeroIsEqualButMoreExperienced = (heroSkillPoints == bestSkillPoints) && (heroExperience > bestExperience);
			
			if (bestHeroIsBetter || bestHeroIsEqualButMoreExperienced)
			{
				bestSkillPoints = heroSkillPoints;
				bestExperience = heroExperience;
				bestHero = hero;
			}
		}

		return bestHero;
	}

	/// <summary>
	/// The event service exists only for major empires, so other empires raise just the plain
	/// HeroAssigned event.
	/// </summary>
	public void OnHeroAssigned(Hero hero, IHeroAssignation assignation)
	{
		if (this.eventService != null)
		{
			this.eventService.Notify(new EventHeroAssigned(empire, hero, assignation));
		}

		if(HeroAssigned != null)
		{
			HeroAssigned(this, new EventArgs());
		}
	}

	public void OnHeroUnAssigned(Hero hero)
	{ }

	/// <summary>
	/// Caches services and hooks the end-turn validator. Major empires also subscribe to raised
	/// events, which feed gauge points. Basic empires only get the introduction pass; every other
	/// empire also gets the turn-end recruit, per-turn hero property, late resource collection and
	/// unlock passes.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();

		this.departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		
		this.gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(this.gameEntityRepositoryService);

		this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(this.playerControllerRepositoryService);

		this.endTurnService = Services.GetService<IEndTurnService>();
		Game.AssertNotNull(this.endTurnService);
		this.endTurnService.RegisterValidator(this.EndTurnValidator);

		if (this.empire is MajorEmpire)
		{
			this.eventService = Services.GetService<IEventService>();
			Game.AssertNotNull(this.eventService);
			this.eventService.EventRaised += this.EventService_EventRaised;
		}

		this.empire.RegisterPass("GameClientState_Introduction", "NotifyStartingHeroesEvents", new Agency.Action(this.GameClientState_Introduction_NotifyStartingHeroesEvents));
		if (!(this.empire is BasicEmpire))
		{
			this.empire.RegisterPass("GameServerState_Turn_End", "RecruitHeroes", new Agency.Action(this.GameServerState_Turn_End_RecruitHeroes));
			this.empire.RegisterPass("GameClientState_Turn_End", "ComputeHeroesProperties", new Agency.Action(this.GameClientState_Turn_End_ComputeHeroesProperties));
			this.empire.RegisterPass("GameClientState_Turn_End", "PostLateResourceCollection", new Agency.Action(this.GameClientState_Turn_End_PostLateResourceCollection), "CollectLateResources");
			this.empire.RegisterPass("GameServerState_Turn_Ended", "ComputeHeroUnlock", new Agency.Action(this.GameServerState_Turn_Ended_ComputeHeroUnlock));
		}
	}
	
	/// <summary>
	/// Runs after serialization has had a chance to fill fields, so each structure is built only
	/// when it came back null. Heroes are loaded before the gauges, and the threshold is recomputed
	/// last so it sees the final hero and pending-choice counts.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		IDatabase<HeroUnlockGaugeDefinition> gaugesDatabase = Databases.GetDatabase<HeroUnlockGaugeDefinition>(false);
		
		// A restored wrapper keeps its saved descriptors; a fresh one gets every gauge
		// definition's descriptors.
		if (this.educationSimulationObjectWrapper == null)
		{
			this.educationSimulationObjectWrapper = new SimulationObjectWrapper(new StaticString("Education"));
			HeroUnlockGaugeDefinition[] heroUnlockGaugesDefinitions = gaugesDatabase.GetValues();
			for (int i = 0; i < heroUnlockGaugesDefinitions.Length; i++)
			{
				heroUnlockGaugesDefinitions[i].ApplyDescriptors(this.educationSimulationObjectWrapper);
			}
		}

		// The ClassEducation descriptor is added only when its tag is missing, so loading twice
		// does not add it twice.
		if (!this.educationSimulationObjectWrapper.SimulationObject.Tags.Contains(DepartmentOfEducation.ReadOnlyClassEducation))
		{
			SimulationDescriptor descriptor;
			IDatabase<SimulationDescriptor> descriptorDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
			if (descriptorDatabase.TryGetValue(DepartmentOfEducation.ReadOnlyClassEducation, out descriptor))
			{
				this.educationSimulationObjectWrapper.AddDescriptor(descriptor, false);
			}
			else
			{
				Game.LogError("Cannot retrieve the '{0}' descriptor from database.", DepartmentOfEducation.ReadOnlyClassEducation);
			}
		}

		// The wrapper must be a child of the empire, and the empire refreshed, before heroes load
		// against the empire's simulation.
		this.empire.AddChild(this.educationSimulationObjectWrapper);
		this.empire.Refresh(false);

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

		// Iterates backwards so RemoveAt does not skip the next hero. Heroes whose ship or ship
		// simulation object is missing are disposed and dropped instead of loaded.
		for (int i = this.activeHeroes.Count - 1; i >= 0; --i)
		{
			var hero = this.activeHeroes[i];
			if (hero.Ship == null || hero.Ship.SimulationObject == null)
			{
				Diagnostics.LogError("Trying to load a corrupted hero ship #{0} of empire {1}", (hero.Ship != null) ? hero.Ship.GUID : null, this.empire.Index);
				this.activeHeroes.RemoveAt(i);
				hero.Dispose();
			}
			else
			{
				this.activeHeroes[i].Load(this.empire);
				gameEntityRepositoryService.Register(this.activeHeroes[i]);
			}
		}

		// Gauges restored from a save are kept. Otherwise one gauge is created per definition,
		// with its array index.
		if (this.HeroUnlockGauges == null)
		{
			HeroUnlockGaugeDefinition[] heroUnlockGaugesDefinitions = gaugesDatabase.GetValues();
			this.HeroUnlockGauges = new HeroUnlockGauge[heroUnlockGaugesDefinitions.Length];
			for (int i = 0; i < heroUnlockGaugesDefinitions.Length; i++)
			{
				this.HeroUnlockGauges[i] = new HeroUnlockGauge(heroUnlockGaugesDefinitions[i], i);
			}
		}

		for (int i = 0; i < this.HeroUnlockGauges.Length; i++)
		{
			this.HeroUnlockGauges[i].Load(this.Empire as Empire);
		}

		// Fills the class-name map used by score events; for repeated names the first class wins.
		for (int i = 0; i < this.HeroUnlockGauges.Length; i++)
		{
			for (int j = 0; j < this.HeroUnlockGauges[i].Classes.Length; j++)
			{
				HeroUnlockClassGauge gaugeClass = this.HeroUnlockGauges[i].Classes[j];
				if (!this.gaugesClassesByClassName.ContainsKey(gaugeClass.Name))
				{
					this.gaugesClassesByClassName.Add(gaugeClass.Name, gaugeClass);
				}
			}
		}

		this.RefreshGaugePointsToUnlock();
	}

	/// <summary>
	/// Unhooks the validator and event handler, then unregisters and disposes every hero and
	/// disposes the wrapper and gauges. The lists and arrays are set to null, so the instance
	/// cannot be used afterwards.
	/// </summary>
	protected override void OnRelease()
	{
		base.OnRelease();

		if (this.endTurnService != null)
		{
			this.endTurnService.UnregisterValidator(this.EndTurnValidator);
			this.endTurnService = null;
		}

		if (this.eventService != null)
		{
			this.eventService.EventRaised -= this.EventService_EventRaised;
			this.eventService = null;
		}

		if (this.activeHeroes != null)
		{
			for (int i = 0; i < this.activeHeroes.Count; i++)
			{
				if (this.gameEntityRepositoryService != null)
				{
					this.gameEntityRepositoryService.Unregister(this.activeHeroes[i]);
				}
				this.activeHeroes[i].Dispose();
			}
			this.activeHeroes = null;
		}

		this.gameEntityRepositoryService = null;

		this.playerControllerRepositoryService = null;

		if (this.educationSimulationObjectWrapper != null)
		{
			this.educationSimulationObjectWrapper.Dispose();
			this.educationSimulationObjectWrapper = null;
		}

		if (this.HeroUnlockGauges != null)
		{
			for (int i = 0; i < this.HeroUnlockGauges.Length; i++)
			{
				this.HeroUnlockGauges[i].Dispose();
			}
			this.HeroUnlockGauges = null;
		}

		// The shared static context is cleared so it holds no references into this empire.
		if (interpreterContext != null)
		{
			interpreterContext.Clear();
		}
	}

	/// <summary>
	/// Writes one line per hero, then every gauge class's detail entries with a blank line after
	/// each gauge. The Details lists are sorted in place, so dumping also reorders the live gauge
	/// data.
	/// </summary>
	public override void DumpAsText(StringBuilder content, string indent)
	{
		base.DumpAsText(content, indent);
		for (int i = 0; i < this.activeHeroes.Count; i++)
		{
			Hero hero = this.activeHeroes[i];
			content.AppendFormat("{0}[Hero#{1}] Lvl:{2}, XP:{3}, SkP{4}/{5}, SpP:{6}/{7}\r\n", new object[]
			{
				indent,
				hero.GUID,
				hero.Level,
				hero.Experience,
				hero.SpentSkillPoints,
				hero.SkillPoints,
				hero.SpentSpecializationPoints,
				hero.SpecializationPoints
			});
		}
		for (int i = 0; i < this.HeroUnlockGauges.Length; i++)
		{
			HeroUnlockGauge gauge = this.HeroUnlockGauges[i];
			for (int j = 0; j < gauge.Classes.Length; j++)
			{
				HeroUnlockClassGauge gaugeClass = gauge.Classes[j];
				gaugeClass.Details.Sort(delegate(HeroUnlockClassGaugeDetail a, HeroUnlockClassGaugeDetail b)
				{
					return a.CompareTo(b);
				});
				for (int k = 0; k < gaugeClass.Details.Count; k++)
				{
					HeroUnlockClassGaugeDetail detail = gaugeClass.Details[k];
					content.AppendFormat("{0}Event '{1}', Pts:{2}, Net:{3}\r\n", new object[]
					{
						indent,
						detail.Name,
						detail.Points,
						detail.NetPoints
					});
				}
			}
			content.Append("\r\n");
		}
	}

	/// <summary>
	/// BinaryWriter.Write(byte[]) writes the base bytes with no length prefix, then seven values
	/// per hero in a fixed order. MemoryStream.ToArray still works after the writer has closed the
	/// stream.
	/// </summary>
	public override byte[] DumpAsBytes()
	{
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			binaryWriter.Write(base.DumpAsBytes());
            
            for (int i = 0; i < this.activeHeroes.Count; i++)
            {
                Hero hero = this.activeHeroes[i];
                
                binaryWriter.Write((ulong)hero.GUID);
                binaryWriter.Write(hero.Level);
                binaryWriter.Write(hero.Experience);
                binaryWriter.Write(hero.SpentSkillPoints);
                binaryWriter.Write(hero.SkillPoints);
                binaryWriter.Write(hero.SpentSpecializationPoints);
                binaryWriter.Write(hero.SpecializationPoints);
            }
        }
		byte[] result = memoryStream.ToArray();
		memoryStream.Close();
		return result;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	/// <summary>
	/// Before writing, heroes whose ship is disposed are logged and dropped, going backwards so
	/// RemoveAt is index-safe. Each SerializeElement call returns the field's new value, so on
	/// reading the fields are replaced. Only PendingHeroChoices is reset to an empty list when
	/// missing; OnLoad rebuilds the gauges and wrapper.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		if (this.activeHeroes != null)
		{
			for (int i = this.activeHeroes.Count - 1; i >= 0; --i)
			{
				var hero = this.activeHeroes[i];
				if (hero.Ship.Disposed)
				{
					Diagnostics.LogError("Trying to serialize a disposed hero ship #{0}", hero.Ship.GUID);
					this.activeHeroes.RemoveAt(i);
				}
			}
		}

		this.activeHeroes = serializer.SerializeElement<Hero>("ActiveHeroes", this.activeHeroes, "Hero");

		this.PendingHeroChoices = serializer.SerializeElement<HeroChoice>("HeroChoices", this.PendingHeroChoices, "HeroChoice");
		if (this.PendingHeroChoices == null)
		{
			this.PendingHeroChoices = new List<HeroChoice>();
		}

		this.HeroUnlockGauges = serializer.SerializeElement<HeroUnlockGauge>("Gauges", this.HeroUnlockGauges, "Gauge");

		this.educationSimulationObjectWrapper = serializer.SerializeElement<SimulationObjectWrapper>("EducationSimulationObjectWrapper", this.educationSimulationObjectWrapper);
	}
	
	/// <summary>
	/// Accepts the order if any class gauge in any gauge uses the order's resource name for its
	/// unlock points.
	/// </summary>
	private bool AddHeroUnlockGaugeClassPointsPreprocessor(OrderAddHeroUnlockGaugeClassPoints order)
	{
		for (int i = 0; i < this.HeroUnlockGauges.Length; i++)
		{
			HeroUnlockGauge heroUnlockGauge = this.HeroUnlockGauges[i];
			for (int j = 0; j < heroUnlockGauge.Classes.Length; j++)
			{
				HeroUnlockClassGauge heroUnlockClassGauge = heroUnlockGauge.Classes[j];
				if (heroUnlockClassGauge.HeroUnlockPointsResourceName == order.ResourceName)
				{
					// Okay, the property is associated to this unlock gauge class.
					return true;
				}
			}
		}

		Game.LogError("The property '{0}' is not associated to any gauge.");		
		return false;
	}

	/// <summary>
	/// Credits the points to the first matching class gauge only, recorded under the detail name
	/// "Cheating".
	/// </summary>
	private IEnumerator AddHeroUnlockGaugeClassPointsProcessor(OrderAddHeroUnlockGaugeClassPoints order)
	{
		for (int i = 0; i < this.HeroUnlockGauges.Length; i++)
		{
			HeroUnlockGauge heroUnlockGauge = this.HeroUnlockGauges[i];
			for (int j = 0; j < heroUnlockGauge.Classes.Length; j++)
			{
				HeroUnlockClassGauge heroUnlockClassGauge = heroUnlockGauge.Classes[j];
				if (heroUnlockClassGauge.HeroUnlockPointsResourceName == order.ResourceName)
				{
					heroUnlockClassGauge.AddOrderPoints(new StaticString("Cheating"), order.Points);
					yield break;
				}
			}
		}

		Game.LogWarning("The property '{0}' is not associated to any gauge.");
	}

	/// <summary>
	/// Force skips the readiness checks on the hero and on the destination, but both entities must
	/// still exist in the repository.
	/// </summary>
	private bool AssignHeroPreprocessor(OrderAssignHero order)
	{
		IGameEntity gameEntity;
		if (this.gameEntityRepositoryService.TryGetValue(order.HeroGUID, out gameEntity) == false)
		{
			Game.LogWarning("{0} preprocessing failed: could not retrieve entity #{1}", typeof(OrderAssignHero), order.HeroGUID);
			return false;
		}

		var hero = gameEntity as Hero;
		Game.AssertNotNull(hero);

		FailureInfo failureInfo;
		if (order.Force == false && hero.CanBeAssigned(out failureInfo) == false)
		{
			Game.LogWarning("{0} preprocessing failed: '{1}' is not ready to be assigned", typeof(OrderAssignHero), hero.Name);
			return false;
		}

		IGameEntity gameEntityToAssignHeroTo;
		if (this.gameEntityRepositoryService.TryGetValue(order.AssignationGUID, out gameEntityToAssignHeroTo) == false)
		{
			Game.LogWarning("{0} preprocessing failed: could not retrieve entity #{1}", typeof(OrderAssignHero), order.AssignationGUID);
			return false;
		}

		var assignationDestination = gameEntityToAssignHeroTo as IHeroAssignation;
		Game.AssertNotNull(assignationDestination);
		if (order.Force == false && assignationDestination.CanHeroBeAssignedTo(hero, out failureInfo) == false)
		{
			Game.LogWarning("{0} preprocessing failed: the assignation '{1}' is not available for assignment, failureflags={2}.", typeof(OrderAssignHero), assignationDestination, failureInfo.ToString());
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Looks both entities up again because state may have changed since preprocessing. Assigning
	/// is done by giving the hero a new HeroRole wrapping the destination.
	/// </summary>
	private IEnumerator AssignHeroProcessor(OrderAssignHero order)
	{
		IGameEntity gameEntity;
		if (this.gameEntityRepositoryService.TryGetValue(order.HeroGUID, out gameEntity) == false)
		{
			Game.LogError("{0} processing failed: could not retrieve entity #{1}", typeof(OrderAssignHero), order.HeroGUID);
			yield break;
		}

		IGameEntity gameEntityToAssignHeroTo;
		if (this.gameEntityRepositoryService.TryGetValue(order.AssignationGUID, out gameEntityToAssignHeroTo) == false)
		{
			Game.LogError("{0} processing failed: could not retrieve entity #{1}", typeof(OrderAssignHero), order.AssignationGUID);
			yield break;
		}

		var hero = gameEntity as Hero;
		Game.AssertNotNull(hero);

		var assignationDestination = gameEntityToAssignHeroTo as IHeroAssignation;
		Game.AssertNotNull(assignationDestination);

		hero.SetRole(new HeroRole(assignationDestination));

		yield break;
	}

	/// <summary>
	/// The healing lock cannot be bypassed with Force. The heal cost is stored on the order so the
	/// processor charges exactly what was checked here. It is negated because the transfer is a
	/// debit: a cost of 40 is tested as a transfer of -40 money.
	/// </summary>
	private bool HealHeroPreprocessor(OrderHealHero order)
	{
		Game.AssertNotNull(order);

		DepartmentOfEducation departmentOfEducation = this.empire.GetAgency<DepartmentOfEducation>();
		if (departmentOfEducation.HeroHealingLocked)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero healing is locked", this.empire, typeof(OrderHealHero));
			return false;
		}

		IGameEntity gameEntity;
		if (this.gameEntityRepositoryService.TryGetValue(order.HeroGUID, out gameEntity) == false)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, typeof(OrderHealHero), order.HeroGUID);
			return false;
		}

		var hero = gameEntity as Hero;
		if (hero == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Hero", this.empire, typeof(OrderHealHero), gameEntity);
			return false;
		}

		if (hero.IsInjured() == false)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not injured", this.empire, typeof(OrderHealHero), hero);
			return false;
		}

		order.Cost = hero.GetHealCost();
		float cost = -order.Cost;

		if (order.Force == false && this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref cost) == false)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", this.empire, typeof(OrderHealHero), order.Cost, DepartmentOfTheTreasury.Resources.EmpireMoney);
			return false;
		}

		return true;
	}

	/// <summary>
	/// With Force the hero is healed without paying. A Refresh collection change lets listeners
	/// redraw the healed hero, and the threshold is recomputed along the way.
	/// </summary>
	private IEnumerator HealHeroProcessor(OrderHealHero order)
	{
		Game.AssertNotNull(order);
		order.Log();

		IGameEntity gameEntity;
		if (this.gameEntityRepositoryService.TryGetValue(order.HeroGUID, out gameEntity) == false)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", this.empire, typeof(OrderHealHero), order.HeroGUID);
			yield break;
		}

		var hero = gameEntity as Hero;
		if (hero == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Hero", this.empire, typeof(OrderHealHero), gameEntity);
			yield break;
		}

		if (order.Force == false && this.departmentOfTheTreasury.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Cost) == false)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", this.empire, typeof(OrderHealHero), order.Cost, DepartmentOfTheTreasury.Resources.EmpireMoney);
			yield break;
		}

		hero.FullyHeal();
		this.OnActiveHeroesCollectionChange(CollectionChangeAction.Refresh, hero);

		yield break;
	}

	/// <summary>
	/// Rejects the order when the hero is missing or already injured.
	/// </summary>
	private bool InjureHeroPreprocessor(OrderInjureHero order)
	{
		Hero hero;
		if (!this.gameEntityRepositoryService.TryGetValue<Hero>(order.HeroGUID, out hero))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, typeof(OrderInjureHero), order.HeroGUID);
			return false;
		}
		if (hero.IsInjured())
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero is already injured.", this.empire, typeof(OrderInjureHero));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Re-fetches the hero and injures it; it does not re-check whether the hero is already
	/// injured.
	/// </summary>
	private IEnumerator InjureHeroProcessor(OrderInjureHero order)
	{
		Game.AssertNotNull(order);
		order.Log();
		Hero hero;
		if (!this.gameEntityRepositoryService.TryGetValue<Hero>(order.HeroGUID, out hero))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", this.empire, typeof(OrderInjureHero), order.HeroGUID);
			yield break;
		}
		hero.Injure();
	}

	/// <summary>
	/// The academy picks the offered definitions here and stores them on the order, so the
	/// processor uses exactly this pick. An empty or null pick rejects the order.
	/// </summary>
	private bool OfferHeroChoicePreprocessor(OrderOfferHeroChoice order)
	{
		if (order.GaugeIndex < 0 || order.GaugeIndex >= this.HeroUnlockGauges.Length)
		{
			Game.LogError("{0} preprocessing failed because the GaugeIndex was invalid", this.GetType());
			return false;
		}

		order.HeroDefinitions = this.Academy.PickHeroesForRecruitment(this.empire, order.GaugeIndex);
		if (order.HeroDefinitions == null || order.HeroDefinitions.Length <= 0)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not pick heroes for recruitment.", this.empire, typeof(OrderOfferHeroChoice));
			return false;
		}

		return true;
	}

	/// <summary>
	/// The pending choice is added before the threshold is recomputed, because HeroCount counts
	/// pending choices. The gauge is told last that its empire has been queued.
	/// </summary>
	private IEnumerator OfferHeroChoiceProcessor(OrderOfferHeroChoice order)
	{
		var heroChoice = new HeroChoice(order.HeroDefinitions, order.GaugeIndex);
		this.PendingHeroChoices.Add(heroChoice);

		var eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventHeroUnlockGaugeFilled(this.empire, heroChoice));

		this.RefreshGaugePointsToUnlock();
		var triggeringGauge = this.HeroUnlockGauges[order.GaugeIndex];
		triggeringGauge.OnEmpireQueuedForUnlock();
		yield break;
	}

	/// <summary>
	/// Only the first pending choice for the gauge is checked. The selected index must fall inside
	/// its offered references.
	/// </summary>
	private bool PrepareHeroChoicePreprocessor(OrderPrepareHeroChoice order)
	{
		for (int i = 0; i < this.PendingHeroChoices.Count; ++i)
		{
			var heroChoice = this.PendingHeroChoices[i];
			if (heroChoice.GaugeIndex == order.GaugeIndex)
			{
				if (heroChoice.HeroDefinitionReferences == null || order.SelectedHeroIndex < 0 || order.SelectedHeroIndex >= heroChoice.HeroDefinitionReferences.Length)
				{
					Game.LogWarning("[{0}] {1} preprocessor failed because the selected hero index '{2}' is invalid for gauge '{3}'", this.empire, typeof(OrderPrepareHeroChoice), order.SelectedHeroIndex, order.GaugeIndex);
					return false;
				}

				return true;
			}
		}

		Game.LogWarning("[{0}] {1} preprocessor failed because there is no pending choice for gauge '{2}'", this.empire, typeof(OrderPrepareHeroChoice), order.GaugeIndex);
		return false;
	}

	private IEnumerator PrepareHeroChoiceProcessor(OrderPrepareHeroChoice order)
	{
		// Stores the selection on the first matching choice. The recruit order at turn end reads
		// it through SelectedHero.
		for (int i = 0; i < this.PendingHeroChoices.Count; ++i)
		{
			var heroChoice = this.PendingHeroChoices[i];
			if (heroChoice.GaugeIndex == order.GaugeIndex)
			{
				heroChoice.SelectedIndex = order.SelectedHeroIndex;
				yield break;
			}
		}

		Game.LogError("[{0}] {1} processor failed because there is no pending choice for gauge '{2}'", this.empire, typeof(OrderPrepareHeroChoice), order.GaugeIndex);
	}

	/// <summary>
	/// Generates the GUIDs for the hero, ship design and ship and stores them on the order; a hero
	/// GUID the order already carries is kept. A level of 0 or less is replaced by the academy's
	/// level. ShipDesign.NextModel is a shared counter, bumped once per recruit.
	/// </summary>
	private bool RecruitHeroPreprocessor(OrderRecruitHero order)
	{
		if (order.HeroGUID.IsValid == false)
		{
			order.HeroGUID = this.gameEntityRepositoryService.GenerateGUID();
		}

		if (order.HeroGUID.IsValid == false)
		{
			Game.LogError("The hero GUID generation failed.");
			return false;
		}

		order.ShipDesignGUID = this.gameEntityRepositoryService.GenerateGUID();
		if (order.ShipDesignGUID.IsValid == false)
		{
			Game.LogError("The hero ship design GUID generation failed.");
			return false;
		}

		order.ShipGUID = this.gameEntityRepositoryService.GenerateGUID();
		if (order.ShipGUID.IsValid == false)
		{
			Game.LogError("The hero ship GUID generation failed.");
			return false;
		}

		order.ShipModel = ShipDesign.NextModel++;

		if (order.HeroLevel <= 0)
		{
			order.HeroLevel = this.Academy.Level;
		}

		// A gauge recruit returns the offered heroes that were not chosen to the academy's pool. A
		// recruit without a gauge instead withdraws the named definition from the pool.
		if (order.GaugeIndex >= 0 && order.GaugeIndex < this.HeroUnlockGauges.Length)
		{
			for (int i = 0; i < this.PendingHeroChoices.Count; ++i)
			{
				var heroChoice = this.PendingHeroChoices[i];
				if (heroChoice.GaugeIndex == order.GaugeIndex)
				{
					for (int j = 0; j < heroChoice.HeroDefinitionReferences.Length; ++j)
					{
						var choice = heroChoice.HeroDefinitionReferences[j];
						if (choice != order.HeroDefinitionName)
						{
							this.Academy.MakeHeroAvailableAgain(choice);
						}
					}
					break;
				}
			}
		}
		else
		{
			this.Academy.MakeHeroUnavailable(order.HeroDefinitionName);
		}

		return true;
	}

	/// <summary>
	/// Uses the GUIDs, model and level filled in by the preprocessor. Passing the gauge index makes
	/// CreateHero consume the matching pending choice. The false flag separates this from the
	/// starting-hero notification, which passes true.
	/// </summary>
	private IEnumerator RecruitHeroProcessor(OrderRecruitHero order)
	{
		Game.AssertNotNull(order);
		order.Log();

		var hero = this.CreateHero(order.HeroDefinition, order.HeroGUID, order.ShipGUID, order.ShipDesignGUID, order.ShipModel, order.HeroLevel, order.GaugeIndex);
		this.RecruitHero(hero, order.GaugeIndex);

		var eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventHeroRecruited(this.empire, hero, false));

		yield break;
	}

	/// <summary>
	/// The hero must exist and be a Hero, and GuiHero.IsHeroNameValid must accept the name for the
	/// hero's definition; its message is written into str and logged.
	/// </summary>
	private bool RenameHeroPreprocessor(OrderRenameHero order)
	{
		if (!order.HeroGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The fleet GUID is not valid.", this.empire, typeof(OrderRenameHero));
			return false;
		}
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!gameEntityRepository.TryGetValue(order.HeroGUID, out gameEntity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The fleet couldn't be fetched from the entity repository.", this.empire, typeof(OrderRenameHero));
			return false;
		}
		Hero hero = gameEntity as Hero;
		if (hero == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The fleet game entity is not a Fleet.", this.empire, typeof(OrderRenameHero));
			return false;
		}
		string str = string.Empty;
		if (!GuiHero.IsHeroNameValid(hero.Definition, order.HeroName, ref str))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a valid name for {3} ({4})", new object[]
			{
				this.empire,
				typeof(OrderRenameHero),
				order.HeroName,
				hero.Definition.Name,
				str
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sets the player-chosen name; a failed lookup or a non-hero entity falls through to the error
	/// log.
	/// </summary>
	private IEnumerator RenameHeroProcessor(OrderRenameHero order)
	{
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (gameEntityRepository.TryGetValue(order.HeroGUID, out gameEntity))
		{
			Hero hero = gameEntity as Hero;
			if (hero != null)
			{
				hero.UserName = order.HeroName;
				yield break;
			}
		}
		Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2}", new object[] { this.empire, typeof(OrderRenameHero), order.ToString() });
	}

	/// <summary>
	/// Accepts only a valid GUID that resolves to a Hero.
	/// </summary>
	private bool SetHeroPropertiesPreprocessor(OrderSetHeroProperties order)
	{
		if (!order.HeroGUID.IsValid)
		{
			Game.LogError("Hero GUID '{0}' is not a valid GUID", order.HeroGUID);
			return false;
		}
		IGameEntity entity;
		if (this.gameEntityRepositoryService.TryGetValue(order.HeroGUID, out entity))
		{
			if (!(entity is Hero))
			{
				Game.LogError("The entity '{0}' is not a hero", entity);
				return false;
			}
		}
		else
		{
			Game.LogError("No entity could be found with GUID '{0}'", order.HeroGUID);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Applies experience, assignment cooldown and health directly from the order values.
	/// </summary>
	private IEnumerator SetHeroPropertiesProcessor(OrderSetHeroProperties order)
	{
		IGameEntity entity;
		if (this.gameEntityRepositoryService.TryGetValue(order.HeroGUID, out entity))
		{
			var hero = entity as Hero;
			if (hero != null)
			{
				hero.SetExperience(order.Experience);
				hero.SetAssignmentCooldown(order.Cooldown);
				hero.SetHealth(order.Health);
			}
			else Game.LogWarning("Entity with GUID '{0}' is not a hero");
		}
		else Game.LogWarning("Could not retrieve hero with GUID '{0}'", order.HeroGUID);
		yield break;
	}
	
	/// <summary>
	/// The hero must hold a role. Without Force, its assignation must also allow unassignment.
	/// </summary>
	private bool UnassignHeroPreprocessor(OrderUnassignHero order)
	{
		Hero hero;
		if (!this.gameEntityRepositoryService.TryGetValue<Hero>(order.HeroGUID, out hero))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, typeof(OrderUnassignHero), order.HeroGUID);
			return false;
		}
		if (hero.Role == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero is not assigned.", this.empire, typeof(OrderUnassignHero));
			return false;
		}
		FailureInfo failureInfo;
		if (!order.Force && !hero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero cannot be unassigned ({2})", new object[]
			{
				this.empire,
				typeof(OrderUnassignHero),
				(failureInfo != null) ? failureInfo.ToString() : string.Empty
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Clearing the role is the whole unassignment; no cost or event is applied here.
	/// </summary>
	private IEnumerator UnassignHeroProcessor(OrderUnassignHero order)
	{
		Game.AssertNotNull(order);
		order.Log();
		Hero hero;
		if (!this.gameEntityRepositoryService.TryGetValue<Hero>(order.HeroGUID, out hero))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				typeof(OrderUnassignHero),
				order.HeroGUID
			});
			yield break;
		}
		hero.SetRole(null);
		yield break;
	}

	/// <summary>
	/// The level is a zero-based index into SkillLevels, so it must be below that array's length.
	/// Unless the order is free, the cost is checked against skill points or specialization points,
	/// chosen by SpendSpecializationPoints. Example: cost 3 with 2 skill points available and the
	/// flag off is rejected.
	/// </summary>
	private bool UnlockHeroSkillPreprocessor(OrderUnlockHeroSkill order)
	{
		Hero hero;
		if (!this.gameEntityRepositoryService.TryGetValue<Hero>(order.HeroGUID, out hero))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, typeof(OrderUnlockHeroSkill), order.HeroGUID);
			return false;
		}
		if (StaticString.IsNullOrEmpty(order.HeroSkillDefinitionName))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid HeroSkillDefinitionName.", this.empire, typeof(OrderUnlockHeroSkill));
			return false;
		}
		IDatabase<HeroSkillDefinition> database = Databases.GetDatabase<HeroSkillDefinition>(false);
		HeroSkillDefinition heroSkillDefinition;
		if (!database.TryGetValue(order.HeroSkillDefinitionName, out heroSkillDefinition))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HeroSkillDefinition '{2}'", new object[]
			{
				this.empire,
				typeof(OrderUnlockHeroSkill),
				order.HeroSkillDefinitionName
			});
			return false;
		}
		if (order.Level >= heroSkillDefinition.SkillLevels.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The skill '{2}' cannot reach level '{3}'.", new object[]
			{
				this.empire,
				typeof(OrderUnlockHeroSkill),
				order.HeroSkillDefinitionName,
				order.Level
			});
			return false;
		}
		if (!order.IsFree)
		{
			int skillUnlockCost = hero.GetSkillUnlockCost(heroSkillDefinition, order.Level);
			if ((hero.AvailableSkillPoints < skillUnlockCost && !order.SpendSpecializationPoints) || (hero.AvailableSpecializationPoints < skillUnlockCost && order.SpendSpecializationPoints))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford hero skill", new object[]
				{
					this.empire,
					typeof(OrderUnlockHeroSkill),
					order.HeroSkillDefinitionName
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Repeats the definition and level checks but not the affordability check. Hero.UnlockSkill
	/// receives the free and specialization flags and does the spending.
	/// </summary>
	private IEnumerator UnlockHeroSkillProcessor(OrderUnlockHeroSkill order)
	{
		Hero hero;
		if (!this.gameEntityRepositoryService.TryGetValue<Hero>(order.HeroGUID, out hero))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				typeof(OrderUnlockHeroSkill),
				order.HeroGUID
			});
			yield break;
		}
		IDatabase<HeroSkillDefinition> database = Databases.GetDatabase<HeroSkillDefinition>(false);
		HeroSkillDefinition heroSkillDefinition;
		if (!database.TryGetValue(order.HeroSkillDefinitionName, out heroSkillDefinition))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HeroSkillDefinition '{2}'", new object[]
			{
				this.empire,
				typeof(OrderUnlockHeroSkill),
				order.HeroSkillDefinitionName
			});
			yield break;
		}
		if (order.Level >= heroSkillDefinition.SkillLevels.Length)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: The skill '{2}' cannot reach level '{3}'.", new object[]
			{
				this.empire,
				typeof(OrderUnlockHeroSkill),
				order.HeroSkillDefinitionName,
				order.Level
			});
			yield break;
		}
		hero.UnlockSkill(heroSkillDefinition, order.Level, order.IsFree, order.SpendSpecializationPoints);
		yield break;
	}

	/// <summary>
	/// The threshold is recomputed before listeners run, so they see the value for the new hero
	/// count.
	/// </summary>
	private void OnActiveHeroesCollectionChange(CollectionChangeAction action, Hero element)
	{
		this.RefreshGaugePointsToUnlock();
		if (this.ActiveHeroesCollectionChange != null)
		{
			this.ActiveHeroesCollectionChange(this, new CollectionChangeEventArgs(action, element));
		}
	}

	/// <summary>
	/// Evaluates the threshold formula with Empire and HeroCount, where HeroCount is active heroes
	/// plus pending choices. The result is rounded up: 150.2 becomes 151. If execution throws, the
	/// exception is logged and the previous threshold is kept.
	/// </summary>
	private void RefreshGaugePointsToUnlock()
	{
		if (heroUnlockThresholdFormulaTokens == null)
		{
			// The formula falls back to the constant "200" when the registry has no entry.
			string heroUnlockPointsExpression = Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfEducation/HeroUnlockThresholdFormula", "200");

			try
			{
				heroUnlockThresholdFormulaTokens = Interpreter.TokenizeToReversePolishNotation(heroUnlockPointsExpression);
			}
			catch (Exception)
			{
				throw;
			}
		}

		lock (interpreterContext)
		{
			interpreterContext.Clear();
			interpreterContext.Register("Empire", this.empire.SimulationObject);
			interpreterContext.Register("HeroCount", activeHeroes.Count + PendingHeroChoices.Count);

			try
			{
				this.HeroUnlockThreshold = (int)Math.Ceiling((float)Interpreter.Execute(heroUnlockThresholdFormulaTokens, interpreterContext));
			}
			catch (Exception e)
			{
				Game.LogException(e);
			}
		}

		if (this.HeroUnlockThreshold <= 0)
		{
			Game.LogError("{0}'s HeroUnlockThreshold is invalid: {1}", this.empire, this.HeroUnlockThreshold);
		}
	}

	/// <summary>
	/// Only major empires have the event service, so other empires send nothing. Each starting hero
	/// is announced with the flag set to true.
	/// </summary>
	private IEnumerator GameClientState_Introduction_NotifyStartingHeroesEvents(string context, string name)
	{
		if (this.eventService == null)
		{
			yield break;
		}

		for (int i = 0; i < this.ActiveHeroes.Count; i++)
		{
			this.eventService.Notify(new EventHeroRecruited(this.empire, this.ActiveHeroes[i], true));
		}

		yield break;
	}

	/// <summary>
	/// Posts one recruit order per pending choice using SelectedHero. The choices stay in the list
	/// until each order's CreateHero removes them. A choice that was never prepared still has
	/// SelectedIndex 0 and recruits its first offered hero.
	/// </summary>
	private IEnumerator GameServerState_Turn_End_RecruitHeroes(string context, string name)
	{
		if (this.PendingHeroChoices.Count > 0)
		{
			for (int i = 0; i < this.PendingHeroChoices.Count; i++)
			{
				OrderRecruitHero order = new OrderRecruitHero(this.empire.Index, this.PendingHeroChoices[i].SelectedHero, this.PendingHeroChoices[i].GaugeIndex);
				this.empire.PlayerControllers.Server.PostOrder(order);
			}
		}

		yield break;
	}
	
	/// <summary>
	/// Every hero computes its per-turn properties before one empire refresh picks them all up.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeHeroesProperties(string context, string name)
	{
		for (int i = 0; i < this.activeHeroes.Count; i++)
		{
			this.activeHeroes[i].ComputePerTurnProperties();
		}

		this.empire.Refresh(false);

		yield break;
	}

	/// <summary>
	/// Gauges on hold collect nothing, and nothing is collected while recruitment is not unlocked
	/// or is locked.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_PostLateResourceCollection(string context, string name)
	{
		if (!this.HeroRecruitmentUnlocked || this.HeroRecruitmentLocked)
		{
			yield break;
		}

		for (int i = 0; i < this.HeroUnlockGauges.Length; i++)
		{
			HeroUnlockGauge heroUnlockGauge = this.HeroUnlockGauges[i];
			if (heroUnlockGauge.IsOnHold)
			{
				continue;
			}

			for (int j = 0; j < heroUnlockGauge.Classes.Length; j++)
			{
				HeroUnlockClassGauge heroUnlockClassGauge = heroUnlockGauge.Classes[j];
				heroUnlockClassGauge.PostLateResourceCollection();
			}
		}

		yield break;
	}

	/// <summary>
	/// Eliminated empires, and empires whose recruitment is not unlocked or is locked, are skipped.
	/// Each gauge not on hold whose points reach the threshold is queued with the ratio
	/// points/threshold: 250 points against a threshold of 200 passes 1.25.
	/// </summary>
	private IEnumerator GameServerState_Turn_Ended_ComputeHeroUnlock(string context, string name)
	{
		if (this.empire.HasBeenEliminated)
		{
			yield break;
		}

		if (!this.HeroRecruitmentUnlocked || this.HeroRecruitmentLocked)
		{
			yield break;
		}

		for (int i = 0; i < this.HeroUnlockGauges.Length; i++)
		{
			var gauge = this.HeroUnlockGauges[i];
			if (gauge.IsOnHold)
			{
				continue;
			}

			float gaugePoints = gauge.GetPoints();
			if (gaugePoints >= this.HeroUnlockThreshold)
			{
				this.Academy.QueueEmpireForHeroUnlock(this.empire, gauge.Index, gauge.GetPoints() / this.HeroUnlockThreshold);
			}
		}
		yield break;
	}
#region Events
	/// <summary>
	/// For each score provider whose variable name matches a known class gauge, its formula is run
	/// with only Empire registered. Non-zero results are credited to that class gauge under the
	/// provider list's name. The shared context is cleared and refilled for each provider under the
	/// lock.
	/// </summary>
	private void ComputeScoreProviderEvent(IScoreProviderEvent scoreProviderEvent)
	{
		ScoreProviderListDefinition scoreProviderListDefinition = ScoreProviderEvent.GetScoreProviderListDefinition(scoreProviderEvent);
		if (scoreProviderListDefinition != null && scoreProviderListDefinition.ScoreProviders != null && scoreProviderListDefinition.ScoreProviders.Length > 0)
		{
			for (int i = 0; i < scoreProviderListDefinition.ScoreProviders.Length; i++)
			{
				ScoreProviderListDefinition.ScoreProvider scoreProvider = scoreProviderListDefinition.ScoreProviders[i];
				if (this.gaugesClassesByClassName.ContainsKey(scoreProvider.VariableName))
				{
					HeroUnlockClassGauge heroUnlockClassGauge = this.gaugesClassesByClassName[scoreProvider.VariableName];
					object[] tokens = scoreProvider.Tokens;
					lock (interpreterContext)
					{
						interpreterContext.Clear();
						interpreterContext.Register("Empire", this.empire.SimulationObject);
						float eventPoints = 0f;

						try
						{
							eventPoints = (float)Interpreter.Execute(tokens, interpreterContext);
						}
						catch (Exception)
						{
							throw;
						}

						if (eventPoints != 0f)
						{
							heroUnlockClassGauge.AddEventPoints(scoreProviderListDefinition.Name, eventPoints);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returning false blocks the end of turn. This applies only to the active player's own empire
	/// when the end is not forced, so other empires and forced ends always pass.
	/// </summary>
	private bool EndTurnValidator(bool force)
	{
		bool hasAnyHeroBeenLeftUnassigned = false;

		if (this.playerControllerRepositoryService.ActivePlayerController.Empire == this.Empire && force == false)
		{
			for (int i = 0; i < this.activeHeroes.Count; i++)
			{
				Hero hero = this.activeHeroes[i];
				// Heroes that are already assigned, or cannot be assigned now, never block.
				if (hero.IsAssigned || hero.CanBeAssigned() == false)
				{
					continue;
				}

				DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
				// Unassigned heroes are ignored while the empire has no home system node.
				if (departmentOfTheInterior == null || departmentOfTheInterior.HomeSystemNode == null)
				{
					continue;
				}

				// An idle hero blocks when its turns since last assignment are a multiple of 5,
				// such as 0, 5 or 10 but not 3, so the reminder repeats every five turns.
				if (hero.TurnSinceLastAssigned % 5 == 0)
				{
					if (this.eventService != null)
					{
						this.eventService.Notify(new EventHeroLeftUnassigned(this.Empire, hero));
					}

					hasAnyHeroBeenLeftUnassigned = true;
				}
			}
		}

		return hasAnyHeroBeenLeftUnassigned == false;
	}

	/// <summary>
	/// Only score-provider events for this empire count, and only while recruitment is unlocked and
	/// not locked.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		IScoreProviderEvent scoreProviderEvent = e.RaisedEvent as IScoreProviderEvent;
		if (scoreProviderEvent != null && scoreProviderEvent.Empire.Index == this.Empire.Index)
		{
			if (!this.HeroRecruitmentUnlocked || this.HeroRecruitmentLocked)
			{
				return;
			}
			this.ComputeScoreProviderEvent(scoreProviderEvent);
		}
	}
#endregion

	
	/// <summary>
	/// One offer of hero definitions from a single gauge, plus the player's pick. SelectedIndex
	/// starts at 0 unless set by a prepare order or by deserialization.
	/// </summary>
	public class HeroChoice : ISerializable
	{
		public HeroChoice(StaticString[] heroDefinitions, int gaugeIndex)
		{
			this.HeroDefinitionReferences = heroDefinitions;
			this.GaugeIndex = gaugeIndex;
		}

		protected HeroChoice()
		{ }

		/// <summary>
		/// Asserts that SelectedIndex lies within the offered references before indexing into them.
		/// </summary>
		public StaticString SelectedHero
		{
			get
			{
				Game.Assert(this.SelectedIndex >= 0 && this.SelectedIndex < HeroDefinitionReferences.Length, "Invalid selected hero");
				return HeroDefinitionReferences[this.SelectedIndex];
			}
		}

		public int GaugeIndex
		{
			get;
			private set;
		}

		public StaticString[] HeroDefinitionReferences { 
			get; 
			private set; 
		}

		public int SelectedIndex { 
			get; 
			set; 
		}

		/// <summary>
		/// Both properties return false unconditionally.
		/// </summary>
		public bool IsBeingProcessed
		{
			get { return false; }
		}

		public bool HasBeenProcessed
		{
			get { return false; }
		}

		#region ISerializable Members

		/// <summary>
		/// The gauge index and selected index are stored as attributes; the offered definitions are
		/// stored as elements.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.GaugeIndex = serializer.SerializeAttribute<int>("GaugeIndex", this.GaugeIndex);
			this.SelectedIndex = serializer.SerializeAttribute<int>("SelectedIndex", this.SelectedIndex);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			this.HeroDefinitionReferences = serializer.SerializeElement<StaticString>("HeroChoice", this.HeroDefinitionReferences);
		}

		#endregion

	}
}
