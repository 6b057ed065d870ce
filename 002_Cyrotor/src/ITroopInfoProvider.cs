/*
 * Exposes a ground troop type's health, damage range, manpower cost, its multipliers against
 * infantry, tanks and planes, and its improvement and population destruction bonuses.
 */
using Cyrotor.Unity.Simulation;
public interface ITroopInfoProvider
{
  GroundBattleTroopType TroopType
  {
    get;
  }

  float MaxHealth
  {
    get;
  }

  float MinDamage
  {
    get;
  }

  float MaxDamage
  {
    get;
  }

  float ManPowerCost
  {
    get;
  }

  float MultiplierAgainstInfantry
  {
    get;
  }

  float MultiplierAgainstTank
  {
    get;
  }

  float MultiplierAgainstPlane
  {
    get;
  }

  float ImprovementDestructionBonus
  {
    get;
  }

  float PopulationDestructionBonus
  {
    get;
  }
}
