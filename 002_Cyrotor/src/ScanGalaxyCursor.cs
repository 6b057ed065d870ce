/*
 * Galaxy cursor whose constructor limits hit tests to the single layer named by
 * GalaxyCursor.ScanLayerName; everything else is inherited.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Game;

public class ScanGalaxyCursor : GalaxyCursor
{
	public ScanGalaxyCursor()
	{
		base.LayerMask = 1 << UnityEngine.LayerMask.NameToLayer(GalaxyCursor.ScanLayerName);
	}
}
