/*
 * Draws a set of simulation property values as a circular chart, one arc sector per property, and
 * places each duplet's label group at the middle of its sector. Refresh first lets the base class
 * fill the value rows, then reads every property from the location. It raises small values to a
 * minimum share and hands out the angle range in order from StartAngle. RegisterSymbols tints each
 * duplet's line and arc with the color named after its property.
 */
using System;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class FidsiCircularEnumerator : FidsiEnumerator
{
	public float StartAngle;

	public float EndAngle = -180f;

	public float MinSectorAngle = 30f;

	public float DupletGroupDistance = 1f;

	public FidsiCircularEnumerator()
	{
	}

	public override void Refresh(Cyrotor.Unity.Simulation.SimulationObject location)
	{
		base.Refresh(location);
		float angleRange = this.EndAngle - this.StartAngle;
		float total = 0f;
		float[] values = new float[this.fidsiProperties.Count];
		float maxValue = -1f;
		int maxIndex = 0;
		for (int i = 0; i < this.fidsiProperties.Count; i++)
		{
			Game.Assert(location.ContainsProperty(this.fidsiProperties[i].Name), string.Format("Could not retrieve property '{0}' on '{1}'", this.fidsiProperties[i], location));
			values[i] = location.GetPropertyValue(this.fidsiProperties[i].Name);
			total += values[i];
			if (values[i] > maxValue)
			{
				maxValue = values[i];
				maxIndex = i;
			}
		}
		// This is the value whose share of the total would cover MinSectorAngle of the range. For
		// example, with a total of 120, MinSectorAngle 30 and a range of -180, the result is 120 *
		// 30 / 180 = 20.
		float minValue = total * this.MinSectorAngle / Mathf.Abs(angleRange);
		for (int j = 0; j < this.fidsiProperties.Count; j++)
		{
			// A raised value also raises the total, so every later share is computed against the
			// enlarged sum.
			if (values[j] < minValue)
			{
				float missing = minValue - values[j];
				total += missing;
				values[j] += missing;
			}
		}
		float startAngle = this.StartAngle;
		for (int k = 0; k < this.fidsiProperties.Count; k++)
		{
			FidsiCircularDuplet component = this.FidsiGroup.Children[k].GetComponent<FidsiCircularDuplet>();
			Game.AssertNotNull(component);
			// If the total is zero or less, the range is split evenly. Otherwise each sector gets
			// its share of the range, and its sign follows the range: negative for the default
			// -180.
			float sectorAngle = (total <= 0f ? angleRange / this.fidsiProperties.Count : values[k] / total * angleRange);
			// With a negative sector, the start and end are swapped so that MinAngle stays at or
			// below MaxAngle. For example, a start of 0 and a sector of -60 give MinAngle -60 and
			// MaxAngle 0.
			component.Arc.MinAngle = (sectorAngle > 0f ? startAngle : startAngle + sectorAngle);
			component.Arc.MaxAngle = (sectorAngle > 0f ? startAngle + sectorAngle : startAngle);
			component.Arc.Thickness = (k == maxIndex ? 2f : 1.5f);
			component.Line.Angle = (component.Arc.MaxAngle + component.Arc.MinAngle) / 2f;
			component.Arc.Thickness = (k == maxIndex ? 2f : 1.5f);
			// Turns the mid angle, shifted by -90 degrees, into radians. An angle of 90 gives d =
			// 0, so the group is placed at CenterX = (0.5 + DupletGroupDistance) * Width and at
			// CenterY = 0.5 * Height.
			double d = (double)((component.Line.Angle - 90f) / 180f) * 3.141592653589793;
			component.DupletGroup.CenterX = (0.5f + (float)Math.Cos(d) * this.DupletGroupDistance) * component.AgeTransform.Width;
			component.DupletGroup.CenterY = (0.5f + (float)Math.Sin(d) * this.DupletGroupDistance) * component.AgeTransform.Height;
			startAngle += sectorAngle;
		}
	}

	protected override void RegisterSymbols()
	{
		base.RegisterSymbols();
		for (int i = 0; i < this.fidsiProperties.Count; i++)
		{
			FidsiCircularDuplet component = this.FidsiGroup.Children[i].GetComponent<FidsiCircularDuplet>();
			Color color = Gui.GetColor(this.fidsiProperties[i].Name, false);
			component.Line.TintColor = color;
			component.Arc.TintColor = color;
		}
	}
}
