/*
 * Places one value label around a colonized star system on the system overview scan view. Bind
 * stores the system, computes the label text and a polar offset in the galaxy's X-Z plane, and
 * shows the label. An index from 0 to 4 picks one of the five net yields in FidsiProperties, and
 * any higher index shows population. RefreshPositionAndSize then places the label at the stored
 * world position, and binding a null system unbinds instead.
 */
using System;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Extensions;

using Cyrotor.Unity.Gui;

public class ScanViewSystemOverviewFidsiLabel : BaseLabelWithPole
{
	public static readonly StaticString[] FidsiProperties = new StaticString[] { 
		SimulationProperties.StarSystem.NetSystemEmpirePoint
		,SimulationProperties.StarSystem.NetSystemResearch
		, SimulationProperties.StarSystem.NetSystemMoney
		, SimulationProperties.StarSystem.NetSystemProduction
		, SimulationProperties.StarSystem.NetSystemGrowth
	};

	public static readonly StaticString PopulationResource = new StaticString("Population");

	#region Scene Links
	public AgePrimitiveLabel ValueLabel;
	#endregion

	#region State
	private ColonizedStarSystem colonizedStarSystem;
	#endregion

	#region Parameters
	public float HackyPopRadiusDelta = 0.3f;
	#endregion

	#region Private variables
	private Vector3 worldPosition = Vector3.zero;
	#endregion

	#region Useful Properties
	/// <summary>
	/// Gets a boolean value indicating whether this component is currently bound to something.
	/// </summary>
	public override bool IsBound
	{
		get
		{ return this.colonizedStarSystem != null; }
	}
	#endregion

	#region Methods — Public
	public void Bind(ScanViewSystemOverviewFidsiLabelsPanel client, ColonizedStarSystem starSystem, int fidsiIndex, IFIDSIRendererService fidsiRenderer)
	{
		// The base binding runs before the system is stored.
		this.Bind(client, this.anchor);

		this.colonizedStarSystem = starSystem;
		if (this.IsBound)
		{
			float targetRadius = 0f, targetAngleRad = 0f;
			this.BindValue(fidsiIndex, fidsiRenderer, out targetRadius, out targetAngleRad);

			this.worldPosition = starSystem.GalaxyPosition;
			// The offset is polar in the X-Z plane: x moves by the radius times the cosine and z
			// by the radius times the sine of the returned angle.
			this.worldPosition.x += targetRadius * Mathf.Cos(targetAngleRad);
			worldPosition.z += targetRadius * Mathf.Sin(targetAngleRad);

			this.Show();
		}
		else
		{
			this.Unbind();
		}
	}

	/// <summary>
	/// Unbinds this component to release its resources first before being destroyed.
	/// </summary>
	public override void Unbind()
	{
		this.Hide();

		this.colonizedStarSystem = null;
		this.worldPosition = Vector3.zero;

		base.Unbind();
	}

	public override void RefreshPositionAndSize()
	{
		this.RefreshPositionAndSize(this.worldPosition);
	}
	#endregion

	#region Methods — Protected
	protected override string GetBoundGameObjectName()
	{
		return this.GetType().ToString();
	}
	#endregion

	#region Methods — Private
	/// <summary>
	/// Yield labels sit on five slots 72 degrees apart, starting at 36 degrees, each at the
	/// renderer's radius for its value; index 1 gives 108 degrees. Population uses angle 0 and the
	/// zero-value radius minus HackyPopRadiusDelta.
	/// </summary>
	private void BindValue(int fidsiIndex, IFIDSIRendererService fidsiRenderer, out float radius, out float angleRad)
	{
		radius = 0;
		angleRad = 0;
		if (fidsiIndex < FidsiProperties.Length)
		{
			StaticString fidsiProperty = FidsiProperties[fidsiIndex];
			float value = this.colonizedStarSystem.GetPropertyValue(fidsiProperty);
			ExtendedGuiElement guiElement;

			guiElement = Gui.GetExtendedGuiElement(fidsiProperty);

			Gui.AssertNotNull(fidsiProperty);

			this.ValueLabel.Text = value.ToString(0) + " " + Gui.ColorizeText(guiElement.SymbolString, guiElement.Color);

			angleRad = (float)(2.0 * Math.PI / 10.0) * (float)(2.0 * fidsiIndex + 1);
			radius = fidsiRenderer.GetFIDSIRadius(value);
		}
		else
		{
			int population = this.colonizedStarSystem.PopulationCount;

			int maxPopulation = this.colonizedStarSystem.MaximumPopulationCount;

			float normalizedPopulation = (float)population / maxPopulation;

			ExtendedGuiElement guiElement;

			guiElement = Gui.GetExtendedGuiElement(ScanViewSystemOverviewFidsiLabel.PopulationResource);

			Gui.AssertNotNull(guiElement);

			this.ValueLabel.Text = normalizedPopulation.ToString(0) + " " + Gui.ColorizeText(guiElement.SymbolString, guiElement.Color);

			radius = fidsiRenderer.GetFIDSIRadius(0) - this.HackyPopRadiusDelta;
		}
		// Every slot is rotated a further quarter turn, so index 0 ends at 126 degrees and
		// population at 90 degrees.
		angleRad += 0.5f * (float)Math.PI;

		this.ValueLabel.AgeTransform.CenterOnParentHorizontally();
		this.ValueLabel.AgeTransform.CenterOnParentVertically();
	}
	#endregion
}
