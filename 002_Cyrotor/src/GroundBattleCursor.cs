/*
 * Cursor limited to the ground-battle target layer: its constructor builds a one-bit mask from
 * LayerName and enables TraverseAll.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Runtime;

public class GroundBattleCursor : Cyrotor.Unity.View.Cursor
{
	public static StaticString LayerName = "GroundBattleCursorTarget";

	public GroundBattleCursor()
	{
		base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(LayerName);

		TraverseAll = true;
	}
}
