/*
 * Sets up a container that holds exactly one fleet card for the whole encounter group, colors it
 * by the leader's empire and pairs it with a single fighter and bomber 2D card.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayFleetCardContainer : EncounterPlayShipCardContainer
{
	public EncounterPlayFleetCard3D FleetCard3D;

	public Transform FighterBomber2DCardPrefab;

	public AgeTransform FighterBomber2DCardGroup;

	public override void Bind(GuiWindow client, EncounterPlayScreen3D screen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition = null, string tutorialKeyPrefix = null)
	{
		base.Bind(client, screen3D, encounterGroup, opposingEncounterGroup, mirrored, useSetup, customPlayDefinition, tutorialKeyPrefix);
		// Whatever cards the base bind produced are replaced by the single fleet card, which
		// becomes index 0.
		shipCards.Clear();
		shipCards.Add(FleetCard3D);
		EnableShipCardAt(0, true);
		FleetCard3D.ResetContent();
		FleetCard3D.Bind(EncounterGroup, useSetup);
		// The player's own empire shows its real color, while any other leader shows the color of
		// its displayed empire.
		Empire empire = ((EncounterGroup.Leader.Empire == Gui.PlayerEmpire) ? EncounterGroup.Leader.Empire : EncounterGroup.Leader.DisplayedEmpire);
		FleetCard3D.Color = empire.Color;
		FleetCard3D.RefreshShipItemList();
		RefreshShipCards3D();
		// Ensures one 2D card exists before Children[0] is read.
		FighterBomber2DCardGroup.ReserveChildren(1, FighterBomber2DCardPrefab, "EncounterFighterBomber2DCard_Right");
		EncounterFighterBomberCard2D component = FighterBomber2DCardGroup.Children[0].GetComponent<EncounterFighterBomberCard2D>();
		FleetCard3D.RefreshFighterBombers(component, useSetup);
	}
}
