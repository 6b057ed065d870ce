/*
 * Lays out up to three 3D flotilla cards for one encounter group, each with a 2D overlay card and
 * a fighter and bomber card. Bind sizes the card list to the flotilla count by disabling surplus
 * cards or creating missing ones, and resets every card. It then binds each active card to its
 * flotilla and to the opposing group's flotilla at the same index. UseSetup from the base bind
 * decides whether flotillas come from the group's setup or its live flotillas. OnHide unbinds the
 * overlays so they drop their event handlers and tutorial keys.
 */
using System.Linq;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayFlotillaCardContainer : EncounterPlayShipCardContainer
{
	public Transform FlotillaCard2DPrefab;

	public AgeTransform FlotillaCard2DContainer;

	public bool HideInvalidFlotillas;

	public Transform FighterBomberPrefab;

	public AgeTransform FighterBomber2DCardGroup;

	/// <summary>
	/// Number of active flotilla cards, from 0 to 3; set in Bind and used to size every child
	/// group.
	/// </summary>
	private int flotillaCount;

	public override void Bind(GuiWindow client, EncounterPlayScreen3D screen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition = null, string tutorialKeyPrefix = null)
	{
		base.Bind(client, screen3D, encounterGroup, opposingEncounterGroup, mirrored, useSetup, customPlayDefinition, tutorialKeyPrefix);
		// Capped at 3, matching the thirds that cards are sized in; for example, 5 setup flotillas
		// give 3 cards.
		flotillaCount = Mathf.Min(UseSetup ? this.EncounterGroup.Setup.FlotillaSetups.Count : this.EncounterGroup.Flotillas.Length, 3);
		List<EncounterPlayShipItem> list = new List<EncounterPlayShipItem>();
		if (shipCards.Count > flotillaCount)
		{
			for (int i = flotillaCount; i < shipCards.Count; i++)
			{
				list.AddRange(shipCards[i].AllShips);
				// Surplus cards are disabled rather than removed, so a later bind with more
				// flotillas enables them again.
				EnableShipCardAt(i, false);
			}
		}
		else if (shipCards.Count < flotillaCount)
		{
			int missingCardCount = flotillaCount - shipCards.Count;
			for (int j = 0; j < missingCardCount; j++)
			{
				AddShipCard();
			}
		}
		// Every card is reset, disabled ones included, so none keeps ships from a previous group.
		for (int k = 0; k < shipCards.Count; k++)
		{
			shipCards[k].ResetContent();
		}
		for (int l = 0; l < flotillaCount; l++)
		{
			EncounterPlayFlotillaCard3D card = shipCards[l] as EncounterPlayFlotillaCard3D;
			EnableShipCardAt(l, true);
			BindFlotillaCard3D(card, l);
		}
		RefreshShipCards3D();
		RefreshFlotillaCards2D();
	}

	public override void OnHide()
	{
		if (FlotillaCard2DContainer != null)
		{
			EncounterPlayFlotillaCard2D[] children = FlotillaCard2DContainer.GetChildren<EncounterPlayFlotillaCard2D>().ToArray();
			foreach (EncounterPlayFlotillaCard2D encounterPlayFlotillaCard2D in children)
			{
				// Unbinding unsubscribes each overlay from its 3D card and removes any tutorial
				// key it registered.
				encounterPlayFlotillaCard2D.Unbind();
			}
		}
		base.OnHide();
	}

	public override void Refresh()
	{
		base.Refresh();
		RefreshFlotillaCards2D();
	}

	protected void RefreshFlotillaCards2D()
	{
		if (FlotillaCard2DContainer != null)
		{
			// Reserves one overlay per active card, then passes shipCards so each overlay is bound
			// to its 3D card through BindFlotillaCard2D.
			FlotillaCard2DContainer.ReserveChildren(flotillaCount, FlotillaCard2DPrefab, "FlotillaCard2D");
			FlotillaCard2DContainer.RefreshChildrenIList(shipCards, BindFlotillaCard2D);
		}
		if (FighterBomber2DCardGroup != null)
		{
			FighterBomber2DCardGroup.ReserveChildren(flotillaCount, FighterBomberPrefab, "Item");
			for (int i = 0; i < flotillaCount; i++)
			{
				// The cast assumes the first flotillaCount cards are flotilla cards.
				EncounterPlayFlotillaCard3D encounterPlayFlotillaCard3D = shipCards[i] as EncounterPlayFlotillaCard3D;
				EncounterFighterBomberCard2D component = FighterBomber2DCardGroup.Children[i].GetComponent<EncounterFighterBomberCard2D>();
				encounterPlayFlotillaCard3D.RefreshFighterBombers(component, UseSetup);
			}
		}
	}

	protected virtual void BindFlotillaCard3D(EncounterPlayFlotillaCard3D flotillaCard3D, int index)
	{
		// Each card is one third of the container's height, centered on a fraction of it. A height
		// of 600 and a fraction of 0.5 give a 200 high card whose top is at 200.
		float cardHeight = base.AgeTransform.Position.height / 3f;
		// Mirrored containers take their fractions from the mirrored table.
		float positionFraction = (Mirrored ? global::EncounterPlayScreen3D.FlotillaPositionsMirrored[index] : global::EncounterPlayScreen3D.FlotillaPositions[index]);
		flotillaCard3D.HideIfInvalid = HideInvalidFlotillas;
		flotillaCard3D.FlotillaData = GetFlotillaDataAt(EncounterGroup, index);
		flotillaCard3D.VisualFlotillaIndex = index + 1;
		flotillaCard3D.AgeTransform.Position = new Rect(0f, positionFraction * base.AgeTransform.Position.height - 0.5f * cardHeight, base.AgeTransform.Width, cardHeight);
		// Command point labels appear only while the encounter is in its setup state.
		flotillaCard3D.ShowCommandPoints = this.EncounterGroup.Encounter.State == EncounterState.Setup;
		Empire empire = ((EncounterGroup.Leader.Empire == Gui.PlayerEmpire) ? EncounterGroup.Leader.Empire : EncounterGroup.Leader.DisplayedEmpire);
		flotillaCard3D.Color = empire.Color;
		flotillaCard3D.RefreshShipItemList();
		// The opposing group may be null or have fewer flotillas, and then the range is an empty
		// string.
		IEncounterFlotillaRequestedData flotillaDataAt = GetFlotillaDataAt(OpposingEncounterGroup, index);
		if (flotillaDataAt != null)
		{
			flotillaCard3D.OpposingFlotillaRange = flotillaDataAt.FlotillaDefinition.OptimalRangeName;
		}
		else
		{
			flotillaCard3D.OpposingFlotillaRange = string.Empty;
		}
	}

	protected virtual void BindFlotillaCard2D(AgeTransform tableItem, EncounterPlayShipCard3D card3D, int index)
	{
		EncounterPlayFlotillaCard2D component = tableItem.GetComponent<EncounterPlayFlotillaCard2D>();
		if (component != null && card3D is EncounterPlayFlotillaCard3D)
		{
			EncounterPlayFlotillaCard3D encounterPlayFlotillaCard3D = card3D as EncounterPlayFlotillaCard3D;
			// The overlay takes the leader empire's own color, not the displayed-empire color used
			// for the 3D card.
			component.Bind(encounterPlayFlotillaCard3D.FlotillaData, encounterPlayFlotillaCard3D, this.EncounterGroup.Leader.Empire.Color, index, TutorialKeyPrefix);
			component.RefreshNow();
		}
	}

	/// <summary>
	/// Returns null for a null group or for an index past the group's flotillas, so callers must
	/// check the result.
	/// </summary>
	private IEncounterFlotillaRequestedData GetFlotillaDataAt(EncounterGroup encounterGroup, int index)
	{
		if (encounterGroup == null)
		{
			return null;
		}
		if (UseSetup)
		{
			if (encounterGroup.Setup.FlotillaSetups.Count > index)
			{
				return encounterGroup.Setup.FlotillaSetups[index];
			}
		}
		else if (encounterGroup.Flotillas.Length > index)
		{
			return encounterGroup.Flotillas[index];
		}
		return null;
	}
}
