/*
 * An asset that maps names to LOD range values, read through GetRangeValue.
 */
using System;
using Cyrotor.Unity.Graphics;

using UnityEngine;
public class LodRangeDataPreset : HxFxScriptableObject
{
	[Serializable]
	private struct RangeElement
	{
		public string Name;
		public float Value;
		public RangeElement(string name, float value)
		{
			this.Name = name;
			this.Value = value;
		}
	}
	[SerializeField]
	private LodRangeDataPreset.RangeElement[] rangeElements = new LodRangeDataPreset.RangeElement[0];
	/// <summary>
	/// Linear, case-sensitive search. The first element with the name wins, and an unknown name
	/// yields 0.
	/// </summary>
	public float GetRangeValue(string rangeName)
	{
		int elementCount = this.rangeElements.Length;
		for (int i = 0; i < elementCount; i++)
		{
			if (this.rangeElements[i].Name == rangeName)
			{
				return this.rangeElements[i].Value;
			}
		}
		return 0f;
	}
}
