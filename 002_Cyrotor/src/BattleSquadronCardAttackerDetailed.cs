/*
 * Keeps a detailed squadron card in step with the attackers docked on its squadron and with its
 * own damage history. Bind needs a prior Load. After the base Bind it subscribes to the holder's
 * simulation changes and asks the battle scan view window for this holder's card providers. For
 * each BattleSquadronCardController among them it adds a card for every attacker already
 * registered, then follows later additions and removals. Unbind drops both subscriptions before
 * the base unbinds, and the health labels and title can be tinted by side.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class BattleSquadronCardAttackerDetailed : BattleSquadronCardDetailed
{
	#region Public Member Variables
	public bool ColorizeHealthLabels;
	public AgePrimitiveLineRectilinear HealthLabelsSeparator;
	#endregion

	#region Private Member Variables
	/// <summary>
	/// Overwritten for each provider that Bind walks; Unbind unsubscribes from whatever value is
	/// left in it.
	/// </summary>
	private BattleSquadronCardController squadronCardController;
	#endregion

	#region BattleSquadronCardDetailed Overrides
	public override void Bind(IGuiBattleCardHolder battleCardHolder, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
	{
		// Without a prior Load the method logs and returns before the base Bind or any
		// subscription.
		if (!this.isLoaded)
		{
			Gui.LogError("Trying to bind an unloaded BattleSquadronCardAttackerDetailed. Please load it before binding it!");
			return;
		}

		base.Bind(battleCardHolder, galaxyEncounter, visibilityObstacles);

		this.GuiBattleCardHolder.SimulationPropertyChanged += GuiBattleCardHolder_SimulationPropertyChanged;

		BattleScanViewWindow battleScanViewWindow = Gui.GuiService.GetWindow<BattleScanViewWindow>(true);
		// With no scan view window, no attacker cards are added and no collection subscription is
		// made.
		if (battleScanViewWindow != null)
		{
			foreach (IDockHolderEntityCardProvider dockHolderEntityCardProvider in battleScanViewWindow.GetDockHolderEntityCardProviders(this.GuiBattleCardHolder))
			{
				this.squadronCardController = (dockHolderEntityCardProvider as BattleSquadronCardController);
				if (this.squadronCardController != null)
				{
					// Registered all already docked Entities
					for (int i = 0; i < this.squadronCardController.RegisteredAttackers.Count; i++)
					{
						// Attackers registered before this Bind go through the same
						// AddDockedEntityCard call as the change handler, with the same table,
						// prefabs and count limit.
						this.AddDockedEntityCard(this.attackingDockedEntities, this.squadronCardController.RegisteredAttackers[i], this.AttackingEntityCardsTable, this.AttackingEntityCardPrefab, this.AttackingEntityStackCardPrefab, this.AttackingEntityCardsMaxCount);
					}

					// Subscribe for futures docking
					this.squadronCardController.OnRegisteredAttackersCollectionChanged += BattleSquadronCardController_OnRegisteredAttackersCollectionChanged;
				}
			}
		}

		if (this.ColorizeHealthLabels)
		{
			// Enemy colour for any holder whose Empire differs from the player's empire, player
			// colour otherwise; RefreshTitle makes the same choice for the title.
			Color healthLabelColor = this.GuiBattleCardHolder.Empire != Gui.PlayerEmpire
				? Gui.GetColor("ColorBattleEnemySide", false)
				: Gui.GetColor("ColorBattlePlayerSide", false);

			this.HealthLabel.TintColor = healthLabelColor;
			this.MaxHealthLabel.TintColor = healthLabelColor;

			// The separator is optional and is tinted only when assigned.
			if (this.HealthLabelsSeparator != null)
			{
				this.HealthLabelsSeparator.TintColor = healthLabelColor;
			}
		}
	}

	public override void Unbind()
	{
		// Removing a handler that was never added, as after a Bind that returned early, has no
		// effect in C#.
		this.GuiBattleCardHolder.SimulationPropertyChanged -= this.GuiBattleCardHolder_SimulationPropertyChanged;

		if (this.squadronCardController != null)
		{
			this.squadronCardController.OnRegisteredAttackersCollectionChanged -= BattleSquadronCardController_OnRegisteredAttackersCollectionChanged;
		}

		base.Unbind();
	}

	protected override void RefreshTitle()
	{
		// Each missing piece (label, squadron holder, squadron module definition) ends the refresh
		// early and leaves the label's previous text and colour.
		if (this.ShipTitleLabel == null)
		{
			return;
		}

		GalaxyEncounterModule_Squadron encounterModuleSquadron = this.GuiBattleCardHolder as GalaxyEncounterModule_Squadron;
		if (encounterModuleSquadron == null)
		{
			Gui.LogError("The BattleSquadronCardSimple's GuiBattleCardHolder is not a GalaxyEncounterModule_Squadron.");
			return;
		}

		SquadronModuleDefinition squadronModuleDefinition = encounterModuleSquadron.EncounterModule.ModuleDefinition as SquadronModuleDefinition;
		if (squadronModuleDefinition == null)
		{
			Gui.LogError("The GalaxyEncounterSquadron's Module is not a SquadronModule.");
			return;
		}

		// The symbol key is "SubCategoryModuleSquadron" followed by the enum member name of the
		// squadron type, so each type resolves to its own key.
		string squadronTypeString = squadronModuleDefinition.Type.ToString();
		this.ShipTitleLabel.Text = Gui.GetSymbolString("SubCategoryModuleSquadron" + squadronTypeString, false, false);
		this.ShipTitleLabel.TintColor = this.GuiBattleCardHolder.Empire != Gui.PlayerEmpire
				? Gui.GetColor("ColorBattleEnemySide", false)
				: Gui.GetColor("ColorBattlePlayerSide", false);
	}
	#endregion

	#region Private Methods
	private void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		// Only changes to damage received and health ratio are recorded, and they are recorded as
		// deltas; other properties are ignored.
		if (args.PropertyName == SimulationProperties.EncounterShip.DamageReceived ||
			args.PropertyName == SimulationProperties.EncounterModule_Squadron.HealthRatio)
		{
			this.RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
		}
	}

	private void BattleSquadronCardController_OnRegisteredAttackersCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Elements that are not card holders are ignored, and any action other than Add, Refresh
		// included, is treated as a removal.
		IGuiBattleCardHolder battleCardHolder = e.Element as IGuiBattleCardHolder;
		if (battleCardHolder != null)
		{
			if (e.Action == CollectionChangeAction.Add)
			{
				this.AddDockedEntityCard(this.attackingDockedEntities, battleCardHolder, this.AttackingEntityCardsTable, this.AttackingEntityCardPrefab, this.AttackingEntityStackCardPrefab, this.AttackingEntityCardsMaxCount);
			}
			else
			{
				this.RemoveDockedEntityCard(this.attackingDockedEntities, battleCardHolder, this.AttackingEntityCardsTable, this.AttackingEntityCardsMaxCount);
			}
		}
	}
	#endregion
}
