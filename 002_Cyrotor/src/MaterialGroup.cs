/*
 * A ScriptableObject asset that holds one source material and a list of destination materials,
 * editable in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialGroup : ScriptableObject
{
	public Material Source;

	public List<Material> Destinations = new List<Material>();

	public MaterialGroup()
	{
	}
}
