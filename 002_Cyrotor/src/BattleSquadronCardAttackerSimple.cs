/*
 * Simplified counterpart of the detailed attacker card. After the base Bind it records damage and
 * health-ratio deltas from its holder. It also mirrors the attackers registered on the squadron's
 * BattleSquadronCardController as docked entity cards, adding those already present and following
 * later Add and Remove notifications. Unbind removes both subscriptions before handing over to the
 * base class.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class BattleSquadronCardAttackerSimple : BattleSquadronCardSimple
{
	/// <summary>
	/// Overwritten for each provider Bind walks; Unbind unsubscribes from the value left in it.
	/// </summary>
	private BattleSquadronCardController squadronCardController;

	#region BattleSquadronCardSimple Overrides
	public override void Bind(IGuiBattleCardHolder battleCardHolder, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
	{
		// Bind needs Load first; otherwise it logs and returns with nothing subscribed.
		if (!this.isLoaded)
		{
			Gui.LogError("Trying to bind an unloaded BattleSquadronCardAttackerSimple. Please load it before binding it!");
			return;
		}

		base.Bind(battleCardHolder, galaxyEncounter, visibilityObstacles);

		this.GuiBattleCardHolder.SimulationPropertyChanged += GuiBattleCardHolder_SimulationPropertyChanged;

		BattleScanViewWindow battleScanViewWindow = Gui.GuiService.GetWindow<BattleScanViewWindow>(true);
		// A missing scan view window leaves the attacker table empty and unsubscribed.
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
						// Replays attackers that docked before this card was bound, so the table
						// starts in step with the controller's list.
						this.AddDockedEntityCard(this.attackingDockedEntities, this.squadronCardController.RegisteredAttackers[i], this.AttackingEntityCardsTable, this.AttackingEntityCardPrefab, this.AttackingEntityStackCardPrefab, this.AttackingEntityCardsMaxCount);
					}

					// Subscribe for futures docking
					this.squadronCardController.OnRegisteredAttackersCollectionChanged += BattleSquadronCardController_OnRegisteredAttackersCollectionChanged;
				}
			}
		}
	}

	public override void Unbind()
	{
		// Removing handlers that were never added, as after an early return from Bind, has no
		// effect.
		this.GuiBattleCardHolder.SimulationPropertyChanged -= this.GuiBattleCardHolder_SimulationPropertyChanged;

		if (this.squadronCardController != null)
		{
			this.squadronCardController.OnRegisteredAttackersCollectionChanged -= BattleSquadronCardController_OnRegisteredAttackersCollectionChanged;
		}

		base.Unbind();
	}
	#endregion

	private void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		// Passes on only damage received and health ratio, and passes the delta rather than the
		// new value.
		if (args.PropertyName == SimulationProperties.EncounterShip.DamageReceived ||
			args.PropertyName == SimulationProperties.EncounterModule_Squadron.HealthRatio)
		{
			this.RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
		}
	}

	private void BattleSquadronCardController_OnRegisteredAttackersCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Non-holder elements are dropped, and every action that is not Add, Refresh included,
		// removes the entity's card.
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
}
