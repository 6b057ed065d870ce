/*
 * Summarizes a major empire's status: its happiness value and status, rebellion, an
 * overcolonization gauge and an active-effects button. The MajorEmpire setter caches the empire's
 * DepartmentOfTheInterior, which the rebellion group reads during Refresh. Refresh does nothing
 * but log while no empire is bound.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EmpireStatusSidePanel : SidePanel
{
	/// <summary>
	/// The key of the element shown in place of the happiness status when a manual-home-system
	/// faction has no home system yet.
	/// </summary>
	private static readonly StaticString NoHomeSystemHappinessStatusName = "HappinessStatusNoHomeSystem";

	public AgePrimitiveLabel HappinessValueLabel;

	public AgePrimitiveLabel HappinessStatusLabel;

	public AgeTooltip HappinessTooltip;

	public RebellionGroup RebellionGroup;

	public AgeTransform OvercolonizationGroup;

	public AgeTransform OvercolonizationGauge;

	public AgePrimitiveLabel OvercolonizationValue;

	public AgeControlButton ActiveEffectsButton;

	public AgePrimitiveLabel ActiveEffectsTitle;

	public UnityEngine.Color UnderColonizedColor;

	public UnityEngine.Color OverColonizedColor;

	private MajorEmpire privateMajorEmpire;

	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// The cached department is reset to null whenever the empire is set to null, so the two never
	/// disagree.
	/// </summary>
	public MajorEmpire MajorEmpire
	{
		get
		{
			return this.privateMajorEmpire;
		}
		set
		{
			this.privateMajorEmpire = value;
			if (this.privateMajorEmpire != null)
			{
				this.departmentOfTheInterior = this.privateMajorEmpire.GetAgency<DepartmentOfTheInterior>();
			}
			else
			{
				this.departmentOfTheInterior = null;
			}
		}
	}

	public void Bind(MajorEmpire majorEmpire)
	{
		Gui.AssertNotNull(majorEmpire);
		this.MajorEmpire = majorEmpire;
	}

	public void Unbind()
	{
		this.MajorEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.MajorEmpire == null)
		{
			Gui.LogWarning("Trying to refresh HappinessSidePanel without any MajorEmpire");
			return;
		}
		this.RefreshHappiness();
		this.RebellionGroup.Refresh(this.departmentOfTheInterior);
		// Both properties are truncated to int before use.
		int overColonizationThreshold = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
		int systemCount = (int)this.MajorEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
		this.OvercolonizationValue.Text = Gui.Localize("%EmpireSideOvercolonizationFormat", new object[]
		{
			systemCount.ToString(),
			overColonizationThreshold.ToString()
		});
		// With no systems the gauge stays empty and uses the under-colonized color. Above the
		// threshold it is full and uses the over color. Otherwise the fill is the ratio, for
		// example 6 / 8 = 0.75, giving PercentRight 75. A threshold of 0 with at least one system
		// takes the over branch, so it is never used as a divisor.
		float gaugeFill = 0f;
		this.OvercolonizationGauge.AgePrimitive.TintColor = this.UnderColonizedColor;
		if (systemCount > 0)
		{
			if (systemCount > overColonizationThreshold)
			{
				gaugeFill = 1f;
				this.OvercolonizationGauge.AgePrimitive.TintColor = this.OverColonizedColor;
			}
			else
			{
				gaugeFill = systemCount / (float)overColonizationThreshold;
			}
		}
		this.OvercolonizationGauge.PercentRight = 100f * gaugeFill;
		// The button is always disabled. Its width is set to the measured title width plus the
		// title's right margin.
		this.ActiveEffectsButton.Enable = false;
		this.ActiveEffectsTitle.AgeTransform.Width = this.ActiveEffectsTitle.Font.ComputeTextWidth(Gui.Localize(this.ActiveEffectsTitle.Text), this.ActiveEffectsTitle.UsedSize, this.ActiveEffectsTitle.ForceCaps, true);
		this.ActiveEffectsButton.AgeTransform.Width = this.ActiveEffectsTitle.AgeTransform.Width + this.ActiveEffectsTitle.AgeTransform.PixelMarginRight;
		this.ContentGroup.ArrangeChildren(false);
		// The height adds the content group's top offset and a 4-pixel pad scaled by the upscale
		// factor.
		base.AgeTransform.Height = this.ContentGroup.PixelOffsetTop + this.ContentGroup.Height + 4f * AgeUtils.CurrentUpscaleFactor();
	}

	/// <summary>
	/// Shows the empire's status element and its happiness value scaled by 0.01, so 75 becomes 0.75
	/// before formatting.
	/// </summary>
	private void RefreshHappiness()
	{
		IHappinessProvider majorEmpire = this.MajorEmpire;
		bool lacksHomeSystem = false;
		// Only factions with ManualHomeSystem can take the no-home-system path, and only when
		// their interior department exists with no home node.
		if (this.MajorEmpire.Faction.HasTrait(FactionTrait.ManualHomeSystem))
		{
			DepartmentOfTheInterior majorEmpireInterior = this.MajorEmpire.GetAgency<DepartmentOfTheInterior>();
			lacksHomeSystem = (majorEmpireInterior != null && majorEmpireInterior.HomeSystemNode == null);
		}
		if (lacksHomeSystem)
		{
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(EmpireStatusSidePanel.NoHomeSystemHappinessStatusName);
			Gui.Assert(!(extendedGuiElement == null));
			this.HappinessStatusLabel.Text = extendedGuiElement.Title;
			this.HappinessValueLabel.Text = extendedGuiElement.AltTitle;
			this.HappinessValueLabel.TintColor = extendedGuiElement.Color;
			// The tooltip is cleared of class, target and context so it shows only the element's
			// description text.
			this.HappinessTooltip.Class = string.Empty;
			this.HappinessTooltip.Target = null;
			this.HappinessTooltip.Context = null;
			this.HappinessTooltip.Content = extendedGuiElement.Description;
			return;
		}
		ExtendedGuiElement statusGuiElement = Gui.GetExtendedGuiElement(majorEmpire.CurrentHappinessStatus.Name);
		Gui.Assert(!(statusGuiElement == null));
		float happinessValue = majorEmpire.HappinessValue * 0.01f;
		this.HappinessValueLabel.Text = happinessValue.ToString(0, true, false);
		this.HappinessValueLabel.TintColor = statusGuiElement.Color;
		this.HappinessStatusLabel.Text = statusGuiElement.Title;
		GuiHappiness guiHappiness = GuiHappiness.Create<MajorEmpire>(this.MajorEmpire);
		this.HappinessTooltip.Class = guiHappiness.TooltipClass;
		this.HappinessTooltip.Content = guiHappiness.HappinessTag;
		this.HappinessTooltip.Target = guiHappiness;
	}

	private void OnEmpireEffectsCb()
	{
	}
}
