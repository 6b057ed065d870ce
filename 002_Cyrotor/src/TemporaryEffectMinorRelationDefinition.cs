/*
 * Definition whose effects are relation effects bound to the major empire passed as the first
 * parameter; with no parameters it logs an error and returns null.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xml;
using System;
using System.Linq;

public class TemporaryEffectMinorRelationDefinition : TemporaryEffectDefinition
{
  public override TemporaryEffect CreateTemporaryEffect(SimulationObjectWrapper context, float durationMultiplier, params object[] parameters)
  {
    if (parameters.Length == 0)
    {
      Diagnostics.LogError("Cannot create a TemporaryEffectRelation without the empire parameter");
      return null;
    }
    MajorEmpire empire = parameters[0] as MajorEmpire;
    return new TemporaryEffectRelation(this, context, durationMultiplier, empire.Index);
  }
}
