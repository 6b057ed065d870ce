/*
 * Shows the first pending construction of a system, or a message when there is nothing to show.
 * Setting the system subscribes to two sources: its Refreshed event, and the CollectionChanged
 * event of the construction queue taken from the empire's DepartmentOfIndustry. Either event
 * causes a Refresh. Refresh picks one of three layouts: outpost, empty queue, or first queued item
 * with its turn estimate from DepartmentOfTheTreasury.GetRemainingTurns.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiTableCellSystemQueue : GuiTableCell
{
	#region Privates

	private GuiColonizedStarSystem privateGuiColonizedStarSystem;
	/// <summary>
	/// Always the queue of the currently bound system. It is set and cleared only by the
	/// GuiColonizedStarSystem setter.
	/// </summary>
	private ConstructionQueue privateConstructionQueue;

	#endregion

	#region Exposed members

	public AgePrimitiveImage ConstructionImage;
	public AgePrimitiveLabel ConstructionTitle;
	public AgePrimitiveImage TurnsIcon;
	public AgePrimitiveLabel TurnsValue;
	public AgePrimitiveLabel NoConstructionLabel;
	public AgeControlButton SelectionButton;

	public GuiColonizedStarSystem GuiColonizedStarSystem
	{
		get
		{
			return this.privateGuiColonizedStarSystem;
		}
		// The queue subscription is dropped before the system changes, and a new queue is fetched
		// for the new system. This keeps the queue and the system paired.
		private set
		{
			if (this.privateGuiColonizedStarSystem != null)
			{
				if (this.privateConstructionQueue != null)
				{
					this.privateConstructionQueue.CollectionChanged -= ConstructionQueue_CollectionChanged;
					this.privateConstructionQueue = null;
				}

				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
			}

			this.privateGuiColonizedStarSystem = value;

			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;

				ColonizedStarSystem colonizedStarSystem = this.privateGuiColonizedStarSystem.ColonizedStarSystem;
				this.privateConstructionQueue = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(colonizedStarSystem);
				this.privateConstructionQueue.CollectionChanged += ConstructionQueue_CollectionChanged;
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

		this.SelectionButton.Visible = interactive;
	}

	public override void Refresh()
	{
		base.Refresh();

		// Both checks are needed because the queue is set together with the system and cleared
		// together with it.
		if (this.GuiColonizedStarSystem != null && this.privateConstructionQueue != null)
		{
			// Outpost system.
			if (this.GuiColonizedStarSystem.ColonizedStarSystem.State == StarSystemState.Outpost)
			{
				ConstructionImage.Visible = false;
				ConstructionTitle.Visible = false;
				TurnsIcon.Visible = false;
				TurnsValue.Visible = false;
				// Outposts disable the selection button. The two colony layouts below enable it.
				SelectionButton.Enable = false;

				NoConstructionLabel.Visible = true;
				NoConstructionLabel.Text = "%SystemListTableConstructionOutpostTitle";
				NoConstructionLabel.AgeTransform.AgeTooltip.Content = "%SystemListTableConstructionOutpostDescription";
			}
			// Colonized system and there no construction left to do.
			else if (this.privateConstructionQueue.PendingConstructions.Count == 0)
			{
				ConstructionImage.Visible = false;
				ConstructionTitle.Visible = false;
				TurnsIcon.Visible = false;
				TurnsValue.Visible = false;
				SelectionButton.Enable = true;

				NoConstructionLabel.Visible = true;
				NoConstructionLabel.Text = "%SystemListTableConstructionNoneTitle";
				NoConstructionLabel.AgeTransform.AgeTooltip.Content = "%SystemListTableConstructionNoneDescription";
			}
			// Colonized system & construction is queued.
			else
			{
				ConstructionImage.Visible = true;
				ConstructionTitle.Visible = true;
				TurnsIcon.Visible = true;
				TurnsValue.Visible = true;
				SelectionButton.Enable = true;

				NoConstructionLabel.Visible = false;

				// Only the head of the queue is shown. Its tooltip uses the system as context.
				Construction firstQueuedConstruction = this.privateConstructionQueue.PendingConstructions[0];
				IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(firstQueuedConstruction.ConstructibleElement);

				this.ConstructionTitle.Text = guiConstructible.Title;
				this.ConstructionImage.Image = guiConstructible.GetImage(Gui.ImageSize.Small);
                this.ConstructionImage.AgeTransform.AgeTooltip.Class = guiConstructible.TooltipClass;
                this.ConstructionImage.AgeTransform.AgeTooltip.Content = (string)guiConstructible.Name;
                this.ConstructionImage.AgeTransform.AgeTooltip.Target = guiConstructible;
                this.ConstructionImage.AgeTransform.AgeTooltip.Context = this.GuiColonizedStarSystem.ColonizedStarSystem;

				int remainingTurns;
				float rateOfChange;
				float currentAmount;
				bool checkPrerequisites;
				int accumulatedTurns = 0;
				// The shared stocks buffer is cleared before each estimate, so stocks from a
				// previous refresh are not passed in.
				this.stocks.Clear();
				DepartmentOfTheTreasury.GetRemainingTurns(this.GuiColonizedStarSystem.ColonizedStarSystem.Empire, firstQueuedConstruction.ConstructionContext, firstQueuedConstruction.ConstructibleElement, firstQueuedConstruction.ConstructibleElement, firstQueuedConstruction, this.stocks, out remainingTurns, out currentAmount, out rateOfChange, out checkPrerequisites, ConstructionFlags.PrerequisiteAsArray);
				// Turns count only when production is not falling and the estimate is finite.
				// Otherwise accumulatedTurns stays 0.
				if (rateOfChange >= 0f && remainingTurns != int.MaxValue)
				{
					accumulatedTurns += remainingTurns;
				}

				// An unreachable estimate (int.MaxValue) is passed straight to the formatter
				// instead of through the minimum below.
				if (remainingTurns == int.MaxValue)
				{
					this.TurnsValue.Text = ConstructionLine.FormatNumberOfTurns(remainingTurns);
				}
				else
				{
					// Never less than 1.
					int totalTurns = Mathf.Max(1, accumulatedTurns);
					this.TurnsValue.Text = ConstructionLine.FormatNumberOfTurns(totalTurns);
				}
			}
		}
	}

	public override void Unbind()
	{
		this.GuiColonizedStarSystem = null;
		base.Unbind();
	}

	/// <summary>
	/// A buffer reused by every Refresh so that no new list is allocated for GetRemainingTurns.
	/// </summary>
	private List<IStock> stocks = new List<IStock>();

	/// <summary>
	/// Unlike most cells here, both handlers refresh without checking Shown.
	/// </summary>
	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Refresh();
	}

	private void ColonizedStarSystem_Refreshed(object sender)
	{
		this.Refresh();
	}

	#endregion
}
