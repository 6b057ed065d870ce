/*
 * Checks a diplomatic condition between a providing empire and a receiving empire, and exposes its
 * flags.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using System;
public interface ISimpleDiplomaticPrerequisite
{
  string[] Flags{ get; }

  bool Check(Empire empireWhichProvides, Empire empireWhichReceives);
}
