/*
 * Galaxy cursor limited to the star system management target layer, with TraverseAll enabled in
 * its constructor.
 */
using Cyrotor;
using Cyrotor.Unity.View;
using UnityEngine;

public class StarSystemCursor : GalaxyCursor
{
	public static StaticString LayerName = "StarSystemManagementCursorTarget";

	public StarSystemCursor()
	{
		base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(LayerName);
		TraverseAll = true;
	}
}
