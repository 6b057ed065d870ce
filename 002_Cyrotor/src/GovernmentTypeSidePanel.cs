/*
 * Shows the inspected empire's current government: its title, with the remaining turns when there
 * are any, its large image and tooltip, and its feature effects. It also enables or disables the
 * button that opens the government change window. Bind must run before Refresh, because Refresh
 * reads Senate without a null check. Bind stores the senate and fetches
 * DepartmentOfDomesticAffairs from the senate's empire, and Unbind clears both. In god mode,
 * clicking the panel while the change button is disabled unlocks a fixed technology for the player
 * empire and marks the panel dirty.
 */
using Cyrotor.Unity.Gui;

public class GovernmentTypeSidePanel : SidePanel
{
	public AgePrimitiveImage GovernmentTypeImage;

	public AgePrimitiveLabel GovernmentTypeLabel;

	public AgeTooltip GovernmentTypeTooltip;

	public PanelFeatureEffects PanelFeatureEffects;

	public AgeControlButton GovernmentChangeButton;

	public Senate Senate
	{
		get;
		private set;
	}

	public DepartmentOfDomesticAffairs DepartmentOfDomesticAffairs
	{
		get;
		private set;
	}

	public void Bind(Senate senate)
	{
		this.Senate = senate;
		this.DepartmentOfDomesticAffairs = senate.Empire.GetAgency<DepartmentOfDomesticAffairs>();
	}

	public void Unbind()
	{
		this.DepartmentOfDomesticAffairs = null;
		this.Senate = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// The display wrapper is looked up by the government definition's name, so every value
		// below comes from the currently active definition.
		GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(this.Senate.Government.Definition.Name);
		// When turns remain, the title is localized and the turn count goes between the two markup
		// tags. When the count is zero or negative, the raw Title is shown without a count.
		if (this.Senate.Government.RemainingTurns > 0)
		{
			this.GovernmentTypeLabel.Text = string.Format("{0} [deltaValue]{1}[turnColored]", Gui.Localize(guiGovernment.Title), this.Senate.Government.RemainingTurns);
		}
		else
		{
			this.GovernmentTypeLabel.Text = guiGovernment.Title;
		}
		AgeTooltip ageTooltip = this.GovernmentTypeLabel.AgeTransform.AgeTooltip;
		ageTooltip.Class = guiGovernment.TooltipClass;
		ageTooltip.Content = guiGovernment.Name;
		ageTooltip.Target = guiGovernment;
		ageTooltip.Context = this.Senate.Empire;
		this.GovernmentTypeImage.Image = guiGovernment.GetImage(Gui.ImageSize.Large);
		// The label's tooltip is filled in first and then copied onto the image, so both show the
		// same government tooltip.
		this.GovernmentTypeImage.AgeTransform.AgeTooltip.Copy(ageTooltip);
		this.PanelFeatureEffects.AgeTransform.Visible = true;
		this.PanelFeatureEffects.Bind(guiGovernment.Definition.Name, guiGovernment.Definition, this.Senate.Empire);
		// Children are arranged before the panel copies ContentGroup.Height, so the height
		// reflects the refreshed content.
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
		FailureInfo failureInfo = null;
		// Only a Fixed government definition produces a failure. Any other definition leaves the
		// change button enabled.
		if (this.Senate.Government.Definition.Fixed)
		{
			failureInfo = new FailureInfo(GovernmentDefinition.Tag.FailureFixed);
		}
		string tooltipText = "%ChangeGovernmentButtonDescription";
		if (failureInfo != null)
		{
			this.GovernmentChangeButton.Enable = false;
			// With a failure, the plain description key is wrapped with the failure text and the
			// button stays disabled.
			tooltipText = Gui.FormatFailureInfo(tooltipText, failureInfo);
		}
		else
		{
			this.GovernmentChangeButton.Enable = true;
		}
		this.GovernmentChangeButton.AgeTransform.AgeTooltip.Content = tooltipText;
	}

	private void OnChangeGovernmentCb(UnityEngine.GameObject obj = null)
	{
		Gui.GuiService.ShowWindow<GovernmentModalWindow>(false);
	}

	private void OnPanelCb(UnityEngine.GameObject gameObject = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode() && !this.GovernmentChangeButton.AgeTransform.Enable)
		{
			DepartmentOfScience departmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
			departmentOfScience.UnlockTechnology("TechnologyDefinitionEmpireDevelopment6", false, false, false, false, true, false);
			this.Dirty = true;
		}
	}
}
