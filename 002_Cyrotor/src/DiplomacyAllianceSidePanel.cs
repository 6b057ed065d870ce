/*
 * Shows the alliance of an inspected empire: its name, a tooltip listing the members, and the
 * combined faction-pact effects with the other members. Rename and leave buttons post orders
 * through the active player controller. Bind takes the alliance and foreign-affairs department
 * from a GuiEmpire wrapper, and their setters hook change events that mark the panel dirty. The
 * end-turn service is hooked only between OnBeginShow and OnEndHide, so client-state changes
 * refresh the panel only while it is shown.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DiplomacyAllianceSidePanel : SidePanel
{
	/// <summary>
	/// The rename request passes a literal 32, which matches this constant.
	/// </summary>
	public const int AllianceNameMaxChars = 32;

	public AgeTransform AllianceRenameButton;

	public AgePrimitiveLabel AllianceNameLabel;

	public AgeTooltip AllianceTooltip;

	public AgeTransform FactionPactGroup;

	public GuiEffectMapper FactionPactEffectMapper;

	public AgeTransform LeaveAllianceButton;

	private Alliance privateInspectedAlliance;

	private IEndTurnService privateEndTurnService;

	private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;

	public GuiEmpire InspectedGuiEmpire
	{
		get;
		set;
	}

	/// <summary>
	/// The setter moves the collection-change and rename handlers from the old alliance to the new
	/// one, so a rebind never leaves the old alliance refreshing this panel.
	/// </summary>
	public Alliance InspectedAlliance
	{
		get
		{
			return this.privateInspectedAlliance;
		}
		private set
		{
			if (this.privateInspectedAlliance != null)
			{
				this.privateInspectedAlliance.OnEmpireCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.Alliance_OnEmpireCollectionChange);
				this.privateInspectedAlliance.OnRename -= new EventHandler(this.Alliance_OnRename);
			}
			this.privateInspectedAlliance = value;
			if (this.privateInspectedAlliance != null)
			{
				this.privateInspectedAlliance.OnEmpireCollectionChange += new System.ComponentModel.CollectionChangeEventHandler(this.Alliance_OnEmpireCollectionChange);
				this.privateInspectedAlliance.OnRename += new EventHandler(this.Alliance_OnRename);
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
		}
	}

	private DepartmentOfForeignAffairs DepartmentOfForeignAffairs
	{
		get
		{
			return this.privateDepartmentOfForeignAffairs;
		}
		set
		{
			if (this.privateDepartmentOfForeignAffairs != null)
			{
				this.privateDepartmentOfForeignAffairs.FactionPactCollectionChanged -= new EventHandler<System.ComponentModel.CollectionChangeEventArgs>(this.DepartmentOfForeignAffairs_FactionPactCollectionChanged);
			}
			this.privateDepartmentOfForeignAffairs = value;
			if (this.privateDepartmentOfForeignAffairs != null)
			{
				this.privateDepartmentOfForeignAffairs.FactionPactCollectionChanged += new EventHandler<System.ComponentModel.CollectionChangeEventArgs>(this.DepartmentOfForeignAffairs_FactionPactCollectionChanged);
			}
		}
	}

	/// <summary>
	/// The alliance and department are read from the wrapper, so the wrapper must expose both
	/// before Bind is called.
	/// </summary>
	public void Bind(GuiEmpire inspectedGuiEmpire)
	{
		this.InspectedGuiEmpire = inspectedGuiEmpire;
		this.InspectedAlliance = this.InspectedGuiEmpire.Alliance;
		this.DepartmentOfForeignAffairs = this.InspectedGuiEmpire.DepartmentOfForeignAffairs;
	}

	/// <summary>
	/// Dirty is cleared before the sources are detached. The detach order is the reverse of the
	/// bind order.
	/// </summary>
	public void Unbind()
	{
		this.Dirty = false;
		this.DepartmentOfForeignAffairs = null;
		this.InspectedAlliance = null;
		this.InspectedGuiEmpire = null;
	}

	/// <summary>
	/// The service is taken on show and released on hide, so its setter adds exactly one handler
	/// per show.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.EndTurnService = Services.GetService<IEndTurnService>();
	}

	protected override void OnEndHide()
	{
		this.EndTurnService = null;
		base.OnEndHide();
	}

	/// <summary>
	/// Both guards log and return without touching the widgets. The name, member tooltip, pact
	/// effects and button state are then all rebuilt from the current alliance.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (this.InspectedGuiEmpire == null)
		{
			Gui.LogWarning("Trying to refresh DiplomacyAllianceSidePanel without any InspectedGuiEmpire");
			return;
		}
		if (this.InspectedAlliance == null)
		{
			Gui.LogWarning("Trying to refresh DiplomacyAllianceSidePanel without any InspectedAlliance");
			return;
		}
		this.AllianceNameLabel.Text = this.InspectedAlliance.LocalizedName;
		this.AllianceRenameButton.Height = this.AllianceNameLabel.AgeTransform.Height;
		string memberNamesText = string.Empty;
		// Each member adds a "\n- " line, so the tooltip text starts with a line break. Names are
		// given from the inspected empire's point of view, with "%EmpireYouTitle" as the title
		// argument.
		foreach (AllianceEmpire allianceEmpire in this.InspectedAlliance)
		{
			GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(allianceEmpire.Empire);
			memberNamesText = memberNamesText + "\n- " + guiEmpire.GetLeaderName(this.InspectedGuiEmpire.Empire, false, true, true, false, "%EmpireYouTitle");
		}
		this.AllianceTooltip.Content = Gui.Localize("%DiplomacySideAllianceNameDescription", new object[]
		{
			this.InspectedAlliance.LocalizedName,
			memberNamesText
		});
		List<SimulationEffect.EffectDescription> pactEffects = new List<SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		// Skips the inspected empire itself by index. Effects of every other member that has the
		// faction-pact ability are parsed into the one shared list, so the group shows the
		// combined result.
		foreach (AllianceEmpire allianceEmpire in this.InspectedAlliance)
		{
			if (allianceEmpire.Empire.Index != this.InspectedGuiEmpire.Index)
			{
				DiplomaticRelation diplomaticRelation = this.InspectedGuiEmpire.DepartmentOfForeignAffairs.GetDiplomaticRelation(allianceEmpire.Empire);
				DiplomaticAbility abilityValue;
				if (diplomaticRelation != null && diplomaticRelation.TryFindDiplomaticAbility(GuiDiplomaticAbility.FactionPactAbilityName, out abilityValue))
				{
					GuiDiplomaticAbility sourceEffectProvider = new GuiDiplomaticAbility(abilityValue, this.InspectedGuiEmpire.Empire, allianceEmpire.Empire);
					simulationEffectParser.ParseDescriptorEffectProvider(sourceEffectProvider, ref pactEffects, null, true, false);
				}
			}
		}
		// An empty list hides the whole group rather than showing an empty mapper.
		if (pactEffects.Count > 0)
		{
			this.FactionPactGroup.Visible = true;
			this.FactionPactEffectMapper.LoadEffects(pactEffects, true, false, true);
		}
		else
		{
			this.FactionPactGroup.Visible = false;
		}
		// The inner group is arranged before the content group so the outer layout sees its final
		// size; the panel then takes the content height.
		this.FactionPactGroup.ArrangeChildren(false);
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
		// Both buttons are enabled only while the client state is ready. The end-turn handler
		// marks the panel dirty when the turn state changes, so this check runs again.
		this.AllianceRenameButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		this.LeaveAllianceButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
	}

	private void OnRenameCb(GameObject obj = null)
	{
		if (this.InspectedAlliance == null)
		{
			return;
		}
		Gui.GuiService.RequestNewName(Gui.Localize("%AllianceRenameInputDescription", new object[]
		{
			this.InspectedAlliance.LocalizedName
		}), this.InspectedAlliance.LocalizedName, 32, new RenameModalWindow.RenameInputChanged(this.OnAllianceRenameInputChanged), new RenameModalWindow.RenameInputValidated(this.OnAllianceRenameInputValidated));
	}

	/// <summary>
	/// Rejects only an empty name, with the key "RenameEmpty". Length is limited by the 32 passed
	/// to RequestNewName.
	/// </summary>
	private bool OnAllianceRenameInputChanged(string previousName, string newName, ref string failureDescription)
	{
		if (string.IsNullOrEmpty(newName))
		{
			failureDescription = "RenameEmpty";
			return false;
		}
		return true;
	}

	/// <summary>
	/// The name is applied by posting an order, not by changing the alliance here. The completion
	/// callback marks the panel dirty, and the alliance's OnRename event does the same.
	/// </summary>
	private void OnAllianceRenameInputValidated(string newName)
	{
		if (this.InspectedAlliance == null)
		{
			return;
		}
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		OrderChangeAllianceName order = new OrderChangeAllianceName(this.InspectedAlliance.GUID, newName);
		Ticket ticket;
		activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
	}

	private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
	{
		this.Dirty = true;
	}

	private void OnLeaveAllianceCb(GameObject obj = null)
	{
		Gui.GuiService.ShowMessage(Gui.Localize("%ConfirmLeaveAllianceDescription", new object[]
		{
			this.InspectedAlliance.LocalizedName
		}), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmLeaveAlliance), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
	}

	/// <summary>
	/// Any result other than Ok does nothing. The order names the active player's own empire index,
	/// with the relation state given as ColdWar.
	/// </summary>
	private void OnConfirmLeaveAlliance(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Cyrotor.Unity.Game.Orders.Order order = new OrderLeaveAlliance(true, true, DiplomaticRelationState.Names.Major.ColdWar, new int[]
			{
				activePlayerController.Empire.Index
			});
			activePlayerController.PostOrder(order);
		}
	}

	private void Alliance_OnEmpireCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void Alliance_OnRename(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Only these two client states mark the panel dirty, and they are the states where the button
	/// readiness check can change.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}

	private void DepartmentOfForeignAffairs_FactionPactCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}
}
