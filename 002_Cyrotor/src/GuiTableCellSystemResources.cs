/*
 * Shows a system's resources through an embedded ResourcesPanel and sorts rows by net resource
 * value. Refresh shows the banner, binds it to the system and the empire's treasury, redraws it
 * and shifts it up by half its height. SetComparable adds up the cached net values of the
 * resources the banner both supports and keeps after its filter. Unbind releases the system
 * subscription, then unbinds and hides the banner.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiTableCellSystemResources : GuiTableCell
{
	#region Privates

	private GuiColonizedStarSystem privateGuiColonizedStarSystem;
	/// <summary>
	/// Scratch list refilled by each SetComparable call.
	/// </summary>
	private List<GuiLocatedResource> guiLocatedResources = new List<GuiLocatedResource>();
	private List<GuiLocatedResource> filteredGuiLocatedResources = new List<GuiLocatedResource>();

	#endregion

	#region Exposed members

	public ResourcesPanel ResourcesBanner;

	public GuiColonizedStarSystem GuiColonizedStarSystem
	{
		get
		{
			return this.privateGuiColonizedStarSystem;
		}
		private set
		{
			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
			}

			this.privateGuiColonizedStarSystem = value;

			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
			}
		}
	}

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		if (this.property != null)
		{
			this.GuiColonizedStarSystem = data as GuiColonizedStarSystem;
		}
	}

	public override void Unbind()
	{
		this.GuiColonizedStarSystem = null;
		// The banner is unbound and hidden so that a reused cell shows nothing from the previous
		// system.
		this.ResourcesBanner.Unbind();
		this.ResourcesBanner.Hide(true);
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.GuiColonizedStarSystem != null)
		{
            this.ResourcesBanner.Show();
			this.ResourcesBanner.Bind(this.GuiColonizedStarSystem.ColonizedStarSystem, this.GuiColonizedStarSystem.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>());
			this.ResourcesBanner.RefreshNow();
			// Centres the banner vertically on its anchor. For example, a height of 40 gives an
			// offset of -20.
			this.ResourcesBanner.AgeTransform.PixelOffsetTop = -0.5f * this.ResourcesBanner.AgeTransform.Height;
		}
	}

	/// <summary>
	/// Only resources whose type the banner supports are wrapped, and the banner's filter then
	/// narrows them further. With filtered net values 5, -2 and 10, Comparable is 13. Data that is
	/// not a GuiColonizedStarSystem sorts as 0.
	/// </summary>
	public override void SetComparable(object data)
	{
		GuiColonizedStarSystem guiColonizedStarSystem = data as GuiColonizedStarSystem;
		this.guiLocatedResources.Clear();
		float totalValue = 0f;
		if (guiColonizedStarSystem != null)
		{
			for (int i = 0; i < Gui.GuiWrapperProviderService.GuiResources.Count; i++)
			{
				bool canDisplayResource = this.ResourcesBanner.ResourceTypes.Contains(Gui.GuiWrapperProviderService.GuiResources[i].ResourceType);
				if (canDisplayResource)
				{
					this.guiLocatedResources.Add(new GuiLocatedResource(Gui.GuiWrapperProviderService.GuiResources[i].Name, guiColonizedStarSystem.ColonizedStarSystem, guiColonizedStarSystem.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>()));
				}
			}

			this.filteredGuiLocatedResources.Clear();
			this.filteredGuiLocatedResources = this.ResourcesBanner.GetFilteredResources(this.guiLocatedResources);

			foreach (GuiLocatedResource guiLocatedResource in this.filteredGuiLocatedResources)
			{
				totalValue = totalValue + guiLocatedResource.GetNetValueFromCache();
			}
		}
		this.Comparable = totalValue;
	}

	/// <summary>
	/// Skips the redraw while the cell is hidden.
	/// </summary>
	private void ColonizedStarSystem_Refreshed(object sender)
	{
		if (!this.Shown)
		{
			return;
		}

		this.Refresh();
	}

	#endregion
}
