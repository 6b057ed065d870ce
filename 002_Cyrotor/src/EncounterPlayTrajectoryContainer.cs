/*
 * Draws the schematic trajectory curves of up to three flotillas of an encounter group. It keeps a
 * list of curve instances that are reused by index and hidden rather than destroyed. Curve shapes
 * come from a named trajectory definition collection, loaded from the database on first use and
 * reloaded when the name changes. BuildTrajectory binds a curve to the leader's colour before
 * building its shape.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Collections.Generic;
using UnityEngine;

public class EncounterPlayTrajectoryContainer : EncounterPlayContainer
{
	#region Fields
	private EncounterPlayTrajectoryDefinitionCollection trajectoryDefinitionCollection;

	[SerializeField]
	private string trajectoryCollectionName = "Preview";
	public Transform TrajectoryPrefab;
	public GuiCurvedLineRenderer CurvedLineRenderer;

	private List<EncounterPlayTrajectoryCurve> curves = new List<EncounterPlayTrajectoryCurve>();
	#endregion

	#region Properties
	public EncounterPlayTrajectoryDefinitionCollection TrajectoryDefinitionCollection
	{
		get
		{
			// A database miss leaves the collection null, so the next read tries loading again.
			if (this.trajectoryDefinitionCollection == null)
			{
				this.LoadCollection();
			}
			return this.trajectoryDefinitionCollection;
		}
	}

	public string TrajectoryCollectionName
	{
		get
		{
			return this.trajectoryCollectionName;
		}
		set
		{
			if (this.trajectoryCollectionName != value)
			{
				this.trajectoryCollectionName = value;
				this.LoadCollection();
			}
		}
	}

	public Rect ContainerRect
	{
		get
		{
			if (this.CurvedLineRenderer == null || this.CurvedLineRenderer.AgeTransform == null)
			{
				// Without a renderer or its transform, this gives a zero-sized rectangle.
				return new Rect(0, 0, 0, 0);
			}
			return this.CurvedLineRenderer.AgeTransform.GetGlobalPosition();
		}
	}
	#endregion

	#region Methods
	public override void Bind(GuiWindow client, EncounterPlayScreen3D screen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition = null, string tutorialKeyPrefix = null)
	{
		base.Bind(client, screen3D, encounterGroup, opposingEncounterGroup, mirrored, useSetup, customPlayDefinition, tutorialKeyPrefix);

		// At most the first three flotillas get a curve. A flotilla with no trajectory name is
		// logged and skipped.
		for (int i = 0; i < this.EncounterGroup.Setup.FlotillaSetups.Count && i < 3; i++)
		{
			bool hasBonus = false;
			StaticString trajectoryName = encounterGroup.GetFlotillaSchematicTrajectoryName(this.PlayDefinition, i);
			if (trajectoryName == null)
			{
				Gui.LogError("No available trajectory for flotilla {0}", this.EncounterGroup.Setup.FlotillaSetups[i].FlotillaDefinition.Name);
				continue;
			}

			this.BuildTrajectory(i, trajectoryName, this.EncounterGroup.Setup.FlotillaSetups[i].IsFlotillaValid, hasBonus);
		}
	}

	public override void OnHide()
	{
		this.HideAllCurves();
	}

	public EncounterPlayTrajectoryCurve GetOrCreateTrajectoryCurve(int trajectoryIndex)
	{
		// reuse created curve
		if (trajectoryIndex < this.curves.Count)
		{
			this.curves[trajectoryIndex].Show();
			return this.curves[trajectoryIndex];
		}

		// create new curve
		Transform curveTransform = Transform.Instantiate(this.TrajectoryPrefab);
		curveTransform.parent = this.transform;
		curveTransform.name = "TrajectoryCurve" + trajectoryIndex;
		EncounterPlayTrajectoryCurve curve = curveTransform.GetComponentInChildren<EncounterPlayTrajectoryCurve>();
		curve.Register(this);
		this.curves.Add(curve);

		return curve;
	}

	public void BuildTrajectory(int trajectoryIndex, string flotillaName, bool isValid, bool hasBonus = false)
	{
		EncounterPlayTrajectoryCurve currentCurve = this.GetOrCreateTrajectoryCurve(trajectoryIndex);

		// The player's own leader shows its real empire colour; any other leader shows its
		// displayed empire's colour.
		Empire realEmpire = this.EncounterGroup.Leader.Empire == Gui.PlayerEmpire ? this.EncounterGroup.Leader.Empire : this.EncounterGroup.Leader.DisplayedEmpire;
		currentCurve.Bind(realEmpire.Color, trajectoryIndex,  isValid, hasBonus);

		// flotillaName is used as the trajectory key in the collection. If no definition comes
		// back, the curve stays bound but is not rebuilt.
		EncounterPlayTrajectoryDefinition trajectoryDef = this.TrajectoryDefinitionCollection.GetOrCreateTrajectory(flotillaName);
		if (trajectoryDef != null)
		{
			currentCurve.Build(trajectoryDef, this.Mirrored);
		}
	}

	public void ShowAllCurves()
	{
		for (int i = 0; i < this.curves.Count; i++)
		{
			this.curves[i].Show();
		}
	}

	public void HideAllCurves()
	{
		for (int i = 0; i < this.curves.Count; i++)
		{
			this.curves[i].Hide();
		}
	}

	public void DestroyCurveAt(int trajectoryIndex)
	{
		// Indices past the end are ignored. Removing a curve shifts every later curve down one
		// index.
		if (trajectoryIndex >= this.curves.Count)
		{
			return;
		}

		var curveToDestroy = this.curves[trajectoryIndex];
		this.curves.RemoveAt(trajectoryIndex);
		curveToDestroy.Unregister();
		Destroy(curveToDestroy);
	}

	public override void Refresh()
	{
		base.Refresh();
	}

	private void LoadCollection()
	{
		// If the database is missing, the error is logged and the current collection is left
		// unchanged.
		IDatabase<EncounterPlayTrajectoryDefinitionCollection> database = Databases.GetDatabase<EncounterPlayTrajectoryDefinitionCollection>(false);
		if (database != null)
		{
			this.trajectoryDefinitionCollection = database.GetValue(this.trajectoryCollectionName);
		}
		else
		{
			Diagnostics.LogError("AdvancedPlayTrajectoryDefinitionCollection Database not found!");
		}
	}
	#endregion
}
