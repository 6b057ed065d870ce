/*
 * Ground battle visual effect that adds nothing to GroundBattleVFX.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class GroundBattleImpact : GroundBattleVFX
{
}
