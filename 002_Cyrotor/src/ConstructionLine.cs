/*
 * Renders one entry of a star system's construction queue and turns its buttons and drags into
 * orders or messages to a client object. Bind stores the construction, builds its GUI wrapper and
 * looks up the entity the construction targets, and Unbind clears all of this and hides the line.
 * Refresh fills the title, icons and tooltip, then calls RefreshRemainingTurns, which writes
 * remainingTurns and checkPrerequisites, and only then RefreshBuyoutButtons, which reads both. The
 * turnOffset passed by reference gains this line's turn estimate, so a caller that refreshes
 * several lines with one variable gets cumulative turn counts.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ConstructionLine : GuiBehaviour
{
	// CONSTANTS
	//------------

	public const int MinimalNumberOfTurn = 0;
	/// <summary>
	/// Turn counts above this value are shown as InfiniteString by FormatNumberOfTurns.
	/// </summary>
	public const int MaximalNumberOfTurn = 1000;

	public static string InfiniteString = "[infinite]";
	public static string NoProgressString = "-";


	// EDITOR FIELDS
	// --------------

	public AgePrimitiveLabel Rank;
	public AgePrimitiveImage RoleIcon;
	public AgePrimitiveImage Icon;
	public AgePrimitiveLabel Title;
	public AgeTransform Progress;
	public AgePrimitiveImage TurnIcon;
	public AgePrimitiveImage InvalidIcon;
	public AgePrimitiveLabel RemainingTurnLabel;
	public AgeTooltip TurnTooltip;

	public AgeTransform MainButton;
	public BuyoutButton[] BuyoutButtons;

	public GuiHighlightBaseTarget HighlightTarget;


	// PROPERTIES
	// ----------

	public Construction Construction { get; private set; } // We keep a ref to construction so we don't lose the GUID, we need GUID to recheck turn informations when we swap IGuiConstructible.

	public IGuiConstructible GuiConstructible { get; private set; }


	// INTERNAL FIELDS
	// ---------------

	protected ColonizedStarSystem colonizedStarSystem = null;
	protected DepartmentOfTheTreasury departmentOfTheTreasury = null;
	protected GameObject client = null;

	protected IGameEntity constructionTarget = null;

	private List<FailureInfo> failureInfos = new List<FailureInfo>( );
	private int remainingTurns = int.MaxValue;
	private bool constructionWillBeCancelled = false;

	private bool checkPrerequisites = false;

	private int lastRank = -1;

	private GuiStarSystemResourceImprovement guiStarSystemResourceImprovement;


	/// <summary>
	/// Maps a turn count to its label: 1001 gives InfiniteString, 0 or a negative count gives
	/// NoProgressString, and 7 gives "7".
	/// </summary>
	public static string FormatNumberOfTurns(int numberOfTurn)
	{
		if (numberOfTurn > MaximalNumberOfTurn)
		{
			return ConstructionLine.InfiniteString;
		}
		if (numberOfTurn <= 0)
		{
			return ConstructionLine.NoProgressString;
		}
		return numberOfTurn.ToString( );
	}


	// INTERFACE METHODS
	// -----------------

	public void Bind(Construction construction, ColonizedStarSystem colonizedStarSystem, GameObject client)
	{
		this.Construction = construction;
		// The wrapper is built from the constructible element and then handed the construction, so
		// any wrapper member that needs the construction is usable only after the next line.
		this.GuiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Construction.ConstructibleElement);
		this.GuiConstructible.Construction = this.Construction;
		this.colonizedStarSystem = colonizedStarSystem;
		this.departmentOfTheTreasury = this.colonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>( );
		this.client = client;

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>( );

		// If the context GUID is not in the repository, constructionTarget stays null and Refresh
		// takes a title branch that does not use it.
		gameEntityRepositoryService.TryGetValue(this.Construction.ConstructionContext.GUID, out this.constructionTarget);

		this.AgeTransform.Visible = true;

		// Only resource-improvement wrappers receive the star system; Unbind detaches it again so
		// the wrapper holds no system after the line is released.
		this.guiStarSystemResourceImprovement = this.GuiConstructible as GuiStarSystemResourceImprovement;
		if (guiStarSystemResourceImprovement != null && this.colonizedStarSystem != null)
		{
			this.guiStarSystemResourceImprovement.ColonizedStarSystem = this.colonizedStarSystem;
		}
	}

	public void Unbind( )
	{
		// Resetting to -1 makes the next Refresh call Specify on the highlight target again for
		// any non-negative rank.
		this.lastRank = -1;

		if (this.HighlightTarget != null)
		{
			this.HighlightTarget.Unregister( );
		}

		if (this.guiStarSystemResourceImprovement != null)
		{
			this.guiStarSystemResourceImprovement.ColonizedStarSystem = null;
			this.guiStarSystemResourceImprovement = null;
		}

		this.AgeTransform.Visible = false;
		this.AgeTransform.AgeTooltip.ReleaseData( );

		this.Construction = null;
		this.GuiConstructible = null;
		this.colonizedStarSystem = null;
		this.departmentOfTheTreasury = null;
		this.client = null;
		this.constructionTarget = null;
	}

	/// <summary>
	/// Rank is zero-based and displayed one-based, so rank 0 shows "1".
	/// </summary>
	public void Refresh(int rank, ref int turnOffset, List<IStock> previousConstructionSurplus)
	{
		this.Rank.Text = (rank + 1).ToString( );

		this.constructionWillBeCancelled = this.Construction.WillBeCancelled( );

		// Title branches are checked in order, so a planet target wins over a curiosity-expedition
		// context, and the plain wrapper title is used only when no earlier case matches.
		if (this.constructionTarget is Planet)
		{
			Planet planet = this.constructionTarget as Planet;

			this.Title.Text = Gui.Localize("%PlanetColonizationConstructionTitle", Gui.Localize(planet.LocalizedName));
		}
		else if (this.Construction.ConstructionContext is PlanetCuriosityExpeditionContext)
		{
			PlanetCuriosityExpeditionContext planetCuriosityExpeditionActionContext = this.Construction.ConstructionContext as PlanetCuriosityExpeditionContext;
			Curiosity curiosity = planetCuriosityExpeditionActionContext.Curiosity;

			var description = Gui.GetLocalizedTitle(curiosity.CuriosityDefinition.DisplayedType);
			var title = curiosity.CuriosityController.LocalizedName;
			this.Title.Text = Gui.Localize("%PlanetCuriosityExpeditionTitle", description, title);
		}
		else if (this.constructionTarget is ColonizedPlanet)
		{
			ColonizedPlanet colonizedPlanet = this.constructionTarget as ColonizedPlanet;

			this.Title.Text = Gui.Localize("%PlanetConstructionFormat", Gui.Localize(colonizedPlanet.LocalizedName), Gui.Localize(this.GuiConstructible.Title));
		}
		else if (this.GuiConstructible is GuiShipDesign)
		{
			this.Title.Text = this.GuiConstructible.GetFullTitle(this.Title, this.Title.WordWrap);
		}
		else
		{
			this.Title.Text = this.GuiConstructible.Title;
		}

		this.Icon.Image = this.GuiConstructible.GetImage(Gui.ImageSize.Small);

		// The role icon is hidden first so that a line rebound from a ship design to another
		// constructible does not keep the old icon.
		this.RoleIcon.Visible = false;
		if (this.GuiConstructible is GuiShipDesign)
		{
			GuiShipDesign guiShipDesign = this.GuiConstructible as GuiShipDesign;

			if (string.IsNullOrEmpty(guiShipDesign.Role) == false)
			{
				this.RoleIcon.Visible = true;
				GuiElement role = Gui.GetGuiElement(guiShipDesign.Role);
				this.RoleIcon.Image = Gui.GetTexture(role, Gui.ImageSize.Small);

				AgeTooltip tooltip = this.RoleIcon.AgeTransform.AgeTooltip;
				tooltip.Content = role.Description;

				// Without a client the tooltip keeps its previous anchor settings.
				if (this.client != null)
				{
					tooltip.Anchor = this.client.GetComponent<AgeTransform>( );
					tooltip.AnchorMode = AgeTooltipAnchorMode.NextToAnchor;
				}
			}
		}

		// Resetting to int.MaxValue before the turn refresh means that in the will-be-cancelled
		// path, which returns early, RefreshBuyout sees int.MaxValue and does not apply its
		// finishes-next-turn override.
		this.remainingTurns = int.MaxValue;
		this.RefreshRemainingTurns(ref turnOffset, previousConstructionSurplus);

		// Must follow RefreshRemainingTurns because RefreshBuyout reads remainingTurns and
		// checkPrerequisites written there.
		this.RefreshBuyoutButtons( );

		this.AgeTransform.AgeTooltip.Class = this.GuiConstructible.TooltipClass;
		this.AgeTransform.AgeTooltip.Content = this.GuiConstructible.Title;
		this.AgeTransform.AgeTooltip.Target = this.GuiConstructible;
		// The line stays enabled unless the system node is locked and the construction already has
		// investment or a buyout; with a locked node and no investment it is still enabled.
		this.AgeTransform.Enable = !this.colonizedStarSystem.Node.IsLocked || (!this.Construction.IsAlreadyInvested && !this.Construction.IsAlreadyBoughtOut);

		var context = this.Construction.ConstructionContext as CustomSerializableConstructionContext;
		// For a custom context aimed at a colonized planet the tooltip receives the planet itself;
		// every other case receives the context object.
		if (context != null && context.Target is ColonizedPlanet)
		{
			this.AgeTransform.AgeTooltip.Context = context.Target;
		}
		else
		{
			this.AgeTransform.AgeTooltip.Context = this.Construction.ConstructionContext;
		}

		// Specify runs only when the rank changes, so repeated refreshes at the same position do
		// not re-register the highlight.
		if (this.lastRank != rank)
		{
			this.lastRank = rank;

			if (this.HighlightTarget != null)
			{
				this.HighlightTarget.Specify(rank.ToString( ));
			}
		}
	}

	private void RefreshRemainingTurns(ref int turnOffset, List<IStock> previousConstructionSurplus)
	{
		// A construction marked for cancellation is greyed out at half opacity and its turn values
		// are not computed.
		if (this.constructionWillBeCancelled)
		{
			this.InvalidIcon.Visible = true;
			this.TurnIcon.Visible = false;
			this.RemainingTurnLabel.Visible = false;
			this.Progress.Visible = false;
			this.Title.TintColor = Gui.GetColor("ColorLabelInvalid");
			this.TurnTooltip.Content = Gui.ColorizeText(Gui.Localize("%FailureConstructionWillBeCancelledDescription"), this.Title.TintColor);
			this.AgeTransform.Alpha = 0.5f;
			return;
		}

		int currentTurnEstimation;
		float cost;
		float accumulatedCost;
		bool isValid;
		// The constructible element is passed twice; the resulting estimate, accumulated cost,
		// total cost and validity all drive the rest of this method.
		DepartmentOfTheTreasury.GetRemainingTurns(
			this.colonizedStarSystem.Empire,
			this.Construction.ConstructionContext,
			this.Construction.ConstructibleElement,
			this.Construction.ConstructibleElement,
			this.Construction,
			previousConstructionSurplus,
			out currentTurnEstimation,
			out accumulatedCost,
			out cost,
			out isValid,
			ConstructionFlags.PrerequisiteAsArray);

		// Stored for RefreshBuyout, which forces the buyout button to disabled when this is false.
		this.checkPrerequisites = isValid;
		if (isValid == false)
		{
			this.InvalidIcon.Visible = true;
			this.TurnIcon.Visible = false;
			this.RemainingTurnLabel.Visible = false;
			this.Progress.Visible = false;
			this.Title.TintColor = Gui.GetColor("ColorLabelInvalid");
			this.TurnTooltip.Content = Gui.ColorizeText(Gui.Localize("%FailureConstructionNoLongerValidDescription"), this.Title.TintColor);
			this.AgeTransform.Alpha = 0.5f;
			return;
		}


		this.InvalidIcon.Visible = false;
		this.TurnIcon.Visible = true;
		this.RemainingTurnLabel.Visible = true;
		this.Title.TintColor = Gui.GetColor("ColorLabelVariable");
		this.AgeTransform.Alpha = 1.0f;

		if (cost < float.PositiveInfinity)
		{
			// True when the offset was finite before this line's estimate is added; it decides
			// which tooltip appears if the sum then reaches int.MaxValue.
			bool turnOffsetLargerThanMaxValue = turnOffset < int.MaxValue;

			if (turnOffset < int.MaxValue)
			{
				// The sum is done in long and clamped, so an offset of 3 and an estimate of 2 give
				// 5, while a sum beyond int.MaxValue stops at int.MaxValue instead of wrapping to
				// a negative number.
				turnOffset = (int)Math.Min((long)turnOffset + currentTurnEstimation, int.MaxValue);
			}

			// At least one turn is displayed, so an offset of 0 shows "1" rather than
			// NoProgressString.
			int remainingTurns = Mathf.Max(1, turnOffset);
			this.remainingTurns = remainingTurns;

			if (this.remainingTurns < int.MaxValue)
			{
				this.RemainingTurnLabel.Text = ConstructionLine.FormatNumberOfTurns(remainingTurns);
				this.TurnTooltip.Content = Gui.Localize("%ConstructionTurnsDescription", this.remainingTurns);
			}
			else
			{
				this.RemainingTurnLabel.Text = ConstructionLine.FormatNumberOfTurns(0);
				// If the offset was finite before this line, the null-industry key is used; if an
				// earlier line had already set it to int.MaxValue, the blocked-by-infinite key is
				// used.
				this.TurnTooltip.Content = turnOffsetLargerThanMaxValue ? "%ConstructionTurnsNullIndustryDescription" : "%ConstructionTurnsBlockedByInfiniteDescription";
			}
		}
		else
		{
			this.RemainingTurnLabel.Text = ConstructionLine.FormatNumberOfTurns(int.MaxValue);
			this.remainingTurns = int.MaxValue;
			// An infinite cost sets the shared offset to int.MaxValue, so every later line sharing
			// it also lands in the int.MaxValue branch above.
			turnOffset = int.MaxValue;
			this.TurnTooltip.Content = "%ConstructionTurnsInfiniteDescription";
		}

		// The ratio is clamped to 1, so 30 of 120 gives 0.25 and PercentRight 25; a zero cost
		// gives 0, and an infinite cost with a finite accumulated cost also gives 0, which hides
		// the bar.
		float progress = cost > 0 ? Mathf.Min(accumulatedCost / cost, 1) : 0.0f;

		this.Progress.Visible = progress > 0;
		if (this.Progress.Visible)
		{
			this.Progress.PercentRight = 100 * progress;
		}
	}

	private void RefreshBuyout(BuyoutButton buyoutButton)
	{
		float buyoutCost = 0;

		this.failureInfos.Clear( );
		// The resource name is prefixed with "Empire" and compared with the treasury resource
		// constants below; a currency matching neither keeps its existing tooltip content.
		string empireCurrency = "Empire" + buyoutButton.Resource.ToString( );
		bool canBuyout = this.departmentOfTheTreasury.CanBuyout(this.Construction, empireCurrency, this.colonizedStarSystem, out buyoutCost, this.failureInfos, false);

		// Hide buyout button if requested overriding buyout logic
		for (int processes = 0; processes < this.failureInfos.Count; processes++)
		{
			// These two failures hide the button completely and skip every later check.
			if (this.failureInfos[processes].Flag == FailureFlags.BuyoutTechnologyNotUnlocked ||
				this.failureInfos[processes].Flag == FailureFlags.BuyoutIncompatibleAffinity)
			{
				buyoutButton.AgeTransform.Visible = false;
				return;
			}
		}

		// Ovverride actual disabling checks for next turn and removed prereqs constructions
		if (this.remainingTurns <= 1)
		{
			this.failureInfos.Clear( );
			canBuyout = false;
			FailureInfo.Add(FailureFlags.ConstructionWillBeFinishedNextTurn, this.failureInfos);
		}
		if (checkPrerequisites == false)
		{
			this.failureInfos.Clear( );
			canBuyout = false;
			FailureInfo.Add(FailureFlags.ConstructionNoLongerValid, this.failureInfos);
		}

		if (canBuyout == false)
		{
			buyoutButton.AgeTransform.Visible = true;
			buyoutButton.AgeTransform.Enable = false;
			if (empireCurrency == DepartmentOfTheTreasury.Resources.EmpireMoney)
			{
				buyoutButton.Tooltip.Content = Gui.FormatFailureInfos("%ConstructionBuyoutDescription", this.failureInfos);
			}
			else if (empireCurrency == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
			{
				buyoutButton.Tooltip.Content = Gui.FormatFailureInfos("%ConstructionEmpirePointBuyoutDescription", this.failureInfos);
			}

			// The first matching flag in list order decides: forbidden, cancelled or turn-based
			// shows "x", already bought out or finishing next turn shows "-", and otherwise the
			// cost is shown.
			for (int processes = 0; processes < this.failureInfos.Count; processes++)
			{
				if (this.failureInfos[processes].Flag == FailureFlags.BuyoutForbiddenOnThisConstruction
					|| this.failureInfos[processes].Flag == FailureFlags.ConstructionWillBeCancelled
					|| this.failureInfos[processes].Flag == FailureFlags.ConstructionIsTurnBased)
				{
					buyoutButton.CostLabel.Text = "x";
					return;
				}
				else if (this.failureInfos[processes].Flag == FailureFlags.ConstructionAlreadyBoughtOut
					|| this.failureInfos[processes].Flag == FailureFlags.ConstructionWillBeFinishedNextTurn)
				{
					buyoutButton.CostLabel.Text = "-";
					return;
				}
			}

			// The cost is rounded up before formatting, so 12.3 is shown as 13.
			buyoutButton.CostLabel.Text = Gui.FormatAmount(Mathf.Ceil(buyoutCost), true, false, false);
		}
		else
		{
			buyoutButton.AgeTransform.Visible = true;
			buyoutButton.AgeTransform.Enable = true;
			buyoutButton.CostLabel.Text = Gui.FormatAmount(Mathf.Ceil(buyoutCost), true, false, false);
			if (empireCurrency == DepartmentOfTheTreasury.Resources.EmpireMoney)
			{
				buyoutButton.Tooltip.Content = "%ConstructionBuyoutDescription";
			}
			else if (empireCurrency == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
			{
				buyoutButton.Tooltip.Content = "%ConstructionEmpirePointBuyoutDescription";
			}
		}
	}

	private void RefreshBuyoutButtons( )
	{
		for (int idx = 0; idx < this.BuyoutButtons.Length; idx++)
		{
			this.RefreshBuyout(this.BuyoutButtons[idx]);
		}
	}

	private void OnDragStartedCb(GameObject obj)
	{
		if (this.client != null)
		{
			// The line passes itself so the client can tell which queue entry is being dragged;
			// with no client the event is dropped.
			this.client.SendMessage("OnDragStarted", this);
		}
	}

	private void OnDragMovedCb(Vector2 offset)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnDragMoved", offset);
		}
	}

	private void OnDragCompletedCb(GameObject obj)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnDragCompleted", this);
		}
	}

	private void OnCancelCb(GameObject obj = null)
	{
		// In god mode the cancel button posts a money buyout order with its last flag set instead
		// of cancelling, unless the construction is already bought out or carries the no-buyout
		// tag; either way no cancel message is sent.
		if (GodGalaxyCursor.IsGuiInGodMode( ))
		{
			if (!this.Construction.IsAlreadyBoughtOut &&
				!this.Construction.ConstructibleElement.Tags.Contains(ConstructibleTags.TagNoBuyout))
			{
				PlayerController playerController = Gui.GetActivePlayerController( );
				Order order = new OrderBuyoutConstruction(playerController.Empire.Index, this.colonizedStarSystem.GUID, this.Construction.GUID, DepartmentOfTheTreasury.Resources.EmpireMoney, true);
				playerController.PostOrder(order);
			}
			return;
		}

		if (this.client != null)
		{
			this.client.SendMessage("OnCancelConstruction", this);
		}
	}

	/// <summary>
	/// Posts a buyout order paid in money; OnEmpirePointBuyoutCb differs only in paying with empire
	/// points.
	/// </summary>
	private void OnBuyoutCb(GameObject obj = null)
	{
		PlayerController playerController = Gui.GetActivePlayerController( );
		Order order = new OrderBuyoutConstruction(playerController.Empire.Index, this.colonizedStarSystem.GUID, this.Construction.GUID, DepartmentOfTheTreasury.Resources.EmpireMoney, false);
		playerController.PostOrder(order);
	}

	private void OnEmpirePointBuyoutCb(GameObject obj = null)
	{
		PlayerController playerController = Gui.GetActivePlayerController( );
		Order order = new OrderBuyoutConstruction(playerController.Empire.Index, this.colonizedStarSystem.GUID, this.Construction.GUID, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, false);
		playerController.PostOrder(order);
	}
}
