/*
 * Plays back a recorded ground battle report as an animated scene. PrepareBattle clears the field,
 * picks terrain, spawns one pooled unit per troop counted in the report and keeps the scene
 * hidden; RunBattle then reveals it and starts a timed coroutine. The coroutine moves units
 * through the approach, bombardment, attack and damage phases, takes casualties from the report's
 * counts, plays sounds between steps and finally calls Exit. Units are tracked in three indexes
 * that RegisterUnit and UnregisterUnit keep in step, and spawning, casualty picking and alive
 * counts all read them. Exit, reached from the coroutine, the Escape key or a right click, stops
 * the sequence, recycles units and effects, hides the screen and raises OnExited.
 */
using Cyrotor;
using Cyrotor.Game.Presentation;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GroundBattleViewer : MonoBehaviour
{
    #region Delegates

    /// <summary>
    /// Raised with no arguments after each UnregisterUnit, once the unit has been removed from the
    /// indexes.
    /// </summary>
    public delegate void UnitUnregisteredHandler();

    #endregion

    #region Enums

    /// <summary>
    /// Members are compared by declaration order: GetAliveUnitCount treats every phase after
    /// ReadyToStart as having spawned units, so any new phase must keep that order.
    /// </summary>
    public enum PhaseType
    {
        NotInitalized,
        ReadyToStart,
        SpawnPhase,
        ApproachPhase,
        AttackPhase,
        BombardmentPhase,
        DamagePhase
    }

    #endregion

    public event UnitUnregisteredHandler OnUnitUnregistered;
    /// <summary>
    /// Raised at the end of every Exit, after units and effects are recycled;
    /// GroundBattleViewerTester launches a new battle from this event.
    /// </summary>
    public event System.EventHandler<GroundBattleViewerExitedEventArgs> OnExited;

    /// <summary>
    /// Flat list of every registered unit; the phase methods iterate it and ClearBattlefield
    /// empties it.
    /// </summary>
    private List<GroundBattleUnit> units = new List<GroundBattleUnit>();
    /// <summary>
    /// Registered units keyed by the integer value of their opponent; SpawnUnit checks spawn
    /// overlap against it.
    /// </summary>
    private Dictionary<int, List<GroundBattleUnit>> unitsByOpponent = new Dictionary<int,List<GroundBattleUnit>>();
    /// <summary>
    /// Opponent value, then troop type value, to units; GetUnits reads it, and casualty picking and
    /// alive counts go through GetUnits.
    /// </summary>
    private Dictionary<int, Dictionary<int, List<GroundBattleUnit>>> indexedUnits = new Dictionary<int, Dictionary<int, List<GroundBattleUnit>>>();
    /// <summary>
    /// Reused result list holding the units chosen for the current bombardment or damage step.
    /// </summary>
    private List<GroundBattleUnit> damagePhaseUnits;
    /// <summary>
    /// Reused candidate list that GetHitUnits refills and removes its picks from.
    /// </summary>
    private List<GroundBattleUnit> hitUnitsPool;
    /// <summary>
    /// Enum.GetValues returns the members sorted by value, and a position in this array is used as
    /// the index into the report's per-opponent count arrays; troopTypes below is used the same way
    /// for troop types.
    /// </summary>
    private GroundBattleOpponent[] opponents = Enum.GetValues(typeof(GroundBattleOpponent)) as GroundBattleOpponent[];
    private GroundBattleTroopType[] troopTypes = Enum.GetValues(typeof(GroundBattleTroopType)) as GroundBattleTroopType[];
    private IAudioService audioManager;
    /// <summary>
    /// Holds NotInitalized, the default value, until PrepareBattle sets ReadyToStart and then
    /// SpawnPhase.
    /// </summary>
    private PhaseType currentPhase;

    [UnityEngine.SerializeField]
    private GroundBattleViewerTester viewerLauncher;

    [Header("Spawn")]
    [UnityEngine.SerializeField]
    private AudioMaterial spawnAudioMaterial;
    
    [Header("Approach")]
    [UnityEngine.SerializeField]
    private AudioMaterial firstApproachStartAudioMaterial;
    [UnityEngine.SerializeField]
    private AudioMaterial firstApproachEndAudioMaterial;
    [UnityEngine.SerializeField]
    private AudioMaterial roundApproachStartAudioMaterial;
    [UnityEngine.SerializeField]
    private AudioMaterial roundApproachEndAudioMaterial;

    [Header("Bombardment (synched with first approach)")]
    [UnityEngine.SerializeField]
    private GameObject bombardmentExplosionPrefab;
    [UnityEngine.SerializeField]
    private GameObject bombardmentTargetPrefab;

    [Header("Attack")]
    [UnityEngine.SerializeField]
    private AudioMaterial attackStartAudioMaterial;
    [UnityEngine.SerializeField]
    private AudioMaterial attackEndAudioMaterial;

    [Header("Rounds")]
    [UnityEngine.SerializeField]
    private AudioMaterial roundAudioMaterial;

    [Header("Units")]
    [UnityEngine.SerializeField]
    private GameObject unitPrefab;
    [UnityEngine.SerializeField]
    private Transform unitContainer;
    [UnityEngine.SerializeField]
    private RuntimeAnimatorController unitDefaultAnimController;

    [Header("Arena")]
    [UnityEngine.SerializeField]
    private Transform vfxContainer;

    [Header("Misc")]
    [UnityEngine.SerializeField]
    private AudioMaterial exitAudioMaterial;

    [Header("Colors")]
    [UnityEngine.SerializeField]
    private Color attackerUnitColor;
    [UnityEngine.SerializeField]
    private Color defenderUnitColor;
    [UnityEngine.SerializeField]
    private Color attackerSocleColor;
    [UnityEngine.SerializeField]
    private Color defenderSocleColor;

    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed viewer.
    /// </summary>
    public static GroundBattleViewer Instance { get; private set; }

    /// <summary>
    /// PrepareBattle sets this to 1; only spawn Z positions are multiplied by it.
    /// </summary>
    public float Scale { get; private set; }
    public Transform VFXContainer { get { return this.vfxContainer; } }

    private GroundBattleBattleReport battleReport;
    public GroundBattleOpponent LocalOpponent { get; private set; }
    /// <summary>
    /// The side that is not LocalOpponent: Attacker maps to Defender, and any other value maps to
    /// Attacker.
    /// </summary>
    public GroundBattleOpponent RemoteOpponent { get { return (LocalOpponent == GroundBattleOpponent.Attacker) ? GroundBattleOpponent.Defender : GroundBattleOpponent.Attacker; } }

    /// <summary>
    /// Reused buffer for GetAliveUnitCount, so counting allocates nothing after the first call.
    /// </summary>
    private List<GroundBattleUnit> getAliveUnitCountUnits;
    private GroundBattleTerrainRenderer groundBattleRenderer;
    /// <summary>
    /// Found once among the children and cached; while no component is found, each access searches
    /// again.
    /// </summary>
    public GroundBattleTerrainRenderer GroundBattleRenderer
    {
        get
        {
            if (this.groundBattleRenderer == null)
            {
                this.groundBattleRenderer = base.GetComponentInChildren<GroundBattleTerrainRenderer>();
            }
            return this.groundBattleRenderer;
        }
    }

    private IDatabase<GroundBattleTroopTypeConfig> cachedTroopTypeConfigDB;
    /// <summary>
    /// Fetched lazily and cached; unlike UnitConfigDB and ViewerConfig, it logs nothing when the
    /// database is absent.
    /// </summary>
    private IDatabase<GroundBattleTroopTypeConfig> TroopTypeConfigDB
    {
        get
        {
            if (this.cachedTroopTypeConfigDB == null)
            {
                this.cachedTroopTypeConfigDB = Databases.GetDatabase<GroundBattleTroopTypeConfig>(false);
            }
            return this.cachedTroopTypeConfigDB;
        }
    }

    private IDatabase<GroundBattleUnitConfig> cachedUnitConfigDB;
    /// <summary>
    /// Retries the lookup and logs an error on every access while the database is absent.
    /// </summary>
    private IDatabase<GroundBattleUnitConfig> UnitConfigDB
    {
        get
        {
            if (this.cachedUnitConfigDB == null)
            {
                this.cachedUnitConfigDB = Databases.GetDatabase<GroundBattleUnitConfig>(false);
            }
            if (this.cachedUnitConfigDB == null)
            {
                Diagnostics.LogError("Unable to get GroundBattleUnitConfig database!");
            }
            return this.cachedUnitConfigDB;
        }
    }

    private GroundBattleViewerConfig cachedViewerConfig;
    /// <summary>
    /// Caches the database entry named "Default". When the database is missing, it returns null
    /// without caching, so each access retries and logs. A missing entry also logs on every access.
    /// Spawn zones, bombardment delays and all coroutine timings are read through this property.
    /// </summary>
    private GroundBattleViewerConfig ViewerConfig
    {
        get
        {
            if (this.cachedViewerConfig == null)
            {
                IDatabase<GroundBattleViewerConfig> db = Databases.GetDatabase<GroundBattleViewerConfig>(false);
                if (db == null)
                {
                    Diagnostics.LogError("Unable to get GroundBattleViewerConfig database!");
                    return null;
                }
                this.cachedViewerConfig = db.GetValue("Default");
            }
            if (this.cachedViewerConfig == null)
            {
                Diagnostics.LogError("Unable to get \"Default\" GroundBattleViewerConfig!");
            }
            return this.cachedViewerConfig;
        }
    }

    #region Unity Lifecycle
    /// <summary>
    /// Instance is assigned at construction, so it is set before any Unity callback runs on this
    /// viewer.
    /// </summary>
    public GroundBattleViewer()
    {
        Instance = this;
    }

    #endregion

    // PLAY

    /// <summary>
    /// Initialize the viewer and created units without revealing them yet
    /// </summary>
    public void PrepareBattle(GroundBattleBattleReport battleReport, GroundBattleOpponent localOpponent, GroundBattle groundBattle)
    {
        // Stops a running battle coroutine, which would otherwise keep reading the replaced report
        // and the units about to be cleared.
        StopAllCoroutines();

        this.battleReport = battleReport;
        this.LocalOpponent = localOpponent;

        // Setup scale
        this.Scale = 1.0f;

        // Recycles the units and effects of a previous battle before new ones are spawned.
        this.ClearBattlefield();

        // Setup terrain renderer
        StaticString famIdx = groundBattle != null ? groundBattle.DefenderEmpire.Faction.Affinity.Name : StaticString.Empty;
        // Without a GroundBattle, as the tester passes, the terrain group is picked from
        // StaticString.Empty instead of the defender faction's affinity name.
        this.GroundBattleRenderer.PickTerrainMaterialGroup(famIdx);

        // Activate viewer
        this.gameObject.SetActive(true);

        // SpawnPhase below replaces ReadyToStart right away, so after PrepareBattle returns,
        // GetAliveUnitCount counts spawned units.
        this.currentPhase = PhaseType.ReadyToStart;

        // SPAWN PHASE
        this.SpawnPhase();

        // Forcing the shader evolvers invisible keeps the freshly spawned units hidden until
        // RunBattle reveals them, either with a transition or at once.
        var shaderEvolverComponents = this.GetComponents<BaseShaderEvolverComponent>();
        for (int i = 0, imax = shaderEvolverComponents != null ? shaderEvolverComponents.Length : 0; i < imax; ++i)
        {
            // Force status to invisible
            shaderEvolverComponents[i].ForceStatus(false);
        }
    }

    // BATTLE

    /// <summary>
    /// Launch the viewer coroutine with all the phases configured
    /// </summary>
    public void RunBattle(bool playTransition)
    {
        // Call this after PrepareBattle, since the coroutine reads battleReport and the spawned
        // units. Each call starts another coroutine; PrepareBattle and Exit stop them.
        IGuiService guiService = Gui.GuiService;
        // Shows GroundBattleScreen; Exit hides it again.
        guiService.ShowWindow<GroundBattleScreen>(false);

        var shaderEvolverComponents = this.GetComponents<BaseShaderEvolverComponent>();
        for (int i = 0, imax = shaderEvolverComponents != null ? shaderEvolverComponents.Length : 0; i < imax; ++i)
        {
            if (playTransition)
            {
                // StartOrReverse(true) plays the reveal as a transition over time, while
                // ForceStatus(true) shows the scene immediately.
                shaderEvolverComponents[i].StartOrReverse(true);
            }
            else
            {
                shaderEvolverComponents[i].ForceStatus(true);
            }
        }

        var battleCoroutine = RunBattleCoroutine();
        this.StartCoroutine(battleCoroutine);
    }

    // CLEAN

    /// <summary>
    /// Immediately removes and destroy all units.
    /// </summary>
    public void ClearBattlefield()
    {
        // The loop always takes units[0], so it ends only if ForceExit or Recycle leads to
        // UnregisterUnit removing that unit from units.
        var pool = Services.GetService<IGameObjectPoolService>();
        while (this.units.Count > 0)
        {
            var unit = this.units[0];
            unit.ForceExit();
            pool.Recycle(unit.gameObject);
        }

        // GetComponentsInChildren returns an array snapshot, so recycling effects during the loop
        // does not disturb the iteration.
        var vfxs = this.VFXContainer.GetComponentsInChildren<GroundBattleVFX>();
        for (int i = 0; i < vfxs.Length; ++i)
        {
            var vfx = vfxs[i];
            vfx.ForceExit();
            pool.Recycle(vfx.gameObject);
        }
    }

    // Exit viewer
    public void Exit(bool instant = false)
    {
        Diagnostics.Log("{0}: Exit", Time.time);

        // The battle sequence ends with the viewer, whoever exits it.
        this.StopAllCoroutines();
        // Clearing after the coroutines are stopped keeps phase methods from acting on recycled
        // units.
        this.ClearBattlefield();

        IGuiService guiService = Gui.GuiService;
        // The coroutine's own call and the key handler in Update both pass false here.
        guiService.HideWindow<GroundBattleScreen>(instant);

        if (this.OnExited != null)
        {
            // Handlers run after the field is cleared; the tester's handler starts a new battle
            // from inside this call.
            this.OnExited(this, new GroundBattleViewerExitedEventArgs());
        }
    }

    #region Accessors

    /// <summary>
    /// Defender and every unlisted value fall through to the defender color.
    /// </summary>
    public Color GetOpponentUnitColor(GroundBattleOpponent opponent)
    {
        switch (opponent)
        {
            case GroundBattleOpponent.Attacker:
                    return this.attackerUnitColor;
            case GroundBattleOpponent.Defender:
            default:
                return this.defenderUnitColor;
        }
    }

    public Color GetOpponentSocleColor(GroundBattleOpponent opponent)
    {
        switch (opponent)
        {
            case GroundBattleOpponent.Attacker:
                return this.attackerSocleColor;
            case GroundBattleOpponent.Defender:
            default:
                return this.defenderSocleColor;
        }
    }

    /// <summary>
    /// Maps the local or remote flag to a side first, so the result follows LocalOpponent.
    /// </summary>
    public Color GetOpponentColor(bool localOpponent)
    {
        if (localOpponent)
        {
            return GetOpponentUnitColor(this.LocalOpponent);
        }
        return GetOpponentUnitColor(this.RemoteOpponent);
    }

    /// <summary>
    /// Fills the caller's list, creating it when null and clearing it otherwise, with a copy of the
    /// opponent's units. Editing the list leaves the indexes untouched, and an opponent with no
    /// registered units yields an empty list.
    /// </summary>
    public void GetPlayerUnits(GroundBattleOpponent opponent, ref List<GroundBattleUnit> units)
    {
        if (units == null)
        {
            units = new List<GroundBattleUnit>();
        }
        else
        {
            units.Clear();
        }
        int opponentIndex = (int)opponent;
        if (this.unitsByOpponent.ContainsKey(opponentIndex))
        {
            units.AddRange(this.unitsByOpponent[opponentIndex]);
        }
    }

    /// <summary>
    /// Same reuse pattern as GetPlayerUnits, narrowed to one troop type; registration alone decides
    /// membership, so units already hit are included.
    /// </summary>
    public void GetUnits(GroundBattleOpponent opponent, GroundBattleTroopType troopType, ref List<GroundBattleUnit> units)
    {
        if (units == null)
        {
            units = new List<GroundBattleUnit>();
        }
        else
        {
            units.Clear();
        }
        int opponentIndex = (int)opponent;
        int troopTypeIndex = (int)troopType;
        if (this.indexedUnits.ContainsKey(opponentIndex) && this.indexedUnits[opponentIndex].ContainsKey(troopTypeIndex))
        {
            units.AddRange(this.indexedUnits[opponentIndex][troopTypeIndex]);
        }
    }

    /// <summary>
    /// Uses two sources. Once spawning has started, it counts registered units of that side and
    /// troop type whose IsHit is false. Before that, it reads the initial counts from the battle
    /// report.
    /// </summary>
    public int GetAliveUnitCount(GroundBattleOpponent opponent, GroundBattleTroopType troopType)
    {
        if (this.currentPhase > PhaseType.ReadyToStart)
        {
            this.GetUnits(opponent, troopType, ref this.getAliveUnitCountUnits);
            int count = 0;
            for (int i = 0; i < this.getAliveUnitCountUnits.Count; ++i)
            {
                var unit = this.getAliveUnitCountUnits[i];
                if (!unit.IsHit)
                {
                    ++count;
                }
            }
            return count;
        }

        // Finds the opponent's position in opponents, the same index SpawnPhase uses into
        // OpponentTroopTypeInitCounts. Example: Attacker at position 0 and a troop type at
        // position 2 with an initial count of 12 returns 12.
        int opponentIndex = -1;
        for (int i = 0; i < this.opponents.Length; ++i)
        {
            if (opponent == this.opponents[i])
            {
                opponentIndex = i;
            }
        }
        int totalCount = 0;
        for (int i = 0; i < this.troopTypes.Length; ++i)
        {
            if (this.troopTypes[i] == troopType)
            {
                totalCount += this.battleReport.OpponentTroopTypeInitCounts[opponentIndex].Array[i];
            }
        }
        return totalCount;
    }

    /// <summary>
    /// Adds the unit to all three indexes, creating the per-opponent and per-troop-type lists on
    /// first use. Registering the same unit twice lists it twice in each index.
    /// </summary>
    public void RegisterUnit(GroundBattleUnit unit)
    {
        this.units.Add(unit);

        int opponentIndex = (int)unit.Opponent;

        List<GroundBattleUnit> opponentUnits = null;
        if (!this.unitsByOpponent.TryGetValue(opponentIndex, out opponentUnits))
        {
            opponentUnits = new List<GroundBattleUnit>();
            this.unitsByOpponent.Add(opponentIndex, opponentUnits);
        }
        this.unitsByOpponent[opponentIndex].Add(unit);

        Dictionary<int, List<GroundBattleUnit>> newUnitDict = null;
        if (!this.indexedUnits.TryGetValue(opponentIndex, out newUnitDict))
        {
            newUnitDict = new Dictionary<int, List<GroundBattleUnit>>();
            this.indexedUnits.Add(opponentIndex, newUnitDict);
        }

        List<GroundBattleUnit> newUnitList = null;

        // The troop type comes from the unit's config, so Config must already be set when the unit
        // registers.
        int troopTypeIndex = (int)unit.Config.TroopType;
        if (!newUnitDict.TryGetValue(troopTypeIndex, out newUnitList))
        {
            newUnitList = new List<GroundBattleUnit>();
            newUnitDict.Add(troopTypeIndex, newUnitList);
        }

        newUnitList.Add(unit);
    }
    #endregion

    /// <summary>
    /// Disables a unit from being reused or updated
    /// </summary>
    /// <param name="unit"></param>
    public void UnregisterUnit(GroundBattleUnit unit)
    {
        // List.Remove drops only the first occurrence, here and in the two keyed lists below.
        this.units.Remove(unit);

        int opponentIndex = (int)unit.Opponent;

        if (this.unitsByOpponent.ContainsKey(opponentIndex))
        {
            this.unitsByOpponent[opponentIndex].Remove(unit);
        }
        else
        {
            View.LogError("[GroundBattle] trying to unregister invalid unit {0} (opponentIndex:{1})", unit, opponentIndex);
        }

        int troopTypeIndex = (int)unit.Config.TroopType;

        if (this.indexedUnits[opponentIndex].ContainsKey(troopTypeIndex))
        {
            this.indexedUnits[opponentIndex][troopTypeIndex].Remove(unit);
        }
        else
        {
            View.LogError("[GroundBattle] trying to unregister invalid unit {0} (troopTypeIndex:{1})", unit, troopTypeIndex);
        }

        // Fires even when one of the lookups above failed and only logged an error.
        if (this.OnUnitUnregistered != null)
        {
            this.OnUnitUnregistered();
        }
    }

    #region OvEs
    /// <summary>
    /// Scans the unit config database in order and returns the first entry matching both troop type
    /// and affinity; when none matches, it logs a warning and returns null. SpawnPhase calls it
    /// twice per affinity and skips affinities that yield null.
    /// </summary>
    public GroundBattleUnitConfig GetUnitConfig(GroundBattleTroopType troopType, StaticString affinity)
    {
        var units = this.UnitConfigDB.GetEnumerator();
        GroundBattleUnitConfig unitConfig = null;
        while (units.MoveNext())
        {
            unitConfig = units.Current;
            if (unitConfig.TroopType == troopType && (StaticString)unitConfig.Affinity == affinity)
            {
                return unitConfig;
            }
        }
        Cyrotor.Diagnostics.LogWarning("Unable to find {0} {1} unit config!", troopType, affinity);
        return null;
    }
    /// <summary>
    /// Troop type configs are keyed by the enum member's name.
    /// </summary>
    public GroundBattleTroopTypeConfig GetTroopTypeConfig(GroundBattleTroopType troopType)
    {
        return this.TroopTypeConfigDB.GetValue(troopType.ToString());
    }

    /// <summary>
    /// Instantiate a new unit
    /// </summary>
    private void SpawnUnit(GroundBattleOpponent opponent, GroundBattleTroopType troopType, StaticString affinity)
    {
        // Draws a random spawn point and retries up to maxTries times until it does not overlap an
        // earlier unit of the same side; if every try overlaps, the last point drawn is used.
        var troopTypeConfig = this.GetTroopTypeConfig(troopType);
        var unitConfig = this.GetUnitConfig(troopType, affinity);

        // Try to not collide with others
        // Max number of random tries
        int maxTries = 50;
        Vector3 spawn = Vector3.zero;
        int idx = 0;
        // The local side spawns at positive X and the remote side is mirrored to negative X; the
        // attack zone passed to Init is mirrored the same way.
        float flipCoef = opponent == this.LocalOpponent ? 1.0f : -1.0f;
        for (; idx < maxTries; ++idx)
        {
            // Initial spawn zone
            float minZ = ViewerConfig.SpawnZoneZMin + troopTypeConfig.SpawnMinZPositionOffset;
            float maxZ = ViewerConfig.SpawnZoneZMax + troopTypeConfig.SpawnMaxZPositionOffset;
            // X is drawn from the spawn zone without Scale, and Z from the zone shifted by the
            // troop type's offsets and then multiplied by Scale. Example: a zone Z of 2 to 6 with
            // offsets -1 and +1 gives a draw between 1 and 7.
            spawn = new Vector3(flipCoef * UnityEngine.Random.Range(ViewerConfig.SpawnZoneXMin, ViewerConfig.SpawnZoneXMax),
                                0,
                                this.Scale * UnityEngine.Random.Range(minZ, maxZ));

            bool spawnIsValid = true;

            int opponentIndex = (int)opponent;
            // Only units already in unitsByOpponent, and only those of this opponent, are checked;
            // the other side never blocks a spawn point.
            if (unitsByOpponent.ContainsKey(opponentIndex))
            {
                for (int i = 0; i < unitsByOpponent[opponentIndex].Count; ++i)
                {
                    GroundBattleUnit unit = unitsByOpponent[opponentIndex][i];

                    // If either unit's config sets OnlyAvoidSameTypeCollision, units of different
                    // troop types may overlap.
                    if ((unitConfig.OnlyAvoidSameTypeCollision || unit.Config.OnlyAvoidSameTypeCollision) && unit.Config.TroopType != troopType)
                    {
                        continue;
                    }

                    // If unit collides with another unit, invalidate and break
                    if (Mathf.Abs(unit.Tfm.position.z - spawn.z) < unitConfig.CollisionZRadius + unit.Config.CollisionZRadius)
                    {
                        // A collision needs overlap on both axes: the Z gap under the summed Z
                        // radii and the X gap under the summed X radii. Example: X radii of 0.5
                        // each and units 0.8 apart in X overlap, so if Z also overlaps, the point
                        // is rejected.
                        if (Mathf.Abs(unit.Tfm.position.x - spawn.x) < unitConfig.CollisionXRadius + unit.Config.CollisionXRadius)
                        {
                            spawnIsValid = false;
                            break;
                        }
                    }
                }
            }

            if (spawnIsValid)
            {
                break;
            }
        }

        var pool = Services.GetService<IGameObjectPoolService>();
        // The unit comes from the pool, parented under unitContainer; Init receives the mirrored
        // attack zone and the troop type's X spawn offset.
        var unitGo = pool.Instantiate(this.unitPrefab, spawn, Quaternion.identity, this.unitContainer, true);
        var unitInstance = unitGo.GetComponent<GroundBattleUnit>();
        unitInstance.Init(opponent, unitConfig, ViewerConfig.AttackZoneXMin * flipCoef, ViewerConfig.AttackZoneXMax * flipCoef, troopTypeConfig.SpawnXPositionOffset);
    }

    /// <summary>
    /// Instantiate a number of units
    /// </summary>
    private void SpawnUnits(GroundBattleOpponent opponent, GroundBattleTroopType troopType, StaticString affinity, int unitCount)
    {
        // A unitCount of zero or less spawns nothing.
        for (int i = 0; i < unitCount; i++)
        {
            this.SpawnUnit(opponent, troopType, affinity);
        }
    }
    #endregion
    
    #region Game cycle
    // Transition to the spawn phase
    // SPAWN PHASE
    public void SpawnPhase()
    {
        // Below, Unity's global random state is reseeded from the report's hash code, so the
        // random draws that follow during spawning, and later during bombardment, continue from
        // that seed.
        Diagnostics.Log("{0}: SpawnPhase", Time.time);

        // Update current phase
        this.currentPhase = PhaseType.SpawnPhase;

        // Seed randomness from the battle report
        UnityEngine.Random.InitState(this.battleReport.GetHashCode());

        // Create troops for each opponent
        for (int opponentIdx = 0; opponentIdx < this.opponents.Length; ++opponentIdx)
        {
            var opponent = this.opponents[opponentIdx];
            // Attacker reads AttackerPopulations; any other opponent reads DefenderPopulations.
            var popReport = opponent == GroundBattleOpponent.Attacker ? this.battleReport.AttackerPopulations : this.battleReport.DefenderPopulations;

            for (int troopTypeIdx = 0; troopTypeIdx < this.troopTypes.Length; ++troopTypeIdx)
            {
                var troopType = this.troopTypes[troopTypeIdx];

                // The report's count for this troop type is split across the side's affinities in
                // proportion to population. Each affinity counts as at least 1, and affinities
                // without a unit config are skipped.
                int totalTroopTypeCount = this.battleReport.OpponentTroopTypeInitCounts[opponentIdx].Array[troopTypeIdx];
                int totalPopCount = 0;
                for (int affIdx = 0; affIdx < popReport.Count; ++affIdx)
                {
                    var populationCount = popReport[affIdx];
                    string affinity = populationCount.Affinity;
                    var unitConfig = this.GetUnitConfig(troopType, affinity);
                    if (unitConfig == null)
                    {
                        continue;
                    }
                    // Math.Max gives an affinity with an empty population a weight of 1, so it
                    // still receives a share.
                    totalPopCount += Math.Max(1, populationCount.Count);
                }

                // Rounding each share up can overshoot, so the running remainder caps later
                // affinities. Example: 5 troops with populations 3 and 1 (total 4): the first gets
                // ceil(3.75) = 4, the second ceil(1.25) = 2 capped to the 1 left, 5 in all.
                int remainTroopTypeCount = totalTroopTypeCount;
                for (int affIdx = 0; affIdx < popReport.Count; ++affIdx)
                {
                    var populationCount = popReport[affIdx];
                    string affinity = populationCount.Affinity;
                    var unitConfig = this.GetUnitConfig(troopType, affinity);
                    if (unitConfig == null)
                    {
                        continue;
                    }

                    // totalPopCount is non-zero here, because this affinity passed the same config
                    // check in the first loop and added at least 1.
                    float popRatio = Math.Max(1, populationCount.Count) / (float)totalPopCount;

                    int spawnCount = Mathf.CeilToInt(totalTroopTypeCount * popRatio);
                    spawnCount = Mathf.Min(remainTroopTypeCount, spawnCount);

                    if(spawnCount > 0)
                    {
                        this.SpawnUnits(opponent, troopType, affinity, spawnCount);
                        remainTroopTypeCount -= spawnCount;
                    }
                }
            }
        }
    }

    // Transition to the approach phase
    // APPROACH PHASE
    public void ApproachPhase(float approachDuration)
    {
        Diagnostics.Log("{0}: ApproachPhase", Time.time);

        // Update current phase
        this.currentPhase = PhaseType.ApproachPhase;

        // Every unit currently in units receives the same duration.
        for (int unitIdx = 0; unitIdx < this.units.Count; ++unitIdx)
        {
            var unit = this.units[unitIdx];
            unit.Approach(approachDuration);
        }
    }

    // Transition to the attack phase
    // ATTACK PHASE
    private void AttackPhase(float attackDuration)
    {
        Diagnostics.Log("{0}: AttackPhase", Time.time);

        // Update current phase
        this.currentPhase = PhaseType.AttackPhase;

        for (int unitIdx = 0; unitIdx < this.units.Count; ++unitIdx)
        {
            var unit = this.units[unitIdx];
            unit.Attack(attackDuration);
        }
    }

    // Transition to bombardment phase
    // BOMBARDMENT PHASE
    private void BombardmentPhase(GroundBattleBattleReportUnitCounts[] opponentTroopTypeBombardmentCasualties, float bombardmentDuration)
    {
        Diagnostics.Log("{0}: BombardmentPhase", Time.time);

        // Update current phase
        this.currentPhase = PhaseType.BombardmentPhase;

        // For each side and troop type, the report's bombardment casualties decide which units the
        // explosions hit; opponentIdx and troopIdx index the report arrays in enum order.
        for (int opponentIdx = 0; opponentIdx < this.opponents.Length; ++opponentIdx)
        {
            var opponent = this.opponents[opponentIdx];
            for(int troopIdx=0; troopIdx<this.troopTypes.Length; ++troopIdx)
            {
                var troopType = this.troopTypes[troopIdx];
                int casualties = opponentTroopTypeBombardmentCasualties[opponentIdx].Array[troopIdx];
                this.BombardmentPhase(opponent, troopType, casualties, bombardmentDuration);
            }
        }
    }
    // Transition to bombardment phase
    // BOMBARDMENT PHASE
    private void BombardmentPhase(GroundBattleOpponent opponent, GroundBattleTroopType troopType, int casualties, float bombardmentDuration)
    {
        // Update current phase
        this.currentPhase = PhaseType.BombardmentPhase;

        // Destroy/Die units
        this.GetHitUnits(opponent, troopType, casualties, ref this.damagePhaseUnits);

        var pool = Services.GetService<IGameObjectPoolService>();

        // Instantiate a destruction animation for each unit
        for (int i = 0; i < this.damagePhaseUnits.Count; ++i)
        {
            var unit = this.damagePhaseUnits[i];

            // Maps value 0 to 1 and value 1 to 0, the side opposite the hit unit, which is passed
            // to the target as opponentOfAttackBonus.
            int opponentIndex = ((int)opponent + 1) % 2;
            GroundBattleOpponent opponentOfAttackBonus = (GroundBattleOpponent)opponentIndex;

            float flipCoef = (opponent == this.LocalOpponent) ? 1.0f : -1.0f;
            // The strike lands at the hit unit's Z but at a random X within the bombardment zone,
            // mirrored for the remote side as in spawning.
            var position = new Vector3(flipCoef * UnityEngine.Random.Range(ViewerConfig.BombardmentZoneXMin, ViewerConfig.BombardmentZoneXMax), 0.0f, unit.Tfm.position.z);

            
            // Instantiated without a parent and then moved under VFXContainer, where
            // ClearBattlefield looks for effects to recycle.
            var bombardmentTargetGo = pool.Instantiate(this.bombardmentTargetPrefab, position, Quaternion.identity, null, true);
            var bombardmentTargetTfm = bombardmentTargetGo.GetComponent<Transform>();
            bombardmentTargetTfm.SetParent(this.VFXContainer);
            var bombardmentTarget = bombardmentTargetGo.GetComponent<BombardmentTarget>();
            // The delay is a random fraction of the bombardment duration. Example: a duration of 4
            // s with a delay range of 0.25 to 0.5 gives 1 to 2 s.
            bombardmentTarget.Init(this.GroundBattleRenderer, opponentOfAttackBonus, bombardmentDuration * UnityEngine.Random.Range(ViewerConfig.BombardmentTargetDelayMin, ViewerConfig.BombardmentTargetDelayMax));

            var explosionGo = pool.Instantiate(this.bombardmentExplosionPrefab, position, Quaternion.identity, null, true);
            var explosionTfm = explosionGo.GetComponent<Transform>();
            explosionTfm.SetParent(this.VFXContainer);
            var bombardmentExplosion = explosionGo.GetComponent<BombardmentExplosion>();
            // The explosion receives the hit unit itself, with its own delay drawn the same way
            // from the explosion range.
            bombardmentExplosion.Init(this.GroundBattleRenderer, unit, bombardmentDuration * UnityEngine.Random.Range(ViewerConfig.BombardmentExplosionDelayMin, ViewerConfig.BombardmentExplosionDelayMax));
        }
    }

    // Transition to the damage phase
    // DAMAGE PHASE
    private void DamagePhase(GroundBattleBattleReportRound round, float damageDuration)
    {
        // Update current phase
        this.currentPhase = PhaseType.DamagePhase;

        for (int opponentIdx = 0; opponentIdx < this.opponents.Length; ++opponentIdx)
        {
            var opponent = this.opponents[opponentIdx];
            for (int troopIdx = 0; troopIdx < this.troopTypes.Length; ++troopIdx)
            {
                var troopType = this.troopTypes[troopIdx];
                // Casualties per side and troop type are the round's initial count minus its final
                // count. Example: 10 at the start and 7 at the end means 3 units are hit.
                int casualties = round.OpponentTroopTypeInitCounts[opponentIdx].Array[troopIdx] - round.OpponentTroopTypeFinalCounts[opponentIdx].Array[troopIdx];
                this.DamagePhase(opponent, troopType, casualties, damageDuration);
            }
        }
    }
    // Transition to the damage phase
    // DAMAGE PHASE
    private void DamagePhase(GroundBattleOpponent opponent, GroundBattleTroopType troopType, int casualties, float damageDuration)
    {
        // Update current phase
        this.currentPhase = PhaseType.DamagePhase;

        // Destroy/Die units
        this.GetHitUnits(opponent, troopType, casualties, ref this.damagePhaseUnits);
        // Hit each unit
        for (int i = 0; i < this.damagePhaseUnits.Count; ++i)
        {
            var unit = this.damagePhaseUnits[i];
            // Every chosen unit is hit with the same duration, which is the attack phase length
            // passed in by the coroutine.
            unit.Hit(damageDuration);
        }
    }

    // Pick the casualties among the units closest to the center
    private void GetHitUnits(GroundBattleOpponent opponent, GroundBattleTroopType troopType, int casualties, ref List<GroundBattleUnit> hitUnits)
    {
        // Fills hitUnits with up to casualties units of the given side and troop type. Zero or
        // negative casualties give an empty list, and more casualties than units give all of them.
        if (hitUnits == null)
        {
            hitUnits = new List<GroundBattleUnit>();
        }
        else
        {
            hitUnits.Clear();
        }

        this.GetUnits(opponent, troopType, ref this.hitUnitsPool);

        // Each pass scans the remaining candidates for the smallest absolute X and moves that unit
        // out of the pool, so picks go from the centre line outward and ties go to the earlier
        // unit. Example: X of 3, -1 and 2 with 2 casualties picks -1, then 2.
        for (int i = 0; i < casualties && this.hitUnitsPool.Count > 0; ++i)
        {
            // sort them
            int nearestUnitIndex = 0;
            float zAxeDiffMin = float.MaxValue;
            for (int sortIdx = 0; sortIdx < this.hitUnitsPool.Count; ++sortIdx)
            {
                var unit = this.hitUnitsPool[sortIdx];
                // Despite the variable's name, the distance measured is along X.
                var zAxeDiff = Mathf.Abs(unit.Tfm.position.x);
                if (zAxeDiff < zAxeDiffMin)
                {
                    nearestUnitIndex = sortIdx;
                    zAxeDiffMin = zAxeDiff;
                }
            }
            var hitUnit = this.hitUnitsPool[nearestUnitIndex];
            hitUnits.Add(hitUnit);
            this.hitUnitsPool.RemoveAt(nearestUnitIndex);
        }
    }

    /// <summary>
    /// Coroutine of a battle sequence
    /// </summary>
    private IEnumerator RunBattleCoroutine()
    {
        // play GroundBattleSpawnBegin sound
        this.PlayAudioMaterial(this.spawnAudioMaterial);

        // wait for delay before approach phase
        yield return new WaitForSeconds(ViewerConfig.FirstApproachPhaseDelay);

        // play GroundBattleApproachStart sound
        this.PlayAudioMaterial(this.firstApproachStartAudioMaterial);

        // APPROACH PHASE
        this.ApproachPhase(ViewerConfig.FirstApproachPhaseDuration);

        // BOMBARDMENT PHASE
        this.BombardmentPhase(this.battleReport.OpponentTroopTypeBombardmentCasualties, ViewerConfig.FirstApproachPhaseDuration);

        // wait for end of approach phase
        yield return new WaitForSeconds(ViewerConfig.FirstApproachPhaseDuration);

        // play GroundBattleApproachEnd sound
        this.PlayAudioMaterial(this.firstApproachEndAudioMaterial);

        // wait for delay before first round
        yield return new WaitForSeconds(ViewerConfig.FirstAttackPhaseDelay);

        // Create rounds of attack and damage
        int roundIndex = 0;
        // Timeline so far: spawn sound, FirstApproachPhaseDelay, then approach and bombardment
        // together over FirstApproachPhaseDuration, the end sound and FirstAttackPhaseDelay. With
        // RoundsCount at zero, the loop is skipped and the sequence goes straight to the exit
        // delay. WaitForSeconds uses scaled time, so the tester's time scale speeds up or pauses
        // the whole sequence.
        while (roundIndex < this.battleReport.RoundsCount)
        {
            Diagnostics.Log("{0}: Round#{1}", Time.time, roundIndex + 1);
            // play GroundBattleRoundBegin sound
            this.PlayAudioMaterial(this.roundAudioMaterial);

            // if round == 0 => approach phase already occurred 
            if(roundIndex > 0)
            {
                // play GroundBattleApproachStart sound
                this.PlayAudioMaterial(this.roundApproachStartAudioMaterial);

                // APPROACH PHASE
                this.ApproachPhase(ViewerConfig.RoundApproachPhaseDuration);

                // wait for end of approach phase
                yield return new WaitForSeconds(ViewerConfig.RoundApproachPhaseDuration);

                // play GroundBattleApproachEnd sound
                this.PlayAudioMaterial(this.roundApproachEndAudioMaterial);
            }

            // Rounds is indexed by the loop counter, so it is expected to hold at least
            // RoundsCount entries.
            var round = this.battleReport.Rounds[roundIndex];

            // play GroundBattleAssaultBegin sound
            this.PlayAudioMaterial(this.attackStartAudioMaterial);

            // ATTACK PHASE
            this.AttackPhase(ViewerConfig.AttackPhaseDuration);
            // DAMAGE PHASE
            this.DamagePhase(round, ViewerConfig.AttackPhaseDuration);


            // wait for end of attack phase
            yield return new WaitForSeconds(ViewerConfig.AttackPhaseDuration);

            // play GroundBattleAssaultEnd sound
            this.PlayAudioMaterial(this.attackEndAudioMaterial);

            // No delay follows the last round; ExitBattleDelay takes its place.
            if (roundIndex < this.battleReport.RoundsCount - 1)
            {
                // wait a short moment
                yield return new WaitForSeconds(ViewerConfig.NextRoundDelay);
            }
            roundIndex++;
        }

        // wait a short time
        yield return new WaitForSeconds(ViewerConfig.ExitBattleDelay);

        // play GroundBattleTransitionEnd sound
        this.PlayAudioMaterial(this.exitAudioMaterial);

        // exit viewer
        this.Exit(false);
    }
    #endregion

    #region Sound
    /// <summary>
    /// Ignores a null material. The audio service is looked up on first need and cached; while no
    /// service exists, sounds are skipped without error.
    /// </summary>
    public void PlayAudioMaterial(AudioMaterial audioMaterial)
    {
        if (audioMaterial == null)
        {
            return;
        }
        if (this.audioManager == null)
        {
            this.audioManager = Services.GetService<IAudioService>();
        }
        if (this.audioManager != null)
        {
            this.audioManager.Post2DEvent(audioMaterial);
        }
    }
    #endregion

    #region Debug
    /// <summary>
    /// Escape or a right click exits the viewer at any time, through the same Exit path the
    /// coroutine takes at its end.
    /// </summary>
    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape)
        || Input.GetMouseButtonDown(1))
        {
            this.Exit();
        }
    }
    #endregion
}

/// <summary>
/// Carries no data; receivers learn only that the viewer exited.
/// </summary>
public class GroundBattleViewerExitedEventArgs : EventArgs
{
}
