/*
 * Fills one notification line for a finished construction: the star-system name, the completed
 * item, and the next queued item with its remaining turns. Bind wraps the completed constructible
 * and resolves the star system from a system or planet context; any other context leaves it null,
 * and RefreshContent then disables the line. RefreshContent calls RefreshNextConstruction, which
 * reads the head of that system's construction queue, then fills icons, names and tooltips for
 * both items. Clicking forwards the system to the client object through SendMessage.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConstructionCompletedNotificationLine : GuiBehaviour
{
	private ColonizedStarSystem colonizedStarSystem;
	private IGuiConstructible completedGuiConstructible;
	private IGuiConstructible nextGuiConstructible;
	
	//Table
	public AgePrimitiveLabel SystemName;
	public AgeTooltip CompletedConstructionTooltip;
	public AgePrimitiveImage CompletedConstructionIcon;
	public AgePrimitiveLabel CompletedConstructionName;
	public AgeTooltip NextConstructionTooltip;
	public AgeTransform NextConstructionGroup;
	public AgePrimitiveImage NextConstructionIcon;
	public AgePrimitiveLabel NextConstructionName;
	public AgePrimitiveLabel NextConstructionRemainingTurns;
	public AgeTransform NoNextConstructionGroup;

	/// <summary>
	/// An empty stock list passed to the turn calculation, reused on every refresh.
	/// </summary>
	private List<IStock> emptyStock = new List<IStock>();

	private GameObject Client { get; set; }
	
	/// <summary>
	/// Values above 1000 show "[infinite]" and zero or less shows "-"; for example, 1000 gives
	/// "1000" and 1001 gives "[infinite]".
	/// </summary>
	public static string FormatNumberOfTurns(int numberOfTurn)
	{
		if (numberOfTurn > 1000)
		{
			return "[infinite]";
		}
		if (numberOfTurn <= 0)
		{
			return "-";
		}
		return numberOfTurn.ToString();
	}

	public void Bind(IGameEntity contextEntity, IConstructible constructedElement, GameObject client)
	{
		this.completedGuiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(constructedElement);
		if (contextEntity is ColonizedStarSystem)
		{
			this.colonizedStarSystem = (contextEntity as ColonizedStarSystem);
		}
		else if (contextEntity is ColonizedPlanet)
		{
			// A planet context is mapped to the star system that owns it.
			this.colonizedStarSystem = (contextEntity as ColonizedPlanet).ColonizedStarSystem;
		}
		else
		{
			this.colonizedStarSystem = null;
		}
		this.Client = client;
	}
	
	public void Unbind()
	{
		this.CompletedConstructionTooltip.ReleaseData();
		this.NextConstructionTooltip.ReleaseData();
		this.colonizedStarSystem = null;
		this.completedGuiConstructible = null;
		this.nextGuiConstructible = null;
		this.Client = null;
	}
	
	public void RefreshContent()
	{
		if (this.colonizedStarSystem == null)
		{
			base.AgeTransform.Enable = false;
			return;
		}

		this.SystemName.Text = this.colonizedStarSystem.LocalizedName;
		this.CompletedConstructionIcon.Image = this.completedGuiConstructible.GetImage("Large");
		this.CompletedConstructionName.Text = this.completedGuiConstructible.Title;
		// Must run before the block below, which reads the nextGuiConstructible it sets.
		this.RefreshNextConstruction();
		if (this.nextGuiConstructible != null)
		{
			this.NextConstructionGroup.Visible = true;
			this.NoNextConstructionGroup.Visible = false;
			this.NextConstructionIcon.Image = this.nextGuiConstructible.GetImage("Large");
			this.NextConstructionName.Text = this.nextGuiConstructible.Title;
		}
		else
		{
			this.NextConstructionGroup.Visible = false;
			this.NoNextConstructionGroup.Visible = true;
		}
		if (this.completedGuiConstructible != null)
		{
			this.CompletedConstructionTooltip.Class = this.completedGuiConstructible.TooltipClass;
			this.CompletedConstructionTooltip.Content = this.completedGuiConstructible.Title;
			this.CompletedConstructionTooltip.Target = this.completedGuiConstructible;
			this.CompletedConstructionTooltip.Context = this.colonizedStarSystem;
		}
		if (this.nextGuiConstructible != null)
		{
			this.NextConstructionTooltip.Class = this.nextGuiConstructible.TooltipClass;
			this.NextConstructionTooltip.Content = this.nextGuiConstructible.Title;
			this.NextConstructionTooltip.Target = this.nextGuiConstructible;
			this.NextConstructionTooltip.Context = this.colonizedStarSystem;
		}
	}
	
	private void RefreshNextConstruction()
	{
		// No next item is shown for a lost or ownerless system, or when the row has no
		// remaining-turns label.
		if (this.colonizedStarSystem == null || this.colonizedStarSystem.State == StarSystemState.Lost || this.colonizedStarSystem.Empire == null || this.NextConstructionRemainingTurns == null)
		{
			this.nextGuiConstructible = null;
		}
		else
		{
			Empire empire = this.colonizedStarSystem.Empire;
			DepartmentOfIndustry departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
			Gui.AssertNotNull(departmentOfIndustry);
			ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.colonizedStarSystem.GUID);
			Gui.AssertNotNull(constructionQueue);
			// Peek reads the first construction in the system's queue; an empty head means nothing
			// is shown as next.
			Construction construction = constructionQueue.Peek();
			if (construction == null || construction.ConstructibleElement == null)
			{
				this.nextGuiConstructible = null;
			}
			else
			{
				this.nextGuiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(construction.ConstructibleElement);
				int remainingTurns;
				float productionValue;
				float costValue;
				bool isProgressing;
				int totalTurns = 0;
				DepartmentOfTheTreasury.GetRemainingTurns(this.colonizedStarSystem.Empire, construction.ConstructionContext, construction.ConstructibleElement, construction.ConstructibleElement, construction, emptyStock, out remainingTurns, out costValue, out productionValue, out isProgressing, ConstructionFlags.PrerequisiteAsArray);
				// Turns count only when production is not negative and the result is not
				// int.MaxValue; otherwise totalTurns stays 0.
				if (productionValue >= 0f && remainingTurns != int.MaxValue)
				{
					totalTurns += remainingTurns;
				}
				// For example, remainingTurns 3 shows "3", while 0 shows "1" because of the Max;
				// anything above 9999 shows "[infinite]".
				if (remainingTurns > 9999)
				{
					this.NextConstructionRemainingTurns.Text = "[infinite]";
				}
				else
				{
					int displayedTurns = Mathf.Max(1, totalTurns);
					this.NextConstructionRemainingTurns.Text = string.Format("{0}", displayedTurns);
				}
				// The count is dimmed to 0.66 alpha when the construction is not progressing.
				this.NextConstructionRemainingTurns.AgeTransform.Alpha = (isProgressing ? 1f : 0.66f);
			}
		}
	}
	
	private void OnSelectSystemCb()
	{
		// Both the client and the resolved system are needed; a line with no system sends nothing.
		if (this.Client != null && this.colonizedStarSystem != null)
		{
			this.Client.SendMessage("OnSelectSystemCb", this.colonizedStarSystem);
		}
	}
}
