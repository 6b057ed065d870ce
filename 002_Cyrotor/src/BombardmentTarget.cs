/*
 * Declares a GroundBattleVFX subtype that adds no members of its own.
 */
using Cyrotor;
using UnityEngine;

public class BombardmentTarget : GroundBattleVFX
{
}
