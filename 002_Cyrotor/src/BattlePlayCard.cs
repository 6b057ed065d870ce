/*
 * Displays one slot of a battle play deck as a card that can be dragged, dropped onto, clicked and
 * hovered. Bind stores the owning window, empires and flags. Refresh then shows the group matching
 * the slot status and fills in the title, family icon, effect list, flotilla range indicators and
 * tooltip. Drop and click callbacks report to the owning window by message. "OnDeckChanged"
 * carries a PlayCardDropInfo with the target and dragged cards, and "OnClickPlayCb" carries this
 * card's game object.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattlePlayCard : GuiBehaviour, IDragDropItem
{
	public DraggableItem MyDraggableItem;
	public AgeTransform DragFrame;
	public AgeTransform MainGroup;
	public AgeControlToggle Toggle;
	public AgePrimitiveLabel PlayTitle;
	public AgeTransform FlotillaRangeIndicators;
	public AgePrimitiveImage FamilyIcon;
	public GuiEffectMapper FamilyEffectsMapper;
	public AgePrimitiveLabel NoEffectsLabel;
	public AgePrimitiveImage EffectsBackground;
	public AgeTransform EmptyGroup;
	public AgePrimitiveFrame EmptyFrame;
	public AgeTransform LockedGroup;
	public AgeTooltip Tooltip;
	public GuiHighlightBaseTarget Highlight;

	/// <summary>
	/// Dash animation speed of the empty frame while a dragged item hovers over the card; zero
	/// stops the animation.
	/// </summary>
	public float EmptyFrameDashSpeedOnHover = 60f;

	public GuiBattlePlaySlot GuiBattlePlaySlot
	{
		get;
		private set;
	}

	public GuiWindow Client
	{
		get;
		private set;
	}

	public Empire Empire
	{
		get;
		private set;
	}

	public Empire OpposingEmpire
	{
		get;
		private set;
	}

	public List<EncounterFlotillaSetup> FlotillaSetups
	{
		get;
		private set;
	}

	public bool CanDrag
	{
		get;
		private set;
	}

	public bool IsDeckSlot
	{
		get;
		private set;
	}

	public int Index
	{
		get;
		private set;
	}

	public void Bind(GuiWindow client, GuiBattlePlaySlot guiBattlePlaySlot, Empire empire, bool canDrag, bool isDeckSlot, int index, StaticString failureFlag = null, Empire opposingEmpire = null, List<EncounterFlotillaSetup> flotillaSetups = null)
	{
		this.Client = client;
		this.Empire = empire;
		this.Index = index;
		this.CanDrag = canDrag;
		this.IsDeckSlot = isDeckSlot;
		this.OpposingEmpire = opposingEmpire;
		this.FlotillaSetups = flotillaSetups;
		// The drag frame shows for draggable cards, and also for deck slots that can't be dragged.
		this.DragFrame.Visible = this.CanDrag || this.IsDeckSlot;
		this.Refresh(guiBattlePlaySlot, failureFlag);
	}

	public void Unbind()
	{
		this.Client = null;
		this.GuiBattlePlaySlot = null;
	}

	public void Refresh(GuiBattlePlaySlot guiBattlePlaySlot, StaticString failureFlag = null)
	{
		this.GuiBattlePlaySlot = guiBattlePlaySlot;
		// Each group mirrors one slot state: Filled, Available or Locked.
		this.MainGroup.Visible = (this.GuiBattlePlaySlot.Status == EncounterPlayDeckSlot.SlotState.Filled);
		this.EmptyGroup.Visible = (this.GuiBattlePlaySlot.Status == EncounterPlayDeckSlot.SlotState.Available);
		this.LockedGroup.Visible = (this.GuiBattlePlaySlot.Status == EncounterPlayDeckSlot.SlotState.Locked);
		// Only a filled slot on a draggable card can start a drag.
		this.MyDraggableItem.CanDrag = (this.GuiBattlePlaySlot.Status == EncounterPlayDeckSlot.SlotState.Filled && this.CanDrag);
		// RefreshMainGroup checks the MainGroup visibility set just above, so it fills content
		// only for filled slots.
		this.RefreshMainGroup();
		this.RefreshTooltip(failureFlag);
	}

	public void OnApplyDrop(GameObject obj, DraggableItem.DragDropItemStatus status, bool success)
	{
		// As drop target of a successful drop, this stops the hover animation. It reports a deck
		// change only if the dropped object is a play card and this slot isn't already filled.
		if (status == DraggableItem.DragDropItemStatus.Receiver && success)
		{
			this.EmptyFrame.DashSpeed = 0f;
			BattlePlayCard component = obj.GetComponent<BattlePlayCard>();
			if (component != null && this.GuiBattlePlaySlot.Status != EncounterPlayDeckSlot.SlotState.Filled)
			{
				this.Client.SendMessage("OnDeckChanged", new PlayCardDropInfo(this, component));
			}
		}
		else if (status == DraggableItem.DragDropItemStatus.Provider && !success)
		{
			// When this card was dragged from a filled deck slot and the drop failed, the window
			// gets a deck change with no target card.
			if (this.IsDeckSlot)
			{
				if (this.GuiBattlePlaySlot.Status == EncounterPlayDeckSlot.SlotState.Filled)
				{
					this.Client.SendMessage("OnDeckChanged", new PlayCardDropInfo(null, this));
				}
			}
		}
		// The sound plays after every drop outcome, including ones that send no message.
		Gui.PlaySound(4116586482u);
	}

	public void OnCancelDrop(GameObject obj, DraggableItem.DragDropItemStatus status)
	{
		if (status == DraggableItem.DragDropItemStatus.Receiver)
		{
			// A cancelled drop onto this card resets the dash animation as if the pointer had
			// left.
			this.OnMouseLeaveCb(obj);
		}
	}

	private void RefreshMainGroup()
	{
		if (this.MainGroup.Visible)
		{
			this.PlayTitle.Text = this.GuiBattlePlaySlot.Title;
			this.FlotillaRangeIndicators.RefreshChildrenIList(this.FlotillaRangeIndicators.Children, new AgeTransform.RefreshTableItem<AgeTransform>(this.RefreshFlotillaRangeIndicator));
			// The texture and description keys are "Play" followed by the family name.
			this.FamilyIcon.Image = Gui.GetTexture("Play" + (string)this.GuiBattlePlaySlot.GuiCard.EncounterPlayDefinition.FamilyName, Gui.ImageSize.Medium, null);
			this.FamilyIcon.AgeTransform.AgeTooltip.Content = Gui.GetLocalizedDescription("Play" + (string)this.GuiBattlePlaySlot.GuiCard.EncounterPlayDefinition.FamilyName);
			if (this.EffectsBackground != null)
			{
				this.EffectsBackground.Image = this.GuiBattlePlaySlot.GetImage(Gui.ImageSize.Medium);
			}

			// Effects come from the play's estimated modifiers, computed with a null enemy play.
			var modifiersFromEnemyPlay = this.GuiBattlePlaySlot.GuiCard.EncounterPlayDefinition.GetEstimatedModifiersFromEnemyPlay(null);
			List<SimulationEffect.EffectDescription> list = new List<SimulationEffect.EffectDescription>();
			SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
			simulationEffectParser.ParseSimulationDescriptors(modifiersFromEnemyPlay, ref list, "ClassEmpire", null, null, true, false, 0, 1f);
			if (list.Count > 0)
			{
				this.FamilyEffectsMapper.LoadEffects(list, true, false, false);
				this.FamilyEffectsMapper.EffectLinesTable.Visible = true;
				this.NoEffectsLabel.Visible = false;

				// A table taller than the mapper, counting its top and bottom margins, is pinned
				// to its top margin so any overflow runs off the bottom; a shorter table is
				// centered.
				if (this.FamilyEffectsMapper.EffectLinesTable.Height + this.FamilyEffectsMapper.EffectLinesTable.PixelMarginTop + this.FamilyEffectsMapper.EffectLinesTable.PixelMarginBottom > this.FamilyEffectsMapper.AgeTransform.Height)
				{
					this.FamilyEffectsMapper.EffectLinesTable.Y = this.FamilyEffectsMapper.EffectLinesTable.PixelMarginTop;
				}
				else
				{
					this.FamilyEffectsMapper.EffectLinesTable.CenterOnParentVertically();
				}
			}
			else
			{
				this.FamilyEffectsMapper.EffectLinesTable.Visible = false;
				this.NoEffectsLabel.Visible = true;
			}
		}
	}

	private void RefreshFlotillaRangeIndicator(AgeTransform tableItem, AgeTransform child, int index)
	{
		BattlePlayCardRangeIndicator component = tableItem.GetComponent<BattlePlayCardRangeIndicator>();
		if (component != null)
		{
			// Range indicator i pairs with flotilla setup i. With no list, or a list too short, it
			// gets null, which leaves the indicator enabled.
			EncounterFlotillaSetup flotillaSetup = (this.FlotillaSetups != null && index < this.FlotillaSetups.Count) ? this.FlotillaSetups[index] : null;
			component.Refresh(this.GuiBattlePlaySlot.GetFlotillaOptimalRangeIndex(index), this.Empire, flotillaSetup);
		}
	}

	private void RefreshTooltip(StaticString failureFlag)
	{
		if (this.Tooltip == null)
		{
			return;
		}

		string content = string.Empty;
		switch (this.GuiBattlePlaySlot.Status)
		{
			case EncounterPlayDeckSlot.SlotState.Filled:
				DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
				float playSelectionsCount = departmentOfDefense.GetPlaySelectionsCount(this.GuiBattlePlaySlot.GuiCard.EncounterPlayDefinition.Name);
				float playSelectionsCountOverall = departmentOfDefense.PlaySelectionsCountOverall;
				// The selection rate is this play's picks over all picks, e.g. 3 of 12 gives 0.25;
				// with no picks at all the rate is 0.
				float overallRate = (playSelectionsCountOverall > 0f) ? (playSelectionsCount / playSelectionsCountOverall) : 0f;
				if (this.OpposingEmpire != null)
				{
					float playSelectionsCountAgainstEmpire = departmentOfDefense.GetPlaySelectionsCountAgainstEmpire(this.GuiBattlePlaySlot.GuiCard.EncounterPlayDefinition.Name, this.OpposingEmpire.Index);
					float playSelectionsCountOverallAgainstEmpire = departmentOfDefense.GetPlaySelectionsCountOverallAgainstEmpire(this.OpposingEmpire.Index);
					float rateAgainstEmpire = (playSelectionsCountOverallAgainstEmpire > 0f) ? (playSelectionsCountAgainstEmpire / playSelectionsCountOverallAgainstEmpire) : 0f;
					// The player's own card shows both the overall rate and the rate against this
					// empire; another empire's card shows only its rate against the opposing
					// empire.
					if (this.Empire == Gui.PlayerEmpire)
					{
						content = Gui.Localize("%AdvancedPlayPlayerAgainstEmpireSelectionRateTitle", overallRate.ToString(0, true, false), rateAgainstEmpire.ToString(0, true, false));
					}
					else
					{
						content = Gui.Localize("%AdvancedPlayEnemySelectionRateTitle", rateAgainstEmpire.ToString(0, true, false));
					}
				}
				else
				{
					content = Gui.Localize("%AdvancedPlayPlayerSelectionRateTitle", overallRate.ToString(0, true, false));
				}
				this.Tooltip.Class = this.GuiBattlePlaySlot.GuiCard.TooltipClass;
				this.Tooltip.Target = this.GuiBattlePlaySlot.GuiCard;
				break;
			case EncounterPlayDeckSlot.SlotState.Available:
			case EncounterPlayDeckSlot.SlotState.Locked:
				this.Tooltip.Class = "Simple";
				this.Tooltip.Target = null;
				// The key includes the status name, e.g. "%BattlePlayCardLockedDescription".
				content = Gui.Localize("%BattlePlayCard" + this.GuiBattlePlaySlot.Status.ToString() + "Description");
				break;
		}

		// A failure flag wraps the content through Gui.FormatFailure rather than replacing it.
		if (failureFlag != null)
		{
			this.Tooltip.Content = Gui.FormatFailure(content, failureFlag, null, null, null);
		}
		else
		{
			this.Tooltip.Content = content;
		}
	}

	private void OnClickCb(GameObject obj)
	{
		// Draggable cards keep the toggle off and send no click. Other cards toggle on and notify
		// the window when one is bound.
		if (this.CanDrag)
		{
			this.Toggle.State = false;
		}
		else
		{
			this.Toggle.State = true;
			if (this.Client != null)
			{
				this.Client.SendMessage("OnClickPlayCb", base.gameObject);
			}
		}
	}

	private void OnMouseEnterCb(GameObject obj)
	{
		// The empty-frame dashes animate on hover only while something is being dragged.
		if (Gui.GuiService.ActiveDraggableItem != null)
		{
			this.EmptyFrame.DashSpeed = this.EmptyFrameDashSpeedOnHover;
		}
	}

	private void OnMouseLeaveCb(GameObject obj)
	{
		if (this.EmptyFrame.DashSpeed != 0f)
		{
			this.EmptyFrame.DashSpeed = 0f;
		}
	}

	/// <summary>
	/// Payload for "OnDeckChanged": the card dropped onto, which is null when a deck card was
	/// dragged off without landing, and the card being dragged.
	/// </summary>
	public class PlayCardDropInfo
	{
		public PlayCardDropInfo(BattlePlayCard targetCard, BattlePlayCard draggedCard)
		{
			this.TargetCard = targetCard;
			this.DraggedCard = draggedCard;
		}

		public BattlePlayCard TargetCard { get; set; }

		public BattlePlayCard DraggedCard { get; set; }
	}
}
