/*
 * Render data for a sun: it adds a galaxy color and intensity to the base planetoid data, and its
 * constructor passes every argument through.
 */
using Cyrotor;
using System;
using UnityEngine;

public class SunToRender : AbstractPlanetoidToRender
{
	public Color GalaxyColor;
	public float GalaxyIntensity;
	
	public SunToRender(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, int materialType, PrimitiveLayer.Index layerIndex)
		: base(position, axis, orthogonalAxis, radius, materialType, layerIndex)
	{ }
}
