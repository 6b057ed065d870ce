/*
 * Implements ILodService with one range value per LodContextIndex value, taken from the preset
 * matching the current quality level. Load builds the tables, fills them and registers the
 * instance as a service. Update refills the tables when the quality level changes, and Unload
 * clears them and unregisters.
 */
using System;
using Cyrotor.Unity.Graphics;

using UnityEngine;
public class LodServiceImplementation : ILodService, IGraphicsService, Cyrotor.Unity.Framework.IService
{
	private LodRangeDataPreset[] lodRangeDataPresets;
	private int[] lodContextValues;
	private string[] lodContextNames;
	private float[] lodRangeValues;
	[NonSerialized]
	private bool loaded;
	private int currentQualityLevel = -1;
	public LodServiceImplementation(LodRangeDataPreset[] lodRangeDataPresets)
	{
		// The array is copied, so later changes to the caller's array do not affect preset
		// selection, but the preset objects are shared.
		this.lodRangeDataPresets = new LodRangeDataPreset[lodRangeDataPresets.Length];
		for (int i = 0; i < lodRangeDataPresets.Length; i++)
		{
			this.lodRangeDataPresets[i] = lodRangeDataPresets[i];
		}
		this.Load();
	}
	public void Unload()
	{
		if (!this.loaded)
		{
			return;
		}
		this.loaded = false;
		this.currentQualityLevel = -1;
		this.lodContextValues = null;
		this.lodContextNames = null;
		this.lodRangeValues = null;
		Services.RemoveService<ILodService>(0, this);
	}
	public void Update()
	{
		int qualityLevel = QualitySettings.GetQualityLevel();
		if (qualityLevel != this.currentQualityLevel)
		{
			this.SetCurrentQualityLevel(qualityLevel);
		}
	}
	int ILodService.RangeDataSize()
	{
		return this.lodRangeValues.Length;
	}
	/// <summary>
	/// Copies the first min(range count, count) values into rangeDatas from offset on and returns
	/// that number. For example, 5 ranges with count 3 copy 3.
	/// </summary>
	int ILodService.FillRangeData(float[] rangeDatas, int offset, int count)
	{
		int rangeCount = this.lodRangeValues.Length;
		int copiedCount = (rangeCount < count) ? rangeCount : count;
		for (int i = 0; i < copiedCount; i++)
		{
			rangeDatas[offset + i] = this.lodRangeValues[i];
		}
		return copiedCount;
	}
	float ILodService.GetRange(int lodContext)
	{
		return this.lodRangeValues[lodContext];
	}
	private void SetCurrentQualityLevel(int qualityLevel)
	{
		// Levels past the last preset use the last one: with 3 presets, quality level 5 picks
		// preset 2. At least one preset is required.
		int presetIndex = (qualityLevel < this.lodRangeDataPresets.Length) ? qualityLevel : (this.lodRangeDataPresets.Length - 1);
		LodRangeDataPreset lodRangeDataPreset = this.lodRangeDataPresets[presetIndex];
		for (int i = 0; i < this.lodRangeValues.Length; i++)
		{
			this.lodRangeValues[i] = 0f;
		}
		for (int j = 0; j < this.lodContextNames.Length; j++)
		{
			this.lodRangeValues[this.lodContextValues[j]] = lodRangeDataPreset.GetRangeValue(this.lodContextNames[j]);
		}
		this.currentQualityLevel = qualityLevel;
	}
	private void Load()
	{
		Array contextIndexValues = Enum.GetValues(typeof(LodContextIndex));
		this.lodContextValues = new int[contextIndexValues.Length];
		int maxContextValue = -1;
		for (int i = 0; i < this.lodContextValues.Length; i++)
		{
			int contextValue = (int)contextIndexValues.GetValue(i);
			this.lodContextValues[i] = contextValue;
			maxContextValue = ((contextValue <= maxContextValue) ? maxContextValue : contextValue);
		}
		// The array is sized by the largest enum value, not the member count, so GetRange can
		// index by value.
		this.lodRangeValues = new float[maxContextValue + 1];
		// GetNames and GetValues list members in the same order, so name j pairs with value j in
		// SetCurrentQualityLevel.
		this.lodContextNames = Enum.GetNames(typeof(LodContextIndex));
		this.SetCurrentQualityLevel(QualitySettings.GetQualityLevel());
		Services.AddService<ILodService>(0, this);
		this.loaded = true;
	}
}
