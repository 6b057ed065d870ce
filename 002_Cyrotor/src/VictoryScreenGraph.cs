/*
 * Plots one empire's history of a chosen statistic as a polyline across all turns. Bind spreads
 * the points evenly along X. AddFigure reads a figure's per-turn values from the turn snapshots
 * into a cached array and widens the caller's min and max. SetCurrentFigure maps the cached values
 * into 0..1 on Y against a shared range and animates the line to them.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class VictoryScreenGraph : GuiBehaviour
{
	public AgePrimitivePolyline Polyline;

	public float BaseThickness = 0.7f;

	public float HighlightThickness = 1.4f;

	public float AnimationDuration = 0.5f;

	/// <summary>
	/// Per-turn values of each added figure, kept until Unbind.
	/// </summary>
	private Dictionary<StaticString, float[]> rawValues = new Dictionary<StaticString, float[]>();

	private int turnCount = -1;

	private bool highlighted;

	private StaticString empireName;

	private Snapshot snapshot;

	public bool Highlighted
	{
		get
		{
			return this.highlighted;
		}
		set
		{
			if (this.highlighted != value)
			{
				this.highlighted = value;
				this.Polyline.PolylineRenderer.Thickness = (this.highlighted ? this.HighlightThickness : this.BaseThickness);
			}
		}
	}

	/// <summary>
	/// At least two turns are required because X is divided by turnCount - 1; with five turns the
	/// points sit at 0, 0.25, 0.5, 0.75 and 1.
	/// </summary>
	public void Bind(OfflineEmpire empire, Snapshot gameSnapshot, int turnCount)
	{
		Gui.Assert(turnCount > 1);
		this.empireName = empire.Name;
		this.snapshot = gameSnapshot;
		this.turnCount = turnCount;
		this.Polyline.PolylineRenderer.Color = empire.Color;
		this.Polyline.Resize(this.turnCount);
		Vector2[] points = this.Polyline.Points;
		for (int i = 0; i < this.turnCount; i++)
		{
			points[i].x = i / (float)(this.turnCount - 1);
			points[i].y = 0f;
		}
		this.Polyline.ApplyPoints(this.turnCount, 0f);
	}

	public void Unbind()
	{
		this.empireName = null;
		this.snapshot = null;
		this.rawValues.Clear();
		this.turnCount = -1;
	}

	/// <summary>
	/// Requires a prior Bind; adding the same figure again reuses its array and refills it.
	/// </summary>
	public void AddFigure(StaticString figureName, ref float minValue, ref float maxValue)
	{
		Gui.Assert(this.turnCount > 0);
		float[] values = null;
		if (!this.rawValues.TryGetValue(figureName, out values))
		{
			values = new float[this.turnCount];
			this.rawValues.Add(figureName, values);
		}
		this.BuildValues(figureName, ref values, ref minValue, ref maxValue);
	}

	public void SetCurrentFigure(StaticString figureName, float minValue, float maxValue)
	{
		Gui.Assert(this.rawValues.ContainsKey(figureName));
		float valueRange = maxValue - minValue;
		float[] figureValues = this.rawValues[figureName];
		Vector2[] points = this.Polyline.Points;
		for (int i = 0; i < this.turnCount; i++)
		{
			// Y is inverted after normalising: with a range of 0..200, a value of 50 normalises to
			// 0.25 and is placed at 0.75.
			float normalizedValue = (figureValues[i] - minValue) / valueRange;
			points[i].y = 1f - normalizedValue;
		}
		this.Polyline.ApplyPoints(this.turnCount, this.AnimationDuration);
	}

	private void BuildValues(StaticString figureName, ref float[] values, ref float minValue, ref float maxValue)
	{
		Array.Clear(values, 0, values.Length);
		for (int i = 0; i < this.turnCount; i++)
		{
			string snapshotName = string.Format(GameStatisticsManager.TurnSnapshotId, i);
			Snapshot snapshot = null;
			Snapshot empireSnapshot = null;
			float value = 0f;
			// A missing turn or empire snapshot leaves that turn at 0 and keeps it out of min and
			// max. A failed figure read only logs a warning; the value it produced is still stored
			// and counted.
			if (!this.snapshot.TryGetSnapshot(snapshotName, out snapshot))
			{
				Gui.LogWarning("No data for {0}", new object[]
				{
					snapshotName
				});
			}
			else if (!snapshot.TryGetSnapshot(this.empireName, out empireSnapshot))
			{
				Gui.LogWarning("No data for {0}", new object[]
				{
					this.empireName
				});
			}
			else
			{
				if (!empireSnapshot.TryRead(figureName, out value))
				{
					Gui.LogWarning("No data for {0}", new object[]
					{
						figureName
					});
				}
				values[i] = value;
				minValue = Mathf.Min(minValue, value);
				maxValue = Mathf.Max(maxValue, value);
			}
		}
	}
}
