/*
 * For every pair of major empires, counts how many of each side's colonized systems the other
 * influences. It also sums a border friction value from systems whose influence radii overlap,
 * then writes both values on each side's diplomatic object toward the other, with opposite signs.
 * At client end of turn it asks each foreign affairs department to refresh base pressure, check
 * synchronization and compute pressure. LoadGame must run first, because it builds the per-empire
 * department arrays, indexed like game.Empires over the major empires, that both service methods
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class DiplomaticPressureManager : GameAncillary, IDiplomaticPressureService, IService
  {
    private DepartmentOfForeignAffairs[] departmentsOfForeignAffairs;
    private DepartmentOfTheInterior[] departmentsOfTheInterior;
    private IInfluenceService influenceService;
    private IColonizedStarSystemRepositoryService systemsService;
	
	public DiplomaticPressureManager()
	{
    }
    /// <summary>
    /// Visits each unordered pair i &lt; j once; with zero or one major empire, only the final
    /// refresh runs.
    /// </summary>
    void IDiplomaticPressureService.RefreshSystemsValues()
    {
      List<ColonizedStarSystem> colonizedStarSystemList = new List<ColonizedStarSystem>();
      for (int index1 = 0; index1 < this.departmentsOfTheInterior.Length - 1; ++index1)
      {
        Empire empire1 = this.Game.Empires[index1];
        DepartmentOfTheInterior departmentOfTheInterior1 = this.departmentsOfTheInterior[index1];
        DepartmentOfForeignAffairs foreignAffairs1 = this.departmentsOfForeignAffairs[index1];
        for (int index2 = index1 + 1; index2 < this.departmentsOfTheInterior.Length; ++index2)
        {
          Empire empire2 = this.Game.Empires[index2];
          DepartmentOfTheInterior departmentOfTheInterior2 = this.departmentsOfTheInterior[index2];
          DepartmentOfForeignAffairs foreignAffairs2 = this.departmentsOfForeignAffairs[index2];
          // Net influence from empire1's view: minus one for each empire1 system that empire2
          // influences, plus one for each empire2 system that empire1 influences. Example: 1 and 3
          // such systems give 2.
          int systemsUnderInfluence = 0;
          float borderFriction = 0.0f;
          // Collects the empire1 systems that empire2 does not influence; only these take part in
          // friction.
          colonizedStarSystemList.Clear();
          for (int index3 = 0; index3 < departmentOfTheInterior1.ColonizedStarSystems.Count; ++index3)
          {
            ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior1.ColonizedStarSystems[index3];
            if (colonizedStarSystem.SystemWhichInfluences != null && colonizedStarSystem.SystemWhichInfluences.Empire == empire2)
              --systemsUnderInfluence;
            else
              colonizedStarSystemList.Add(colonizedStarSystem);
          }
          for (int index3 = 0; index3 < departmentOfTheInterior2.ColonizedStarSystems.Count; ++index3)
          {
            ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior2.ColonizedStarSystems[index3];
            if (colonizedStarSystem.SystemWhichInfluences != null && colonizedStarSystem.SystemWhichInfluences.Empire == empire1)
            {
              ++systemsUnderInfluence;
            }
            else
            {
              // Each empire2 system that empire1 does not influence is checked against every
              // collected empire1 system. The two overlap when their distance is less than the sum
              // of their radii, and each overlap adds empire1's points minus empire2's. Example:
              // radii 5 and 4 at distance 8 overlap, so points 10 and 6 add 4.
              float systemRadius = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceRadius);
              float? systemPoints = new float?();
              for (int index4 = 0; index4 < colonizedStarSystemList.Count; ++index4)
              {
                ColonizedStarSystem empire1System = colonizedStarSystemList[index4];
                float distance = (empire1System.GalaxyPosition - colonizedStarSystem.GalaxyPosition).Magnitude;
                float empire1SystemRadius = empire1System.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceRadius);
                if ((double) distance < (double) empire1SystemRadius + (double) systemRadius)
                {
                  float? cachedSystemPoints = systemPoints;
                  float? resolvedSystemPoints;
                  if (cachedSystemPoints.HasValue)
                  {
                    resolvedSystemPoints = systemPoints;
                  }
                  else
                  {
                    // The empire2 system's points are read once, on its first overlap, and reused
                    // for later overlaps.
                    systemPoints = new float?(colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemEmpirePoint));
                    resolvedSystemPoints = systemPoints;
                  }
                  float systemPointsValue = resolvedSystemPoints.Value;
                  borderFriction += empire1System.GetPropertyValue(SimulationProperties.StarSystem.NetSystemEmpirePoint) - systemPointsValue;
                }
              }
            }
          }
          // Opposite signs give each side the same balance from its own view: 2 and 4 for empire1
          // become -2 and -4 for empire2.
          SimulationObjectWrapper diplomaticEmpireSimulationObject1 = foreignAffairs1.GetDiplomaticEmpireSimulationObject(foreignAffairs2.Empire.Index);
          global::Game.AssertNotNull(diplomaticEmpireSimulationObject1);
          diplomaticEmpireSimulationObject1.SetPropertyBaseValue(SimulationProperties.Diplomacy.SystemsUnderInfluence, (float) systemsUnderInfluence);
          diplomaticEmpireSimulationObject1.SetPropertyBaseValue(SimulationProperties.Diplomacy.SystemsBorderFrictionValue, borderFriction);
          SimulationObjectWrapper diplomaticEmpireSimulationObject2 = foreignAffairs2.GetDiplomaticEmpireSimulationObject(foreignAffairs1.Empire.Index);
          global::Game.AssertNotNull(diplomaticEmpireSimulationObject2);
          diplomaticEmpireSimulationObject2.SetPropertyBaseValue(SimulationProperties.Diplomacy.SystemsUnderInfluence, (float) -systemsUnderInfluence);
          diplomaticEmpireSimulationObject2.SetPropertyBaseValue(SimulationProperties.Diplomacy.SystemsBorderFrictionValue, -borderFriction);
        }
      }
      // Refreshed after every pair is written, so each object takes in all the base values set by
      // this call.
      for (int index = 0; index < this.departmentsOfForeignAffairs.Length; ++index)
      {
        DepartmentOfForeignAffairs foreignAffairs = this.departmentsOfForeignAffairs[index];
        foreignAffairs.DiplomacySimulationObject.Refresh(false);
      }
    }
    /// <summary>
    /// Each step finishes for every empire before the next step starts for any of them.
    /// </summary>
    void IDiplomaticPressureService.ClientEndTurn()
    {
      for (int index = 0; index < this.departmentsOfForeignAffairs.Length; ++index)
        this.departmentsOfForeignAffairs[index].RefreshBasePressureOnOtherEmpires();
      for (int index = 0; index < this.departmentsOfForeignAffairs.Length; ++index)
        this.departmentsOfForeignAffairs[index].CheckPressureSynchronizationState();
      for (int index = 0; index < this.departmentsOfForeignAffairs.Length; ++index)
        this.departmentsOfForeignAffairs[index].ComputePressure();
    }
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
      yield return base.BindServices(serviceContainer);

      // The callback stores the service; the assert requires it to be set before the handler is
      // subscribed.
      yield return this.BindService<IInfluenceService>(service => this.influenceService = service);
      global::Game.AssertNotNull(this.influenceService);
      this.influenceService.InfluenceUpdated += new EventHandler(this.InfluenceService_InfluenceUpdated);
      serviceContainer.AddService<IDiplomaticPressureService>(this);
    }
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
      base.UnbindServices(serviceContainer);
      if (this.influenceService != null)
      {
        // Removes the same handler that BindServices added, then drops the reference.
        this.influenceService.InfluenceUpdated -= new EventHandler(this.InfluenceService_InfluenceUpdated);
        this.influenceService = null;
      }
      serviceContainer.RemoveService<IDiplomaticPressureService>();
    }
    public override IEnumerator LoadGame(Game game)
    {
      yield return base.LoadGame(game);

      // Only the first MajorEmpiresCount entries of game.Empires get departments, which is why
      // RefreshSystemsValues can index game.Empires with the same pair indices.
      this.departmentsOfForeignAffairs = new DepartmentOfForeignAffairs[game.MajorEmpiresCount];
      this.departmentsOfTheInterior = new DepartmentOfTheInterior[this.departmentsOfForeignAffairs.Length];
      for (int index = 0; index < this.departmentsOfForeignAffairs.Length; ++index)
      {
        this.departmentsOfForeignAffairs[index] = game.Empires[index].GetAgency<DepartmentOfForeignAffairs>();
        this.departmentsOfTheInterior[index] = game.Empires[index].GetAgency<DepartmentOfTheInterior>();
      }
    }
    protected override void Releasing()
    {
      this.departmentsOfForeignAffairs = null;
      this.departmentsOfTheInterior = null;
      base.Releasing();
    }
    private void InfluenceService_InfluenceUpdated(object sender, EventArgs e)
    {
    }
}
