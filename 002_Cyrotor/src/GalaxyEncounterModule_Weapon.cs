using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;


/// <summary>
/// A ship weapon module. It maps the slot's lines of sight onto named ship turrets, orients hits by
/// line of sight, and shows disabled-state effects.
/// </summary>
public class GalaxyEncounterModule_Weapon : GalaxyEncounterModule, IAnimatorsHandler
{
    private const string disabledFXParentGameObjectName = "FX_DisabledEMP";

    private List<GalaxyModuleTurret>[] turretsByLineOfSight;

    private Quaternion currentLocalRotation;

    private Transform currentTurretTransform;
    
    private int currentLineOfSightIndex;

    /// <summary>
    /// Dictionary.Add throws if the same action id is registered twice.
    /// </summary>
    private Dictionary<uint, int> incomingLineOfSightIndexByActionId = new Dictionary<uint, int>();

    private List<HxFxParticleShooter> disabledParticleShooters = new List<HxFxParticleShooter>();
    private List<GameObject> disabledFXGameObjects = new List<GameObject>();

    public GalaxyWeaponDefinition GalaxyWeaponDefinition
    {
        get;
        private set;
    }

    public List<Animator> Animators
    {
        get;
        private set;
    }

    public override bool IsTrackedByDirector
    {
        get
        {
            return this.encounterModule.IsSlaveModule == false;
        }
    }

    /// <summary>
    /// Changes between the current turret transform parent and its different line of sight possibilities.
    /// </summary>
    public int CurrentLineOfSightIndex
    {
        get
        {
            return this.currentLineOfSightIndex;
        }

        set
        {
            // Turret data is only looked up again when the index actually changes.
            if (this.currentLineOfSightIndex == value)
            {
                return;
            }

            this.currentLineOfSightIndex = value;
            this.GetTransformationDataFromLineOfSightIndex(this.currentLineOfSightIndex, out this.currentTurretTransform, out this.currentLocalRotation);
        }
    }

    /// <summary>
    /// Adds an incoming projectile action to the list.
    /// This is helpful to differentiate the turret line of sight to consider for hit/miss positioning. 
    /// </summary>
    /// <param name="actionId">Action the projectile is associated to</param>
    /// <param name="lineOfSightIndex">Targeted line of sight index</param>
    public void AddIncomingLineOfSightIndexByActionId(uint actionId, int lineOfSightIndex)
    {
        // Invalid action ids are not recorded, so their hits use the module transform.
        if (actionId == BattleSimulation.ActionIdInvalid)
        {
            return;
        }

        this.incomingLineOfSightIndexByActionId.Add(actionId, lineOfSightIndex);
    }


    /// <summary>
    /// Get the entity position and rotation at a specific point. (Used for Hit/Miss orientation)
    /// </summary>
    /// <param name="time">Point in time to check</param>
    /// <param name="position">Entity Position at the given time.</param>
    /// <param name="rotation">Entity Rotation at the given time.</param>
    /// <param name="ignoreAlterations">Ignore on going positionning alterations (shake/offsets)</param>
    /// <param name="actionId">Action the incoming projectile is associated to.</param>
    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0)
    {
        position = this.Position;
        rotation = this.Rotation;

        int lineOfSightIndex;
        if (incomingLineOfSightIndexByActionId.TryGetValue(actionId, out lineOfSightIndex) == false)
        {
            // Unregistered actions fall back to -1, which resolves to the module's own transform.
            lineOfSightIndex = -1;
        }

        // Attack on a specific Line of sight
        Transform turretTransform;
        Quaternion turretLocalRotation;
        this.GetTransformationDataFromLineOfSightIndex(lineOfSightIndex, out turretTransform, out turretLocalRotation);

        if (galaxyEncounterShipSection.GalaxyEncounterShip != null)
        {
            // The offset is taken from current world positions into the ship's frame, then turned
            // by the ship's rotation at the requested time.
            Vector3 turretOffset = Quaternion.Inverse(galaxyEncounterShipSection.GalaxyEncounterShip.Rotation) * (turretTransform.position - galaxyEncounterShipSection.GalaxyEncounterShip.Position);

            galaxyEncounterShipSection.GalaxyEncounterShip.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations, actionId);

            position += rotation * turretOffset;
            // The line of sight direction is applied on top of the ship's rotation.
            rotation *= turretLocalRotation;
        }
    }

    public override IEnumerator Ignite(EncounterModule encounterModule, GalaxyEncounterShipSection parentSection, IGalaxyEncounterEntityRepository entityRepository)
    {
        yield return base.Ignite(encounterModule, parentSection, entityRepository);

        // Turrets Visual.
        this.CurrentLineOfSightIndex = -1;
        this.Animators = new List<Animator>();

        // Slave modules build no turret table, so every line of sight query falls back to the
        // module transform.
        if (encounterModule.IsSlaveModule == false)
        {
            GalaxyEncounterShip galaxyShip = this.GetComponentInParent<GalaxyEncounterShip>();
            if (galaxyShip != null)
            {
                List<SlotDefinition.LineOfSight> linesOfSight = encounterModule.SlotDefinition.LinesOfSight;
                // Each list is indexed the same way as the slot definition's lines of sight.
                this.turretsByLineOfSight = new List<GalaxyModuleTurret>[linesOfSight.Count];

                for (int lineOfSightIndex = 0; lineOfSightIndex < linesOfSight.Count; lineOfSightIndex++)
                {
                    int turretsCount = 0;

                    if (linesOfSight[lineOfSightIndex].VisualSlotNames != null)
                    {
                        turretsCount = linesOfSight[lineOfSightIndex].VisualSlotNames.Length;
                    }

                    this.turretsByLineOfSight[lineOfSightIndex] = new List<GalaxyModuleTurret>(turretsCount);

                    // Find the turrets on the ship
                    for (int turretIndex = 0; turretIndex < turretsCount; turretIndex++)
                    {
                        // Names the ship cannot resolve are skipped, so a list can be shorter than
                        // VisualSlotNames.
                        GalaxyModuleTurret turret = galaxyShip.GetTurretByName(linesOfSight[lineOfSightIndex].VisualSlotNames[turretIndex]);
                        if (turret != null)
                        {
                            this.turretsByLineOfSight[lineOfSightIndex].Add(turret);

                            // Create the turret if not done before.
                            if (turret.InstanciedTurret == null)
                            {
                                IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
                                InterpreterContext mappingContext = new InterpreterContext();

                                if (encounterModule.ModuleDefinition is WeaponModuleDefinition)
                                {
                                    WeaponModuleDefinition weaponDefinition = encounterModule.ModuleDefinition as WeaponModuleDefinition;
                                    mappingContext.Register((StaticString)"WeaponType", weaponDefinition.MappingType);
                                    mappingContext.Register((StaticString)"Tier", weaponDefinition.Tier);
                                }

                                mappingContext.Register((StaticString)"TurretType", turret.TurretType);
                                string factionTypeName = (string)galaxyShip.EncounterShip.Ship.GetDescriptorNameFromType((StaticString)"ShipFaction");
                                string factionPrefixName = "ShipFaction";
                                // The faction descriptor name must start with "ShipFaction". Only
                                // the remaining suffix is registered.
                                View.Assert(factionTypeName.StartsWith(factionPrefixName));
                                string factionShortTypeName = factionTypeName.Substring(factionPrefixName.Length);
                                mappingContext.Register((StaticString)"ShortAffinityMapping", factionShortTypeName);
                                mappingContext.Register((StaticString)"SpecialType", galaxyShip.EncounterShip.Ship.ShipDesign.CustomSkinName);

                                turret.InstanciedTurret = mappingService.Instantiate("WeaponModule", this.EncounterEntity.SimulationObject, mappingContext);
                            }

                            if (turret.InstanciedTurret != null)
                            {
                                // Find the damage FX and register them
                                this.InitDisabledFX(turret.InstanciedTurret.transform);

                                // Compile all the required Animators.
                                Animators.AddRange(turret.InstanciedTurret.GetComponentsInChildren<Animator>());
                            }
                        }
                    }
                }
            }
        }

        WeaponModuleDefinition weaponModuleDefinition = this.encounterModule.ModuleDefinition as WeaponModuleDefinition;
        
        SalvoDefinition salvoDefinition = weaponModuleDefinition.GetSalvoDefinition();
        Encounter.AssertNotNull(salvoDefinition);

        string prefabName = salvoDefinition.GetProjectilePrefabName(this.encounterModule.PrerequisiteContext);

        // Missing prefabs are logged, and GalaxyWeaponDefinition then stays null.
        GameObject galaxyWeaponDefinitionPrefab = Resources.Load(prefabName) as GameObject;
        if (galaxyWeaponDefinitionPrefab != null)
        {
            this.GalaxyWeaponDefinition = galaxyWeaponDefinitionPrefab.GetComponent<GalaxyWeaponDefinition>();
            Encounter.AssertNotNull(this.GalaxyWeaponDefinition);
        }
        else
        {
            Encounter.LogError("The prefab '{0}' couldn't be found.", prefabName);
            yield break;
        }
    }

    /// <summary>
    /// Given a line of sight index, retrieves all the turrets associated to this line of sight. 
    /// </summary>
    /// <param name="index">Line of sight index</param>
    /// <returns>turrets associated to the given line of sight index</returns>
    public List<GalaxyModuleTurret> GetTurretsByLineOfSightIndex(int index)
    {
        if (this.turretsByLineOfSight == null)
        {
            return null;
        }

        // Negative indexes, including -1, return null.
        if (index < 0 || index >= this.turretsByLineOfSight.Length)
        {
            return null;
        }

        return this.turretsByLineOfSight[index];
    }


    public override void OnEntityEnabled(bool enabled)
    {
        for (int fxIndex = 0; fxIndex < this.disabledFXGameObjects.Count; fxIndex++)
        {
            // The disabled effects are shown only while the entity is disabled.
            this.disabledFXGameObjects[fxIndex].SetActive(!enabled);
        }
    }

    public override void Release()
    {            
        base.Release();

        if (this.turretsByLineOfSight != null)
        {
            for (int lineIndex = 0; lineIndex < this.turretsByLineOfSight.Length; lineIndex++)
            {
                // Only the lists are cleared here. The turret objects stay under the ship.
                this.turretsByLineOfSight[lineIndex].Clear();
            }

            this.turretsByLineOfSight = null;
        }

        this.GalaxyWeaponDefinition = null;
    }

    public override void UpdatePositionAndRotation(double currentTime)
    {
        if (this.myTransform != null)
        {
            // Follows the currently selected turret. Rotation is the ship's rotation times the
            // line of sight offset.
            this.Position = this.currentTurretTransform.position;
            this.Rotation = galaxyEncounterShipSection.GalaxyEncounterShip.Rotation * this.currentLocalRotation;
        }
    }

    /// <summary>
    /// Builds The alteration controlled by this module.
    /// </summary>
    protected override void BuildAlterations()
    {
        base.BuildAlterations();

        this.AlterationController.AddAlteration(new Alteration_Salvo());
        this.AlterationController.AddAlteration(new Alteration_UpdateDescriptor());
        this.AlterationController.AddAlteration(new Alteration_Destruction());
    }

    /// <summary>
    /// Given the desired line of sight index, retrieves aggregated position and orientation data of all the applicable turrets. 
    /// </summary>
    /// <param name="lineOfSightIndex">Index of the line of sight used to pipe the turrets used.</param>
    /// <param name="turretTransform">Ani aggregated turret transform. Null if the turrets are not associated to an alive entity (not instanciated or destroyed)</param>
    /// <param name="localRotation">Local rotation to match the line of sight direction. identity otherwise</param>
    private void GetTransformationDataFromLineOfSightIndex(int lineOfSightIndex, out Transform turretTransform, out Quaternion localRotation)
    {
        List<GalaxyModuleTurret> turrets = this.GetTurretsByLineOfSightIndex(lineOfSightIndex);
        if (turrets == null)
        {
            localRotation = Quaternion.identity;
            turretTransform = this.myTransform;
        }
        else
        {
            SlotDefinition.LineOfSight lineOfSight = this.EncounterModule.SlotDefinition.GetLineOfSightFromIndex(lineOfSightIndex);
            if (lineOfSight != null)
            {
                // Uses world up as the up vector, so the direction must be non-zero.
                localRotation = Quaternion.LookRotation(lineOfSight.Direction, new Vector3(0f, 1f, 0f));
            }
            else
            {
                localRotation = Quaternion.identity;
            }

            if (turrets.Count > 0)
            {
                // The first turret stands for the whole line of sight.
                turretTransform = turrets[0].transform;
            }
            else
            {
                turretTransform = this.myTransform;
            }
        }
    }

    /// <summary>
    /// Gets the FX object instances under a given Transform and registers them, depending on their names, as one of the instances required to display the module in certain EMP conditions.
    /// </summary>
    /// <param name="source">Transform to explore</param>
    private void InitDisabledFX(Transform source)
    {
        // Searched by name anywhere under the given transform.
        Transform disabledFXParent = source.FindDeepChild(disabledFXParentGameObjectName);
        if (disabledFXParent == null)
        {
            Encounter.LogWarning("Their is no gameObject called {0} for the weapon {1}. The disabled status won't be feedbacked.", disabledFXParentGameObjectName, this.encounterModule.ModuleDefinition.Name);
            return;
        }
        
        // Starts hidden, and stays hidden until OnEntityEnabled(false) shows it.
        disabledFXParent.gameObject.SetActive(false);
        this.disabledFXGameObjects.Add(disabledFXParent.gameObject);
    }
}
