/*
 * Builds the encounter-side copy of a ship and loads the XML formation data used to place ships.
 * An EncounterShip wraps a Ship and creates one EncounterShipSection per ship section. Each
 * section in turn creates one EncounterModule per module, using the weapon or squadron subclass
 * according to the module's category. Each new entity gets a fresh GUID from the repository, is
 * registered and is added as a child before a single Refresh. ApplySimulationChanges handles
 * children before their parent, and Dispose cascades down the same tree. The formation classes
 * describe patterns of positioned slots, descriptor-based sorting of simulation objects, and
 * substitution patterns chosen by slot name and ship size.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

using UnityEngine;



/// <summary>
/// Encounter counterpart of one Module. It records the ship, flotilla and group encounter GUIDs of
/// its owning section, and caches the module, slot and definition data it needs during the
/// encounter.
/// </summary>
public class EncounterModule : EncounterEntity_Module
{
	public EncounterModule(GameEntityGUID encounterEntityGUID, Module module, EncounterShipSection section) : base(encounterEntityGUID, section)
	{
		// A null module is rejected before any state is set, so a constructed instance always has
		// a Module.
		if (module == null)
		{
			throw new System.ArgumentNullException("module");
		}

		this.Module = module;

		this.ModuleEncounterGUID = encounterEntityGUID;
		this.ShipEncounterGUID = section.ShipEncounterGUID;
		this.FlotillaEncounterGUID = section.FlotillaEncounterGUID;
		this.GroupEncounterGUID = section.GroupEncounterGUID;

		// The definitions are cached here and cleared in Dispose, so after disposal they read as
		// null even if the Module still holds its own.
		this.ModuleDefinition = this.Module.Definition;
		this.SlotDefinition = this.Module.Slot.Definition;

		this.IsSlaveModule = this.Module.IsSlave;

		// This runs after Module is assigned, because the GetSimulationObjectToBuildUpon override
		// below reads Module when the base returns null. The new object reuses the module's
		// simulation object name.
		this.BuildSimulationObject(this.Module.SimulationObject.Name);
	}

	/// <summary>
	/// Empty hook that subclasses may override; the base class does nothing with the damage value.
	/// </summary>
	public virtual void OnDamageApplied(float damageValue)
	{ }

	



	public Module Module { get; private set; }
	public ModuleDefinition ModuleDefinition { get; private set; }
	public SlotDefinition SlotDefinition { get; private set; }
	public bool IsSlaveModule { get; private set; }

	public override EncounterEntityType Type { get { return EncounterEntityType.Module; } }


	/// <summary>
	/// A second call returns at once. The base is disposed first, then the cached references are
	/// dropped. The disposed flag is set only when disposing is true, so a call with false leaves
	/// the flag unset.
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
			this.Module = null;
			this.ModuleDefinition = null;
			this.SlotDefinition = null;

			this.disposed = true;
		}
	}

	/// <summary>
	/// Uses whatever the base provides, and falls back to the wrapped module's own simulation
	/// object when the base returns null.
	/// </summary>
	protected override SimulationObject GetSimulationObjectToBuildUpon()
	{
		return base.GetSimulationObjectToBuildUpon() ?? Module.SimulationObject;
	}
}

/// <summary>
/// Squadron module whose default descriptors also include the descriptors of the first stance from
/// its squadron definition's stance selector.
/// </summary>
public class EncounterModule_Squadron : EncounterModule
{
	public EncounterModule_Squadron(GameEntityGUID encounterEntityGUID, Module module, EncounterShipSection section) : base(encounterEntityGUID, module, section)
	{ }

	public SquadronStanceDefinition StanceDefinition { get; private set; }

	protected override void AddDefaultDescriptor(bool add = true)
	{
		base.AddDefaultDescriptor(add);

		// The type test guards both casts. A non-squadron definition, or one without a stance
		// selector, leaves StanceDefinition unchanged, which is null on a first call.
		if (this.ModuleDefinition is SquadronModuleDefinition && (this.ModuleDefinition as SquadronModuleDefinition).StanceSelectorDefinition != null)
		{
			this.StanceDefinition = (this.ModuleDefinition as SquadronModuleDefinition).StanceSelectorDefinition.GetFirstStance();
		}

		// Without a stance, the error is logged and the method returns before Refresh, so no
		// stance descriptors are added.
		if (this.StanceDefinition == null)
		{
			Encounter.LogError("No valid stance for squadron");
			return;
		}

		// Each stance descriptor is added in array order. A single Refresh(false) follows once all
		// of them are in place.
		for (int index = 0; index < this.StanceDefinition.Descriptors.Length; index++)
		{
			this.AddDescriptor(StanceDefinition.Descriptors[index], true);
		}
		this.Refresh(false);
	}
}

/// <summary>
/// Weapon module that keeps two time series, effective damage and effective accuracy, for encounter
/// statistics.
/// </summary>
public class EncounterModule_Weapon : EncounterModule, IEncounterStatisticsRecorder
{
	/// <summary>
	/// These names are the keys that GetPropertyRecords matches against
	/// PropertyRecords[i].PropertyName.
	/// </summary>
	public static readonly StaticString StatisticsRecorderEffectiveAccuracyPropertyName = new StaticString("EffectiveAccuracy");
	public static readonly StaticString StatisticsRecorderEffectiveDamagePropertyName = new StaticString("EffectiveDamage");

	private EncounterPropertyRecords effectiveDamageRecords;
	private EncounterPropertyRecords effectiveAccuracyRecords;

	public EncounterModule_Weapon(GameEntityGUID encounterEntityGUID, Module module, EncounterShipSection section) : base(encounterEntityGUID, module, section)
	{
		// The records are created in the constructor, so both record fields and PropertyRecords
		// are non-null before UpdateRecording can be called.
		this.BuildPropertyRecords();
	}

	public bool AutonomouslyUpdated
	{
		get { return true; }
	}

	public List<EncounterPropertyRecords> PropertyRecords { get; private set; }

	/// <summary>
	/// Linear search by name that returns the first match. It returns null when nothing matches or
	/// when PropertyRecords is null.
	/// </summary>
	public EncounterPropertyRecords GetPropertyRecords(StaticString propertyName)
	{
		if (this.PropertyRecords == null)
		{
			return null;
		}

		for (int index = 0; index < this.PropertyRecords.Count; index++)
		{
			if (this.PropertyRecords[index].PropertyName == propertyName)
			{
				return this.PropertyRecords[index];
			}
		}

		return null;
	}

	/// <summary>
	/// Appends one sample to each series at the given time. The damage series gets the current
	/// DamageApplied property value as is. Accuracy is TotalHit divided by TotalShot; for example,
	/// 12 hits out of 16 shots records 0.75.
	/// </summary>
	public void UpdateRecording(double time)
	{
		this.effectiveDamageRecords.RecordValue(time, this.GetPropertyValue(SimulationProperties.EncounterModule_Weapon.DamageApplied));
		float effectiveAccuracy = 0f;
		float totalShot = this.GetPropertyValue(SimulationProperties.EncounterModule_Weapon.TotalShot);
		// With no shots fired, 0 is recorded instead of dividing, which for 0/0 would produce NaN.
		if (totalShot != 0f)
		{
			effectiveAccuracy = this.GetPropertyValue(SimulationProperties.EncounterModule_Weapon.TotalHit) / totalShot;
		}
		this.effectiveAccuracyRecords.RecordValue(time, effectiveAccuracy);
	}

	private void BuildPropertyRecords()
	{
		// Accuracy records are added first and damage records second; GetPropertyRecords returns
		// the first entry whose name matches.
		this.PropertyRecords = new List<EncounterPropertyRecords>();

		this.effectiveAccuracyRecords = new EncounterPropertyRecords(EncounterModule_Weapon.StatisticsRecorderEffectiveAccuracyPropertyName);
		this.effectiveDamageRecords = new EncounterPropertyRecords(EncounterModule_Weapon.StatisticsRecorderEffectiveDamagePropertyName);

		this.PropertyRecords.Add(this.effectiveAccuracyRecords);
		this.PropertyRecords.Add(this.effectiveDamageRecords);
	}
}

/// <summary>
/// Encounter counterpart of a Ship. It copies the setup data once, owns the section tree built by
/// BuildEncounterShipSections, keeps the ship's medals, and holds a usage count on its ShipDesign
/// for as long as it is alive.
/// </summary>
public class EncounterShip : EncounterEntity_Ship, IEncounterShipRequestedData, IEncounterStatisticsRecorder, IMedalHolder
{
	#region Static values
	/// <summary>
	/// Descriptor type names read from the ship's simulation object to derive ShipSize and
	/// RoleName.
	/// </summary>
	private static StaticString shipSizeDescriptorType = new StaticString("ShipSize");
	private static StaticString defaultSimulationClass = new StaticString("ClassShipEncounter");
	private static StaticString shipRoleDescriptorType = new StaticString("ShipRole");

	/// <summary>
	/// Maps a ship size descriptor name to its encounter-specific descriptor name. A size missing
	/// from this table adds nothing in AddDefaultDescriptor.
	/// </summary>
	private static Dictionary<StaticString, StaticString> shipSizeEncounterDescriptors = new Dictionary<StaticString, StaticString>()
	{
		{ new StaticString("ShipSizeSmall"),	new StaticString("EncounterShipSizeSmall")		},
		{ new StaticString("ShipSizeMedium"),	new StaticString("EncounterShipSizeMedium")		},
		{ new StaticString("ShipSizeLarge"),	new StaticString("EncounterShipSizeLarge")		},
		{ new StaticString("ShipSizeMothership"),	new StaticString("EncounterShipSizeMothership")		},
	};
	#endregion


	#region Constructors
	/// <summary>
	/// Only shipSetup.Ship is null-checked. All other setup values are copied as they are, and
	/// Empire, RoleName and ShipSize are read from the Ship itself.
	/// </summary>
	public EncounterShip(GameEntityGUID encounterEntityGUID, IEncounterShipRequestedData shipSetup, IEncounterEntity parent, GameEntityGUID flotillaGUID, GameEntityGUID groupGUID) : base(encounterEntityGUID, parent)
	{
		if (shipSetup.Ship == null)
		{
			throw new System.ArgumentNullException("ship");
		}

		this.ShipGUID = shipSetup.ShipGUID;
		this.Ship = shipSetup.Ship;
		this.Empire = this.Ship.Empire;
		this.ShipDesign = shipSetup.ShipDesign;
		this.CamouflagedShipDesignGUID = shipSetup.CamouflagedShipDesignGUID;
		this.GarrisonGUID = shipSetup.GarrisonGUID;
		this.InvolvedInEncounter = shipSetup.InvolvedInEncounter;
		this.ActiveInEncounter = shipSetup.ActiveInEncounter;
		this.Locked = shipSetup.Locked;
		this.Reinforcement = shipSetup.Reinforcement;
		this.IsCamouflaged = shipSetup.IsCamouflaged;
		this.Ranking = shipSetup.Ranking;
		this.IndexInGarrison = shipSetup.IndexInGarrison;
		this.InitialLevelDescriptorName = shipSetup.LevelName;
		// Holds the name of the ship's descriptor of type ShipRole; it is read once here and never
		// refreshed.
		this.RoleName = this.Ship.GetDescriptorNameFromType(shipRoleDescriptorType);
		this.ShipEncounterGUID = encounterEntityGUID;
		this.FlotillaEncounterGUID = flotillaGUID;
		this.GroupEncounterGUID = groupGUID;

		this.ShipSize = this.Ship.GetDescriptorNameFromType(shipSizeDescriptorType);

		this.Medals = new List<Medal>();

		// This runs after Ship is assigned, because the GetSimulationObjectToBuildUpon override
		// reads Ship when the base returns null.
		this.BuildSimulationObject(this.Ship.SimulationObject.Name);

		// This increment is balanced by the decrement in Dispose, so the design's count reflects
		// the encounter ships still alive.
		this.ShipDesign.UsageCount++;
	}
#endregion

	#region Properties
	public GameEntityGUID ShipGUID { get; private set; }
	public Ship Ship { get; private set; }
	public Empire Empire { get; private set; }
	public ShipDesign ShipDesign { get; private set; }
	public GameEntityGUID CamouflagedShipDesignGUID { get; private set; }
	public GameEntityGUID GarrisonGUID { get; private set; }
	public bool InvolvedInEncounter { get; private set; }
	public bool ActiveInEncounter { get; private set; }
	public bool Locked { get; private set; }
	public bool IsCamouflaged { get; private set; }
	public bool Reinforcement { get; private set; }
	public int Ranking { get; set; }
	public int IndexInGarrison { get; private set; }

	public StaticString InitialLevelDescriptorName { get; private set; }
	/// <summary>
	/// Returns the ship's live level descriptor while the Ship exists and is not disposed.
	/// Otherwise it falls back to the level name captured from the setup, which is what applies
	/// after this object's Dispose clears Ship.
	/// </summary>
	public StaticString LevelName
	{ 
		get
		{
			if (this.Ship != null && !this.Ship.Disposed)
			{
				return this.Ship.GetDescriptorNameFromType(global::Ship.ShipLevelDescriptorType);
			}
			return this.InitialLevelDescriptorName;
		}
	}
	
	public bool AutonomouslyUpdated
	{
		get { return true; }
	}

	/// <summary>
	/// Only this class can set this property, and nothing in it does, so it stays null and
	/// GetPropertyRecords returns null.
	/// </summary>
	public List<EncounterPropertyRecords> PropertyRecords { get; private set; }

	public EncounterPropertyRecords GetPropertyRecords(StaticString propertyName)
	{
		if (this.PropertyRecords == null)
		{
			return null;
		}

		for (int index = 0; index < this.PropertyRecords.Count; index++)
		{
			if (this.PropertyRecords[index].PropertyName == propertyName)
			{
				return this.PropertyRecords[index];
			}
		}

		return null;
	}

	public void UpdateRecording(double time)
	{ }

	private void BuildPropertyRecords()
	{
	}

	public StaticString ShipSize { get; private set; }
	/// <summary>
	/// Null until BuildEncounterShipSections runs; afterwards it has one entry per Ship section, in
	/// the same order.
	/// </summary>
	public EncounterShipSection[] Sections { get; private set; }
	public Vector3 FormationPosition { get; set; }
	public int OrderOfAppearance { get; set; }
	public int ModuleOrderOfAppearanceOffset { get; set; }

	/// <summary>
	/// Medals in the order they were added. AddMedal keeps the definition names unique.
	/// </summary>
	public List<Medal> Medals { get; private set; }

	public StaticString RoleName { get; private set; }
	#endregion

	#region Overridden properties
	public override EncounterEntityType Type { get { return EncounterEntityType.Ship; } }
	public override EncounterEntityType SubEntityType { get { return EncounterEntityType.ShipSection; } }
	/// <summary>
	/// Exposes the Sections array directly, so it is null before the sections are built and after
	/// disposal.
	/// </summary>
	public override IEnumerable<IEncounterEntity> SubEntities { get { return this.Sections; } }
	public override StaticString SimulationObjectDefaultDescriptor { get { return defaultSimulationClass; } }
	#endregion

	#region IMedalHolder implementation
	/// <summary>
	/// Passes on only the most recently added medal. An empty list passes nothing.
	/// </summary>
	public void ApplyMedals(IMedalHolder medalHolder)
	{
		// Apply latest registered medal to the medal holder
		if (this.Medals.Count > 0)
		{
			medalHolder.AddMedal(this.Medals[this.Medals.Count - 1].Definition);
		}
	}
	#endregion


	#region Public functions
	/// <summary>
	/// For each ship section, in order, this creates the encounter section with a fresh GUID and
	/// registers it. The section then builds and registers its own modules before it is added as a
	/// child. This gives the registration order section, its modules, next section. A single
	/// Refresh(false) runs once the whole tree exists.
	/// </summary>
	public void BuildEncounterShipSections(IEncounterEntityRepository encounterEntityRepository)
	{
		this.Sections = new EncounterShipSection[this.Ship.Sections.Length];
		for (int i = 0; i < this.Ship.Sections.Length; i++)
		{
			this.Sections[i] = new EncounterShipSection((GameEntityGUID)encounterEntityRepository.GenerateEncounterEntityGUID(), this.Ship.Sections[i], this);
			encounterEntityRepository.Register(this.Sections[i]);
			this.Sections[i].BuildEncounterModules(encounterEntityRepository);
			this.AddChild(this.Sections[i]);
		}
		this.Refresh(false);
	}

	/// <summary>
	/// Each section first applies its changes to its own ShipSection, which in turn handles its
	/// modules. Only then does the ship apply its own changes to the target. Sections must already
	/// be built, because the loop reads Sections.Length.
	/// </summary>
	public override void ApplySimulationChanges(SimulationObjectWrapper target)
	{
		for (int s = 0; s < this.Sections.Length; s++)
		{
			this.Sections[s].ApplySimulationChanges(this.Sections[s].Section);
		}

		base.ApplySimulationChanges(target);
	}

	/// <summary>
	/// Returns true only when a medal was actually added. A null definition returns false, and so
	/// does a definition whose name matches an existing medal. For example, adding a definition
	/// with the same name twice leaves one medal and returns false the second time.
	/// </summary>
	public bool AddMedal(MedalDefinition medalDefinition)
	{
		if (medalDefinition == null)
		{
			return false;
		}

		// Do not insert the same medal twice
		for (int m = 0; m < this.Medals.Count; m++)
		{
			if (this.Medals[m].Definition.Name == medalDefinition.Name)
			{
				return false;
			}
		}
		Medal medal = new Medal(medalDefinition);
		this.Medals.Add(medal);

		return true;
	}
	#endregion

	#region Dispose pattern
	/// <summary>
	/// Disposes the base first, then releases the design usage count and disposes each section,
	/// which in turn disposes its modules. After this, LevelName falls back to the initial level
	/// name.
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
			this.Ship = null;

			// The null check makes the decrement happen at most once, because the design is
			// cleared right after it.
			if (this.ShipDesign != null)
			{
				this.ShipDesign.UsageCount--;
				this.ShipDesign = null;
			}

			this.ShipSize = null;

			if (this.Sections != null)
			{
				for (int index = 0; index < this.Sections.Length; index++)
				{
					this.Sections[index].Dispose();
					this.Sections[index] = null;
				}
				this.Sections = null;
			}

			this.disposed = true;
		}
	}
	#endregion
	
	/// <summary>
	/// After the base descriptors, the ship's size is mapped to its encounter descriptor and that
	/// descriptor is added or removed according to add. For example, ShipSizeLarge maps to
	/// EncounterShipSizeLarge, which is then looked up in the descriptor database. An unmapped size
	/// or a name missing from the database changes nothing.
	/// </summary>
	protected override void AddDefaultDescriptor(bool add = true)
	{
		base.AddDefaultDescriptor(add);

		Cyrotor.StaticString encounterShipSizeDescriptorName;
		if (EncounterShip.shipSizeEncounterDescriptors.TryGetValue(this.ShipSize, out encounterShipSizeDescriptorName))
		{
			Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> simulationDescriptors = Databases.GetDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(false);
			Encounter.AssertNotNull(simulationDescriptors);

			Cyrotor.Unity.Simulation.SimulationDescriptor encounterShipSizeDescriptor;
			if (simulationDescriptors.TryGetValue(encounterShipSizeDescriptorName, out encounterShipSizeDescriptor))
			{
				if (add)
				{
					// The second argument is false here, unlike the squadron stance descriptors,
					// which are added with true.
					this.AddDescriptor(encounterShipSizeDescriptor, false);
				}
				else
				{
					this.RemoveDescriptor(encounterShipSizeDescriptor);
				}
			}
		}
	}

	/// <summary>
	/// Uses whatever the base provides, and falls back to the wrapped ship's own simulation object.
	/// </summary>
	protected override SimulationObject GetSimulationObjectToBuildUpon()
	{
		return base.GetSimulationObjectToBuildUpon() ?? Ship.SimulationObject;
	}

}

/// <summary>
/// Encounter counterpart of one ShipSection. It takes its group, flotilla and ship encounter GUIDs
/// from the owning EncounterShip and owns one EncounterModule per section module.
/// </summary>
public class EncounterShipSection : EncounterEntity_Ship
{
	#region Static variables
	/// <summary>
	/// Core sections get the core class descriptor in AddDefaultDescriptor, on top of the section
	/// class that SimulationObjectDefaultDescriptor returns for every section with a definition.
	/// </summary>
	private static StaticString coreSectionDefaultSimulationClass = new StaticString("ClassSectionCoreEncounter");
	private static StaticString sectionDefaultSimulationClass = new StaticString("ClassSectionEncounter");
	#endregion


	#region Constructors
	public EncounterShipSection(GameEntityGUID encounterEntityGUID, ShipSection section, EncounterShip ship) : base(encounterEntityGUID, ship)
	{
		if (section == null)
		{
			throw new System.ArgumentNullException("section");
		}

		this.Section = section;

		this.GroupEncounterGUID = ship.GroupEncounterGUID;
		this.FlotillaEncounterGUID = ship.FlotillaEncounterGUID;
		// The ship's own EncounterEntityGUID is used as ShipEncounterGUID, and the group and
		// flotilla GUIDs are copied from the ship. Modules later copy all three from this section.
		this.ShipEncounterGUID = ship.EncounterEntityGUID;

		this.SectionDefinition = section.Definition;

		this.BuildSimulationObject(this.Section.SimulationObject.Name);
	}
	#endregion


	#region Properties
	public ShipSection Section { get; private set; }
	public SectionDefinition SectionDefinition { get; private set; }
	/// <summary>
	/// Null until BuildEncounterModules runs; afterwards it has one entry per section module, in
	/// the same order.
	/// </summary>
	public EncounterModule[] Modules { get; private set; }
	#endregion

	#region Overridden properties
	public override EncounterEntityType Type { get { return EncounterEntityType.ShipSection; } }
	public override EncounterEntityType SubEntityType { get { return EncounterEntityType.Module; } }
	/// <summary>
	/// Returns null when the Section or its Definition is missing, so no default class descriptor
	/// is supplied in that case.
	/// </summary>
	public override StaticString SimulationObjectDefaultDescriptor
	{
		get
		{
			// The normal encounter Simulation Descriptor is used to build the simulation object
			if (this.Section != null && this.Section.Definition != null)
			{
				return EncounterShipSection.sectionDefaultSimulationClass;
			}
			return null;
		}
	}
	public override IEnumerable<IEncounterEntity> SubEntities { get { return this.Modules; } }
	#endregion


	#region Public functions
	/// <summary>
	/// Builds, registers and parents one module per section module, in order. A single
	/// Refresh(false) follows the loop.
	/// </summary>
	public void BuildEncounterModules(IEncounterEntityRepository encounterEntityRepository)
	{
		this.Modules = new EncounterModule[this.Section.Modules.Count];
		for (int m = 0; m < this.Section.Modules.Count; m++)
		{
			this.Modules[m] = this.BuildEncounterModule((GameEntityGUID)encounterEntityRepository.GenerateEncounterEntityGUID(), this.Section.Modules[m]);
			encounterEntityRepository.Register(this.Modules[m]);
			this.AddChild(this.Modules[m]);
		}
		this.Refresh(false);
	}

	/// <summary>
	/// Each module applies its changes to its own Module before the section applies its own changes
	/// to the target. Modules must already be built.
	/// </summary>
	public override void ApplySimulationChanges(SimulationObjectWrapper target)
	{
		for (int m = 0; m < this.Modules.Length; m++)
		{
			this.Modules[m].ApplySimulationChanges(this.Modules[m].Module);
		}

		base.ApplySimulationChanges(target);
	}
	#endregion

	/// <summary>
	/// Only core sections get the extra descriptor, and only if it exists in the descriptor
	/// database. The add argument decides whether it is added or removed.
	/// </summary>
	protected override void AddDefaultDescriptor(bool add = true)
	{
		base.AddDefaultDescriptor(add);

		if (this.Section != null && this.Section.Definition != null && this.Section.Definition.IsCoreSection)
		{
			Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> simulationDescriptors = Databases.GetDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(false);
			Encounter.AssertNotNull(simulationDescriptors);

			Cyrotor.Unity.Simulation.SimulationDescriptor coreSectionDefaultDescriptor;
			if (simulationDescriptors.TryGetValue(EncounterShipSection.coreSectionDefaultSimulationClass, out coreSectionDefaultDescriptor))
			{
				if (add)
				{
					this.AddDescriptor(coreSectionDefaultDescriptor, false);
				}
				else
				{
					this.RemoveDescriptor(coreSectionDefaultDescriptor);
				}
			}
		}
	}

	#region Dispose pattern
	/// <summary>
	/// Disposes the base first, then drops the section references and disposes every module.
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
			this.Section = null;
			this.SectionDefinition = null;
			if (this.Modules != null)
			{
				for (int m = 0; m < this.Modules.Length; m++)
				{
					this.Modules[m].Dispose();
					this.Modules[m] = null;
				}
				this.Modules = null;
			}

			this.disposed = true;
		}
	}
	#endregion

	/// <summary>
	/// Uses whatever the base provides, and falls back to the wrapped section's own simulation
	/// object.
	/// </summary>
	protected override SimulationObject GetSimulationObjectToBuildUpon()
	{
		return base.GetSimulationObjectToBuildUpon() ?? Section.SimulationObject;
	}

	/// <summary>
	/// Picks the subclass from the module category: weapon modules get EncounterModule_Weapon,
	/// squadron modules get EncounterModule_Squadron, and every other category gets the plain
	/// EncounterModule. A null module throws.
	/// </summary>
	private EncounterModule BuildEncounterModule(GameEntityGUID encounterEntityGUID, Module referenceModule)
	{
		if (referenceModule == null)
		{
			throw new Diagnostics.Exception("Trying to build a EncounterModule from a null module");
		}

		if (referenceModule.Category == ModuleCategory.Weapon)
		{
			return new EncounterModule_Weapon(encounterEntityGUID, referenceModule, this);
		}
		else if (referenceModule.Category == ModuleCategory.Squadron)
		{
			return new EncounterModule_Squadron(encounterEntityGUID, referenceModule, this);
		}

		return new EncounterModule(encounterEntityGUID, referenceModule, this);
	}
}





/// <summary>
/// Describes a <see cref="EncounterFormation"/>. The formation defines several <see cref="EncounterFormationPatternDefinition"/> from which the actual <see cref="EncounterFormationPattern"/> will be generated. This also defines how actual <see cref="EncounterFormationSlot"/> will be sorted and inserted in a <see cref="EncounterFormationPattern"/>.
/// </summary>
[XmlRoot("Formation")]
[XmlType("Formation")]
public class EncounterFormationDefinition : DatatableElement
{
	/// <summary>
	/// Set once every sorting criterion has built its score table. It is not serialized, so each
	/// loaded definition starts uninitialized.
	/// </summary>
	[XmlIgnore]
	private bool haveSortingCriteriaBeenInitialized;

	/// <summary>
	/// The constructor is mandatory so the <see cref="IDatabase"/> can build the object when it's loading the XML data.
	/// </summary>
	public EncounterFormationDefinition()
	{ }

	/// <summary>
	/// Gets the name of the pattern that should be used by default to generate a random pattern.
	/// </summary>
	[XmlIgnore]
	public virtual StaticString DefaultPatternName { get; protected set; }

	/// <summary>
	/// Gets the serializable name of the <see cref="DefaultPatternName"/>.
	/// </summary>
	[XmlAttribute("DefaultPatternName")]
	public string XmlSerializableDefaultPatternName { get { return this.DefaultPatternName; } set { this.DefaultPatternName = value; } }

	/// <summary>
	/// Criteria are applied in array order, so an earlier criterion always takes precedence over a
	/// later one.
	/// </summary>
	[XmlElement(Type = typeof(DescriptorSortingCriterion), ElementName = "SortingCriterion")]
	public DescriptorSortingCriterion[] SortingCriteria { get; set; }

	/// <summary>
	/// Gets the definition of the patterns that defines where the <see cref="EncounterFormationSlot"/> should be positioned relative to the origin of the formation.
	/// </summary>
	[XmlElement(Type = typeof(EncounterFormationPatternDefinition), ElementName = "Pattern")]
	public EncounterFormationPatternDefinition[] Patterns { get; set; }

	/// <summary>
	/// Gets the substitution patterns that will be used when several encounter have been setup with the same initial patterns. In this case the next formation patterns must be differents not to overlap the ships.
	/// </summary>
	[XmlElement(Type = typeof(EncounterFormationSlotSubstitutionDefinition), ElementName = "SlotSubstitution")]
	public EncounterFormationSlotSubstitutionDefinition[] SlotSubstitutions { get; set; }

	/// <summary>
	/// Lexicographic comparison that returns the first non-zero result among the criteria. For
	/// example, if the first criterion ties and the second gives -1, the result is -1. Without
	/// criteria, every pair compares as equal. Score tables are built lazily on the first call.
	/// </summary>
	public int CompareSimulationObject(SimulationObject left, SimulationObject right)
	{
		if (this.SortingCriteria == null)
		{
			return 0;
		}

		if (!this.haveSortingCriteriaBeenInitialized)
		{
			this.InitSortingCriteria();
		}

		int comparison = 0;
		for (int index = 0; index < this.SortingCriteria.Length; index++)
		{
			comparison = this.SortingCriteria[index].CompareSimulationObject(left, right);
			if (comparison != 0)
			{
				return comparison;
			}
		}

		return 0;
	}

	/// <summary>
	/// Safe to call repeatedly. If BuildDescriptorSortingScores throws, the flag stays false, so
	/// the next call tries again.
	/// </summary>
	public void InitSortingCriteria()
	{
		if (this.haveSortingCriteriaBeenInitialized)
		{
			return;
		}

		if (this.SortingCriteria == null)
		{
			// A null criteria array still counts as initialized, so later calls return early.
			this.haveSortingCriteriaBeenInitialized = true;
			return;
		}

		for (int index = 0; index < this.SortingCriteria.Length; index++)
		{
			this.SortingCriteria[index].BuildDescriptorSortingScores();
		}

		this.haveSortingCriteriaBeenInitialized = true;
	}

	/// <summary>
	/// Returns the first pattern with the given name. It returns null when there are no patterns or
	/// none matches.
	/// </summary>
	public EncounterFormationPatternDefinition GetPatternDefinitionByName(StaticString patternName)
	{
		if (this.Patterns == null)
		{
			return null;
		}

		for (int index = 0; index < this.Patterns.Length; index++)
		{
			if (this.Patterns[index].Name == patternName)
			{
				return this.Patterns[index];
			}
		}

		return null;
	}

	/// <summary>
	/// Walks the substitutions whose SlotName matches the slot's name and resolves each named
	/// pattern. The first pattern that has at least one slot for the given ship size is returned.
	/// For example, suppose a slot has two substitutions: P1, with only small slots, and P2, with a
	/// medium slot. For a medium ship, P1 is skipped and P2 is returned. A missing pattern name is
	/// also skipped.
	/// </summary>
	public EncounterFormationPatternDefinition GetSubstitutionPatternForSlotDefinition(EncounterFormationSlotDefinition slotDefinition, StaticString shipSize)
	{
		if (this.SlotSubstitutions == null)
		{
			return null;
		}

		for (int index = 0; index < this.SlotSubstitutions.Length; index++)
		{
			if (this.SlotSubstitutions[index].SlotName != slotDefinition.Name)
			{
				continue;
			}

			EncounterFormationPatternDefinition substitutionPattern = this.GetPatternDefinitionByName(this.SlotSubstitutions[index].SubstitutionPatternName);
			if (substitutionPattern == null)
			{
				continue;
			}

			for (int slotIndex = 0; slotIndex < substitutionPattern.Slots.Length; slotIndex++)
			{
				EncounterFormationSlotDefinition substitutionSlot = substitutionPattern.Slots[slotIndex];
				if (substitutionSlot.ShipSize == shipSize)
				{
					return substitutionPattern;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Ranks simulation objects by where their descriptor of DescriptorType appears in the
	/// Descriptors list; a lower index sorts first.
	/// </summary>
	public class DescriptorSortingCriterion
	{
		#region Private variables
		[XmlIgnore]
		private Dictionary<StaticString, int> descriptorSortingScores;

		[XmlIgnore]
		private bool hasBeenInitialized;
		#endregion

		#region Constructor
		public DescriptorSortingCriterion()
		{ }
		#endregion

		#region Public properties
		[XmlIgnore]
		public virtual StaticString DescriptorType { get; protected set; }

		/// <summary>
		/// Converts between string and StaticString in both directions, so the XML attribute reads
		/// and writes DescriptorType.
		/// </summary>
		[XmlAttribute("DescriptorType")]
		public string XmlSerializableDescriptorType { get { return this.DescriptorType; } set { this.DescriptorType = value; } }

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "Descriptor")]
		public SimulationDescriptorReference[] Descriptors { get; set; }
		#endregion

		/// <summary>
		/// Each descriptor's score is its index in the list. A duplicate keeps its first index and
		/// logs a warning; for example, [Small, Large, Small] gives Small 0 and Large 1. A missing
		/// type or list throws, and the criterion then stays uninitialized.
		/// </summary>
		public void BuildDescriptorSortingScores()
		{
			if (this.hasBeenInitialized)
			{
				return;
			}

			if (this.DescriptorType == null)
			{
				throw new Diagnostics.Exception("The formation sorting criterion does not define a descriptor type.");
			}

			if (this.Descriptors == null)
			{
				throw new Diagnostics.Exception("The formation sorting criterion based on descriptor type {0} does not define any values", this.DescriptorType);
			}

			this.descriptorSortingScores = new Dictionary<StaticString, int>(this.Descriptors.Length);
			for (int s = 0; s < this.Descriptors.Length; s++)
			{
				if (!this.descriptorSortingScores.ContainsKey(this.Descriptors[s].Name))
				{
					this.descriptorSortingScores.Add(this.Descriptors[s].Name, s);
				}
				else
				{
					Diagnostics.LogWarning((Diagnostics.Flags)8, "The descriptor {0} has already been added as sorting criterion.", this.Descriptors[s].Name);
				}
			}

			this.hasBeenInitialized = true;
		}

		/// <summary>
		/// BuildDescriptorSortingScores must have run first, because the score table is read
		/// without a null check. The resulting order puts objects lacking the descriptor first,
		/// then listed descriptors by index, then descriptors absent from the list. Two objects in
		/// the same group that have no score compare as equal.
		/// </summary>
		public int CompareSimulationObject(SimulationObject left, SimulationObject right)
		{
			StaticString leftDescriptorName = left.GetDescriptorNameFromType(this.DescriptorType);
			StaticString rightDescriptorName = right.GetDescriptorNameFromType(this.DescriptorType);
			if (leftDescriptorName == null)
			{
				return rightDescriptorName == null ? 0 : -1;
			}

			if (rightDescriptorName == null)
			{
				return 1;
			}

			int leftSortingScore = 0;
			int rightSortingScore = 0;
			bool hasLeftSortingScore = this.descriptorSortingScores.TryGetValue(leftDescriptorName, out leftSortingScore);
			bool hasRightSortingScore = this.descriptorSortingScores.TryGetValue(rightDescriptorName, out rightSortingScore);
			if (!hasLeftSortingScore)
			{
				// Left has no score: it sorts after a right that has a score, and ties with a
				// right that also has none.
				return hasRightSortingScore ? 1 : 0;
			}

			if (!hasRightSortingScore)
			{
				return -1;
			}

			// Both are listed, so the list index decides; for example, score 0 against score 2
			// gives -1.
			return leftSortingScore.CompareTo(rightSortingScore);
		}
	}
}

/// <summary>
/// Contains the definition of one of the potential pattern for one type of <see cref="EncounterFormationDefinition"/>. It defines the positions of all the <see cref="EncounterFormationSlotDefinition"/> associated to this pattern.
/// </summary>
public class EncounterFormationPatternDefinition
{
	/// <summary>
	/// Needed for the <see cref="XmlSerializer"/>
	/// </summary>
	public EncounterFormationPatternDefinition()
	{ }

	/// <summary>
	/// Gets the name of the pattern definition.
	/// </summary>
	[XmlIgnore]
	public StaticString Name { get; protected set; }

	/// <summary>
	/// Gets the serializable name through the <see cref="XmlSerializer"/>
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName { get { return this.Name; } set { this.Name = value; } }

	/// <summary>
	/// Gets the definition of the slots for this pattern.
	/// </summary>
	[XmlElement(Type = typeof(EncounterFormationSlotDefinition), ElementName = "Slot")]
	public EncounterFormationSlotDefinition[] Slots { get; set; }

	/// <summary>
	/// Optional. It stays null when the pattern element has no NextPattern child.
	/// </summary>
	[XmlElement(Type = typeof(EncounterFormationPatternSpawnDefinition), ElementName = "NextPattern")]
	public EncounterFormationPatternSpawnDefinition NextPattern { get; set; }
}

/// <summary>
/// Names a pattern together with a 3D offset and an order-of-appearance offset, as read from a
/// NextPattern element.
/// </summary>
public class EncounterFormationPatternSpawnDefinition
{
	/// <summary>
	/// Needed for the <see cref="XmlSerializer"/>
	/// </summary>
	public EncounterFormationPatternSpawnDefinition()
	{
		// Matches the DefaultValue below, so a missing attribute and the written default agree.
		// XmlSerializer omits the attribute when the value is 0.
		this.OrderOfAppearanceOffset = 0;
	}

	/// <summary>
	/// Gets the name of the pattern definition.
	/// </summary>
	[XmlIgnore]
	public StaticString PatternName { get; protected set; }

	/// <summary>
	/// Gets the serializable name through the <see cref="XmlSerializer"/>
	/// </summary>
	[XmlAttribute("PatternName")]
	public string XmlSerializablePatternName { get { return this.PatternName; } set { this.PatternName = value; } }

	/// <summary>
	/// Gets the position of the slot in the formation expressed relatively to the origin of the formation in a three dimentional space.
	/// </summary>
	[XmlIgnore]
	public Vector3 Offset { get { return new Vector3(this.OffsetX, this.OffsetY, this.OffsetZ); } }

	/// <summary>
	/// Gets the X component of the position of the slot.
	/// </summary>
	[XmlAttribute("X")]
	public float OffsetX { get; set; }

	/// <summary>
	/// Gets the Y component of the position of the slot.
	/// </summary>
	[XmlAttribute("Y")]
	public float OffsetY { get; set; }

	/// <summary>
	/// Gets the Z component of the position of the slot.
	/// </summary>
	[XmlAttribute("Z")]
	public float OffsetZ { get; set; }

	/// <summary>
	/// When absent from the XML, the constructor's 0 is kept.
	/// </summary>
	[XmlAttribute("OrderOfAppearanceOffset")]
	[DefaultValue(0)]
	public int OrderOfAppearanceOffset { get; set; }
}

/// <summary>
/// Contains the definition of one slot for a <see cref="EncounterFormationPattern"/>. It define the name of the slot and its position in the pattern.
/// </summary>
public class EncounterFormationSlotDefinition
{
	/// <summary>
	/// Needed for the <see cref="XmlSerializer"/>
	/// </summary>
	public EncounterFormationSlotDefinition()
	{
		// Both defaults match their DefaultValue attributes, so zero values are omitted when
		// serialized and restored when the attribute is absent.
		this.OrderOfAppearance = 0;
		this.ModuleOrderOfAppearanceOffset = 0;
	}

	/// <summary>
	/// Gets the name of the slot.
	/// </summary>
	[XmlIgnore]
	public StaticString Name { get; protected set; }

	/// <summary>
	/// Gets the serializable name through the <see cref="XmlSerializer"/>
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName { get { return this.Name; } set { this.Name = value; } }

	/// <summary>
	/// Gets the size that the target <see cref="EncounterShip"/> should have to be positioned in this slot.
	/// </summary>
	[XmlIgnore]
	public virtual StaticString ShipSize { get; protected set; }

	/// <summary>
	/// Gets the serializable version of the <see cref="ShipSize"/>
	/// </summary>
	[XmlAttribute("ShipSize")]
	public string XmlSerializableShipSize { get { return this.ShipSize; } set { this.ShipSize = value; } }

	/// <summary>
	/// Gets the position of the slot in the formation expressed relatively to the origin of the formation in a three dimentional space.
	/// </summary>
	[XmlIgnore]
	public Vector3 Position { get { return new Vector3(this.PositionX, this.PositionY, this.PositionZ); } }

	/// <summary>
	/// Gets the X component of the position of the slot.
	/// </summary>
	[XmlAttribute("X")]
	public float PositionX { get; set; }

	/// <summary>
	/// Gets the Y component of the position of the slot.
	/// </summary>
	[XmlAttribute("Y")]
	public float PositionY { get; set; }

	/// <summary>
	/// Gets the Z component of the position of the slot.
	/// </summary>
	[XmlAttribute("Z")]
	public float PositionZ { get; set; }
	
	/// <summary>
	/// When absent from the XML, the constructor's 0 is kept. It sits alongside the
	/// OrderOfAppearance property on EncounterShip.
	/// </summary>
	[XmlAttribute("OrderOfAppearance")]
	[DefaultValue(0)]
	public int OrderOfAppearance { get; set; }

	/// <summary>
	/// When absent from the XML, the constructor's 0 is kept. It sits alongside
	/// EncounterShip.ModuleOrderOfAppearanceOffset.
	/// </summary>
	[XmlAttribute("ModuleOrderOfAppearanceOffset")]
	[DefaultValue(0)]
	public int ModuleOrderOfAppearanceOffset { get; set; }
}

/// <summary>
/// Contains the definition of one alternate pattern to be used when the initial pattern don't prevent the ships involved in two encounters from overlapping.
/// </summary>
public class EncounterFormationSlotSubstitutionDefinition
{
	/// <summary>
	/// Needed for the <see cref="XmlSerializer"/>
	/// </summary>
	public EncounterFormationSlotSubstitutionDefinition()
	{ }

	/// <summary>
	/// Compared with EncounterFormationSlotDefinition.Name in
	/// GetSubstitutionPatternForSlotDefinition to find the substitutions for a slot.
	/// </summary>
	[XmlIgnore]
	public StaticString SlotName { get; protected set; }

	[XmlAttribute("SlotName")]
	public string XmlSerializableSlotName { get { return this.SlotName; } set { this.SlotName = value; } }

	/// <summary>
	/// Gets the name of the new pattern the encounter should use instead.
	/// </summary>
	[XmlIgnore]
	public StaticString SubstitutionPatternName { get; protected set; }

	/// <summary>
	/// Gets the serializable name through the <see cref="XmlSerializer"/>
	/// </summary>
	[XmlAttribute("SubstitutionPatternName")]
	public string XmlSerializableSubstitutionPatternName { get { return this.SubstitutionPatternName; } set { this.SubstitutionPatternName = value; } }
}
