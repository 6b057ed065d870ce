/*
 * Lays out one angular sector of the technology wheel and the stage rings inside it. Bind stores
 * the sector geometry and shapes the background, highlight, separator and center primitives to its
 * angles. It then creates a TechnologyStageItem child for each stage of this quadrant through
 * BindStage, and places the title labels and the deed backdrop. RegisterTechnology, Refresh and
 * UnregisterTechnologies hand their work to those stage children. Highlight fades the highlight
 * through TransparencyController, then resizes the center pieces and blends every stage from the
 * resulting value. Radii are fractions of half the viewport.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TechnologyQuadrantItem : GuiBehaviour
{
	public const float TransitionDuration = 0.3f;

	public const float DeedBackgroundNormalizedHeight = 30f;

	public Transform TechnologyStagePrefab;

	public AgeTransform TechnologyStagesContainer;

	public GuiValueController TransparencyController;

	public AgeTransform DeedBackground;

	public AgePrimitiveSector BackgroundSector;

	public AgePrimitiveSector HighlightSector;

	public AgeModifierSet TransparencyModifier;

	public AgePrimitiveSector CenterBackgroundDesaturated;

	public AgePrimitiveSector CenterBackground;

	public AgePrimitiveSector CenterSelector;

	public AgePrimitiveLabel QuadrantBackground;

	public AgePrimitiveLabel QuadrantTitle;

	public AgePrimitiveLineRadial RadialSeparator;

	public int MaxTechnologyStages
	{
		get;
		private set;
	}

	public float MinAngle
	{
		get;
		private set;
	}

	public float MaxAngle
	{
		get;
		private set;
	}

	public float MinRadius
	{
		get;
		private set;
	}

	public float MaxRadius
	{
		get;
		private set;
	}

	public float InterRadius
	{
		get;
		private set;
	}

	public float ViewportNormalizedSize
	{
		get;
		private set;
	}

	public TechnologyQuadrantGuiElement QuadrantGuiElement
	{
		get;
		private set;
	}

	public GuiValueController ZoomController
	{
		get;
		private set;
	}

	public bool CurrentHighlight
	{
		get;
		private set;
	}

	public ITechnologyQuadrantClient Client
	{
		get;
		private set;
	}

	public void Bind(TechnologyQuadrantGuiElement quadrantGuiElement, int maxTechnologyStages, float minRadius, float maxRadius, float minAngle, float maxAngle, float viewportNormalizedSize, GuiValueController zoomController, ITechnologyQuadrantClient client)
	{
		// Client and ZoomController must be set before the stage children are bound below, because
		// BindStage reads both.
		this.Client = client;
		this.QuadrantGuiElement = quadrantGuiElement;
		this.MaxTechnologyStages = maxTechnologyStages;
		this.MinRadius = minRadius;
		this.MaxRadius = maxRadius;
		this.MinAngle = minAngle;
		this.MaxAngle = maxAngle;
		// Ring spacing per stage; for example, radii 0.3 to 0.9 with 4 stages give 0.15. With zero
		// stages this is a float division by zero, which yields infinity or NaN.
		this.InterRadius = (this.MaxRadius - this.MinRadius) / this.MaxTechnologyStages;
		this.ViewportNormalizedSize = viewportNormalizedSize;
		this.ZoomController = zoomController;
		this.BackgroundSector.MinRadius = 0f;
		this.BackgroundSector.MaxRadius = this.MaxRadius;
		this.BackgroundSector.MinAngle = this.MinAngle;
		this.BackgroundSector.MaxAngle = this.MaxAngle;
		this.HighlightSector.MinRadius = 0f;
		this.HighlightSector.MaxRadius = this.MaxRadius;
		this.HighlightSector.MinAngle = this.MinAngle;
		this.HighlightSector.MaxAngle = this.MaxAngle;
		this.RadialSeparator.MinRadius = 0f;
		this.RadialSeparator.MaxRadius = this.MaxRadius;
		this.RadialSeparator.Angle = this.MinAngle;
		// Keeps only stages whose quadrant definition carries this quadrant's name, in the
		// provider's order.
		List<GuiTechnologyStage> list = new List<GuiTechnologyStage>();
		for (int i = 0; i < Gui.GuiWrapperProviderService.GuiTechnologyStages.Count; i++)
		{
			GuiTechnologyStage guiTechnologyStage = Gui.GuiWrapperProviderService.GuiTechnologyStages[i];
			if (guiTechnologyStage.TechnologyQuadrantDefinition.Name == this.QuadrantGuiElement.Name)
			{
				list.Add(guiTechnologyStage);
			}
		}
		// ReserveChildren makes enough stage children from the prefab. RefreshChildrenIList then
		// calls BindStage for each stage, passing its position in the list.
		this.TechnologyStagesContainer.ReserveChildren(list.Count, this.TechnologyStagePrefab, "Stage");
		this.TechnologyStagesContainer.RefreshChildrenIList<GuiTechnologyStage>(list, new AgeTransform.RefreshTableItem<GuiTechnologyStage>(this.BindStage));
		this.CenterBackground.MaxRadius = 1f;
		this.CenterBackground.MinAngle = this.MinAngle;
		this.CenterBackground.MaxAngle = this.MaxAngle;
		this.CenterBackground.Image = Gui.GetTexture(quadrantGuiElement, Gui.ImageSize.Large, null);
		this.CenterBackgroundDesaturated.MaxRadius = 1f;
		this.CenterBackgroundDesaturated.MinAngle = this.MinAngle;
		this.CenterBackgroundDesaturated.MaxAngle = this.MaxAngle;
		this.CenterBackgroundDesaturated.Image = Gui.GetTexture(quadrantGuiElement, Gui.ImageSize.Large, null);
		this.CenterSelector.MinRadius = 0f;
		this.CenterSelector.MinAngle = this.MinAngle;
		this.CenterSelector.MaxAngle = this.MaxAngle;
		this.QuadrantTitle.Text = this.QuadrantGuiElement.Title;
		AgeTooltip ageTooltip = this.QuadrantTitle.AgeTransform.AgeTooltip;
		ageTooltip.Content = this.QuadrantGuiElement.Description;
		// Tooltip bounce and title alignment follow the quadrant's center angle in four bands:
		// [45,135], (135,225], (225,315], and everything else, including below 45 or above 315.
		// For example, 180 gives BounceRightLeft with centered text.
		if (quadrantGuiElement.CenterAngle >= 45f && quadrantGuiElement.CenterAngle <= 135f)
		{
			ageTooltip.AnchorMode = AgeTooltipAnchorMode.BounceBottomUp;
			this.QuadrantTitle.Alignement = AgeTextAnchor.MiddleLeft;
		}
		else if (quadrantGuiElement.CenterAngle > 135f && quadrantGuiElement.CenterAngle <= 225f)
		{
			ageTooltip.AnchorMode = AgeTooltipAnchorMode.BounceRightLeft;
			this.QuadrantTitle.Alignement = AgeTextAnchor.MiddleCenter;
		}
		else if (quadrantGuiElement.CenterAngle > 225f && quadrantGuiElement.CenterAngle <= 315f)
		{
			ageTooltip.AnchorMode = AgeTooltipAnchorMode.BounceTopBottom;
			this.QuadrantTitle.Alignement = AgeTextAnchor.MiddleRight;
		}
		else
		{
			ageTooltip.AnchorMode = AgeTooltipAnchorMode.BounceLeftRight;
			this.QuadrantTitle.Alignement = AgeTextAnchor.MiddleCenter;
		}
		this.QuadrantBackground.Text = this.QuadrantTitle.Text;
		this.QuadrantBackground.Alignement = this.QuadrantTitle.Alignement;
		// DeedBackground follows zoom, while the highlight sector, selector and background label
		// follow the transparency value. Unbind releases these same four observers.
		this.DeedBackground.GetComponent<GuiValueObserverMultiplier>().Bind(this.ZoomController);
		this.HighlightSector.GetComponent<GuiValueObserverMultiplier>().Bind(this.TransparencyController);
		this.CenterSelector.GetComponent<GuiValueObserverMultiplier>().Bind(this.TransparencyController);
		this.QuadrantBackground.GetComponent<GuiValueObserverMultiplier>().Bind(this.TransparencyController);
		// The item starts unhighlighted at zero, so the first Highlight(true) fades from 0 to 1
		// over the full duration.
		this.CurrentHighlight = false;
		this.TransparencyController.CurrentValue = 0f;
		float centerX = 0.5f * this.ViewportNormalizedSize;
		float centerY = centerX;
		float centerAngle = 0.5f * (this.MinAngle + this.MaxAngle);
		// Midpoint of the stage band converted to normalized units by scaling the radius fraction
		// by half the viewport.
		float midRadius = 0.5f * (this.MinRadius + this.MaxRadius) * 0.5f * this.ViewportNormalizedSize;
		GuiValueObserverMultiplier component = this.DeedBackground.GetComponent<GuiValueObserverMultiplier>();
		// The backdrop width equals the distance from the inner radius to the viewport edge, and
		// the backdrop is centered on the band midpoint along the center angle. For example,
		// viewport 1000, radii 0.3 and 0.9 and center angle 90 give width 350, midRadius 300, X
		// 800 − 175 = 625, Y 500 − 15 = 485 and tilt 180.
		component.NormalizedWidth = this.ViewportNormalizedSize * (1f - this.MinRadius) * 0.5f;
		component.NormalizedHeight = 30f;
		component.NormalizedX = centerX + midRadius * Mathf.Cos(Mathf.Deg2Rad * (90f - centerAngle));
		component.NormalizedX -= 0.5f * component.NormalizedWidth;
		component.NormalizedY = centerY - midRadius * Mathf.Sin(Mathf.Deg2Rad * (90f - centerAngle));
		component.NormalizedY -= 0.5f * component.NormalizedHeight;
		this.DeedBackground.TiltAngle = centerAngle + 90f;
	}

	public void Unbind()
	{
		this.Client = null;
		this.HighlightSector.GetComponent<GuiValueObserverMultiplier>().Unbind();
		this.CenterSelector.GetComponent<GuiValueObserverMultiplier>().Unbind();
		this.QuadrantBackground.GetComponent<GuiValueObserverMultiplier>().Unbind();
		this.DeedBackground.GetComponent<GuiValueObserverMultiplier>().Unbind();
		this.ZoomController = null;
		foreach (TechnologyStageItem technologyStageItem in this.TechnologyStagesContainer.GetChildren<TechnologyStageItem>(true))
		{
			technologyStageItem.Unbind();
		}
	}

	public void RegisterTechnology(TechnologyItem2 technologyItem)
	{
		// StageNumber is 1-based and indexes the children directly, so child i must hold stage
		// i+1. A number outside the children is ignored without error.
		int stageIndex = technologyItem.GuiTechnology.GuiTechnologyStage.StageNumber - 1;
		if (stageIndex >= 0 && stageIndex < this.TechnologyStagesContainer.Children.Count)
		{
			TechnologyStageItem component = this.TechnologyStagesContainer.Children[stageIndex].GetComponent<TechnologyStageItem>();
			component.RegisterTechnology(technologyItem);
		}
	}

	public void UnregisterTechnologies()
	{
		foreach (TechnologyStageItem technologyStageItem in this.TechnologyStagesContainer.GetChildren<TechnologyStageItem>(true))
		{
			technologyStageItem.UnregisterTechnologies();
		}
	}

	public void Refresh()
	{
		for (int i = 0; i < this.TechnologyStagesContainer.Children.Count; i++)
		{
			TechnologyStageItem component = this.TechnologyStagesContainer.Children[i].GetComponent<TechnologyStageItem>();
			component.Refresh();
		}
	}

	public void Highlight(bool highlight, float zoomFactor, bool zoomInProgress, float centerWheelSize)
	{
		// A fade starts only when the target changes. Its duration scales with the remaining
		// distance, so reversing mid-fade is shorter: for example, going from 0.4 to 1 takes 0.18
		// s.
		if (highlight != this.CurrentHighlight)
		{
			this.CurrentHighlight = highlight;
			float currentValue = this.TransparencyController.CurrentValue;
			this.TransparencyModifier.ModifierItems[0].SetValue(0, currentValue);
			float targetValue = (!this.CurrentHighlight) ? 0f : 1f;
			this.TransparencyModifier.ModifierItems[0].SetValue(1, targetValue);
			this.TransparencyModifier.ModifierItems[0].Duration = 0.3f * Mathf.Abs(targetValue - currentValue);
			this.TransparencyModifier.StartModifiers(true);
		}
		// Everything below is recomputed from the controller's current value on each call, so it
		// follows the fade only as often as Highlight is called.
		float currentTransparency = this.TransparencyController.CurrentValue;
		this.HighlightSector.AgeTransform.Visible = (currentTransparency > 0f);
		this.CenterSelector.AgeTransform.Visible = (currentTransparency > 0f && !zoomInProgress);
		// At zoomFactor 1, or while a zoom is in progress, the center pictures are hidden.
		// Otherwise the color picture fades in with the highlight while the desaturated copy fades
		// out by the same amount.
		this.CenterBackground.AgeTransform.Visible = (zoomFactor != 1f && !zoomInProgress);
		this.CenterBackground.AgeTransform.Alpha = currentTransparency;
		this.CenterBackgroundDesaturated.AgeTransform.Visible = (zoomFactor != 1f && !zoomInProgress);
		this.CenterBackgroundDesaturated.AgeTransform.Alpha = 1f - currentTransparency;
		this.QuadrantBackground.Visible = (currentTransparency > 0f && zoomFactor != 1f && !zoomInProgress);
		if (this.CenterBackground.AgeTransform.Visible)
		{
			// Inner disc diameter in pixels at the current zoom. Dividing centerWheelSize by it
			// cuts a hole of that size into the sectors. For example, viewport 1000, MinRadius
			// 0.3, zoom 2 and upscale 1 give 600, and centerWheelSize 120 then gives MinRadius
			// 0.2. Offsets of minus half the size center each element.
			float innerDiscDiameter = this.ViewportNormalizedSize * this.MinRadius * zoomFactor * AgeUtils.CurrentUpscaleFactor();
			this.CenterBackground.MinRadius = centerWheelSize / innerDiscDiameter;
			this.CenterBackground.AgeTransform.Width = innerDiscDiameter;
			this.CenterBackground.AgeTransform.Height = innerDiscDiameter;
			this.CenterBackground.AgeTransform.PixelOffsetLeft = -0.5f * innerDiscDiameter;
			this.CenterBackground.AgeTransform.PixelOffsetTop = -0.5f * innerDiscDiameter;
			this.CenterBackgroundDesaturated.MinRadius = centerWheelSize / innerDiscDiameter;
			this.CenterBackgroundDesaturated.AgeTransform.Width = innerDiscDiameter;
			this.CenterBackgroundDesaturated.AgeTransform.Height = innerDiscDiameter;
			this.CenterBackgroundDesaturated.AgeTransform.PixelOffsetLeft = -0.5f * innerDiscDiameter;
			this.CenterBackgroundDesaturated.AgeTransform.PixelOffsetTop = -0.5f * innerDiscDiameter;
			this.CenterSelector.MaxRadius = centerWheelSize / innerDiscDiameter;
			this.CenterSelector.AgeTransform.Width = innerDiscDiameter;
			this.CenterSelector.AgeTransform.Height = innerDiscDiameter;
			this.CenterSelector.AgeTransform.PixelOffsetLeft = -0.5f * innerDiscDiameter;
			this.CenterSelector.AgeTransform.PixelOffsetTop = -0.5f * innerDiscDiameter;
			// The title label sits at 0.35 of that diameter from the view center, that is, 0.7 of
			// the inner radius, along the center angle.
			float labelDistance = 0.35f * this.ViewportNormalizedSize * this.MinRadius * zoomFactor * AgeUtils.CurrentUpscaleFactor();
			float viewCenterX = 0.5f * this.ViewportNormalizedSize * zoomFactor * AgeUtils.CurrentUpscaleFactor();
			float viewCenterY = viewCenterX;
			float centerAngle = 0.5f * (this.MinAngle + this.MaxAngle);
			this.QuadrantBackground.AgeTransform.CenterX = viewCenterX + labelDistance * Mathf.Cos(Mathf.Deg2Rad * (90f - centerAngle));
			this.QuadrantBackground.AgeTransform.CenterY = viewCenterY - labelDistance * Mathf.Sin(Mathf.Deg2Rad * (90f - centerAngle));
		}
		else if (this.CenterSelector.AgeTransform.Visible)
		{
			// Without the center pictures, the selector becomes a full disc centerWheelSize pixels
			// across.
			float selectorSize = centerWheelSize;
			this.CenterSelector.MaxRadius = 1f;
			this.CenterSelector.AgeTransform.Width = selectorSize;
			this.CenterSelector.AgeTransform.Height = selectorSize;
			this.CenterSelector.AgeTransform.PixelOffsetLeft = -0.5f * selectorSize;
			this.CenterSelector.AgeTransform.PixelOffsetTop = -0.5f * selectorSize;
		}
		for (int i = 0; i < this.TechnologyStagesContainer.Children.Count; i++)
		{
			TechnologyStageItem component = this.TechnologyStagesContainer.Children[i].GetComponent<TechnologyStageItem>();
			// The first stage always treats its predecessor as unlocked. Each later stage checks
			// the Locked state of the child before it.
			bool previousUnlocked = false;
			if (i == 0)
			{
				previousUnlocked = true;
			}
			else
			{
				previousUnlocked = !this.TechnologyStagesContainer.Children[i - 1].GetComponent<TechnologyStageItem>().Locked;
			}
			component.Blend(currentTransparency, zoomFactor, zoomInProgress, previousUnlocked);
		}
	}

	public TechnologyStageItem GetStageByName(string stageName)
	{
		// Returns the first stage whose name equals stageName after conversion to StaticString, or
		// null if none matches.
		foreach (TechnologyStageItem technologyStageItem in this.TechnologyStagesContainer.GetChildren<TechnologyStageItem>(true))
		{
			if (technologyStageItem.GuiTechnologyStage.Name == (StaticString)stageName)
			{
				return technologyStageItem;
			}
		}
		return null;
	}

	private void BindStage(AgeTransform item, GuiTechnologyStage guiTechnologyStage, int index)
	{
		TechnologyStageItem component = item.GetComponent<TechnologyStageItem>();
		// Radii come from StageNumber, not from index: stage 2 with MinRadius 0.3 and spacing 0.15
		// spans 0.45 to 0.6. Only the first child in the list shows its BottomArc.
		float innerRadius = this.MinRadius + this.InterRadius * (guiTechnologyStage.StageNumber - 1);
		float outerRadius = this.MinRadius + this.InterRadius * guiTechnologyStage.StageNumber;
		component.BottomArc.AgeTransform.Visible = (index == 0);
		component.Bind(guiTechnologyStage, innerRadius, outerRadius, this.MinAngle, this.MaxAngle, this.ViewportNormalizedSize, this.ZoomController, this.Client.HighlightFrameOverride);
	}

	private void OnSectorClickCb(GameObject obj)
	{
		// Clicks reach Client only outside god mode. Client is null after Unbind.
		if (!GodGalaxyCursor.IsGuiInGodMode())
		{
			this.Client.OnSectorClick(this);
		}
	}
}
