using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Audio.Emitter;
using Cyrotor.Unity.Audio.Mixer;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Code.SerializableTypes;
using UnityEngine;

/// <summary>
/// Adds nothing to GroundBattleVFX. It only gives impacts their own component type.
/// </summary>
public class GroundBattleImpact : GroundBattleVFX
{
}
