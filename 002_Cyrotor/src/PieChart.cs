/*
 * Turns a list of values into cumulative start and end angles and keeps the titles, icons and
 * colors for the 2D slices. It also mirrors the same data into an optional 3D pie chart. The 3D
 * chart is cleared and rebuilt only when the values, colors or icons differ from its current
 * sectors, so repeated identical calls do not restart its animation.
 */
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using UnityEngine;

public class PieChart : Cyrotor.Unity.Framework.Behaviour
{
	public Transform PieSlicePrefab;

	public AgeTransform AgeTransform;

	public Senate3DPieChart PieChart3D;

	private List<float> minAngles = new List<float>();

	private List<float> maxAngles = new List<float>();

	private List<string> titles = new List<string>();

	private List<Texture2D> icons = new List<Texture2D>();

	private List<Color> colors = new List<Color>();

	public int HoverSectorIndex
	{
		get
		{
			// With no 3D chart attached, there is no hover, and the value -1 stands for that.
			return (!(PieChart3D != null)) ? (-1) : PieChart3D.HoverSectorIndex;
		}
		set
		{
			if (PieChart3D != null)
			{
				PieChart3D.HoverSectorIndex = value;
			}
		}
	}

	public void SetContent(List<float> values, List<string> titles, List<Texture2D> icons, List<Color> colors)
	{
		Gui.AssertNotNull(values);
		Gui.Assert(values.Count > 0);
		float total = 0f;
		for (int i = 0; i < values.Count; i++)
		{
			total += values[i];
		}
		minAngles.Clear();
		maxAngles.Clear();
		float currentAngle = 0f;
		for (int j = 0; j < values.Count; j++)
		{
			minAngles.Add(currentAngle);
			// Each sector's start is the previous sector's end, and its sweep is its share of 360.
			// For values 1 and 3 (total 4), sector 0 spans 0 to 90 and sector 1 spans 90 to 360.
			maxAngles.Add(currentAngle = currentAngle + 360f * (values[j] / total));
			currentAngle = maxAngles[j];
		}
		// The caller's lists are stored by reference, so RefreshPieSlice reads whatever they hold
		// at that moment. It indexes them with the same index used for the angle lists.
		this.titles = titles;
		this.icons = icons;
		this.colors = colors;
		SetContent3D(values, icons, colors);
	}

	public void FlushContent()
	{
		minAngles.Clear();
		maxAngles.Clear();
		// After flushing, RefreshPieSlice has no titles, icons or colors to read until SetContent
		// runs again.
		titles = null;
		icons = null;
		colors = null;
		if (PieChart3D != null)
		{
			PieChart3D.Clear();
		}
	}

	private void RefreshPieSlice(AgeTransform tableItem, float value, int index)
	{
		PieSlice component = tableItem.GetComponent<PieSlice>();
		if (component != null)
		{
			component.Refresh(minAngles[index], maxAngles[index], value, titles[index], icons[index], colors[index]);
		}
	}

	private void SetContent3D(List<float> values, List<Texture2D> icons, List<Color> colors)
	{
		if (PieChart3D == null || !IsContentDifferent(values, icons, colors))
		{
			return;
		}
		PieChart3D.Clear();
		// The viewport is forced to update before any sectors are added, right after the clear.
		PieChart3D.ForceViewportUpdate();
		for (int i = 0; i < values.Count; i++)
		{
			PieChart3D.AddSector(values[i], icons[i], colors[i]);
		}
		PieChart3D.PlayStartAnim();
	}

	private bool IsContentDifferent(List<float> values, List<Texture2D> icons, List<Color> colors)
	{
		// The count is checked first so that the per-sector loop never indexes past the end of
		// values. Icons and colors must be at least as long as values.
		if (values.Count != PieChart3D.SectorCount)
		{
			return true;
		}
		for (int i = 0; i < PieChart3D.SectorCount; i++)
		{
			Senate3DPieChart.PieSectorInfo sectorInfo = PieChart3D.GetSectorInfo(i);
			if (sectorInfo.Percentage != values[i])
			{
				return true;
			}
			if (sectorInfo.BaseColor != colors[i])
			{
				return true;
			}
			if (sectorInfo.Icon != icons[i])
			{
				return true;
			}
		}
		return false;
	}
}
