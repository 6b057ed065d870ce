/*
 * Shows a whole encounter group as one 3D ship card: it flattens all of the group's flotillas into
 * a single ship sequence and gives each flotilla a numbered index marker. Bind must run before
 * either data property is read, because both enumerate the bound group. The useSetup flag stored
 * by Bind decides whether flotillas come from the group's setup or from its live flotillas.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayFleetCard3D : EncounterPlayShipCard3D
{
	public AgeTransform FlotillaIndexes;

	private bool useSetup;

	public EncounterGroup EncounterGroup { get; private set; }

	public IEnumerable<IEncounterFlotillaRequestedData> FlotillasData
	{
		get
		{
			Gui.AssertNotNull(EncounterGroup);
			// Both branches run lazily inside the iterator, so the assertion and the choice of
			// source happen each time the sequence is enumerated, not when the property is
			// fetched.
			if (useSetup)
			{
				for (int i = 0; i < EncounterGroup.Setup.FlotillaSetups.Count; i++)
				{
					yield return EncounterGroup.Setup.FlotillaSetups[i];
				}
			}
			else
			{
				for (int i = 0; i < EncounterGroup.Flotillas.Length; i++)
				{
					yield return EncounterGroup.Flotillas[i];
				}
			}
		}
	}

	public override IEnumerable<IEncounterShipRequestedData> ShipsData
	{
		get
		{
			foreach (IEncounterFlotillaRequestedData flotillaData in FlotillasData)
			{
				foreach (IEncounterShipRequestedData shipData in flotillaData.ShipsData)
				{
					yield return shipData;
				}
			}
		}
	}

	public void Bind(EncounterGroup encounterGroup, bool useSetup)
	{
		EncounterGroup = encounterGroup;
		this.useSetup = useSetup;
	}

	protected override void RefreshFighterBomberData(EncounterFighterBomberCard2D fighterBomberCard, bool useSetup)
	{
		fighterBomberCard.Refresh(FlotillasData, useSetup);
	}

	protected override void RefreshInfo()
	{
		base.RefreshInfo();
		// Every marker is hidden first, so markers left over from a group with more flotillas do
		// not stay visible.
		for (int i = 0; i < FlotillaIndexes.Children.Count; i++)
		{
			EncounterPlayFlotillaIndex3D component = FlotillaIndexes.Children[i].GetComponent<EncounterPlayFlotillaIndex3D>();
			if (component != null)
			{
				component.Unbind();
			}
		}
		int flotillaIndex = 0;
		foreach (IEncounterFlotillaRequestedData flotillasDatum in FlotillasData)
		{
			// Relies on FlotillaIndexes having at least one child per flotilla in the bound group.
			EncounterPlayFlotillaIndex3D flotillaIndexItem = FlotillaIndexes.Children[flotillaIndex].GetComponent<EncounterPlayFlotillaIndex3D>();
			if (flotillaIndexItem != null)
			{
				// Labels are one-based, so the first flotilla shows 1.
				flotillaIndexItem.Bind(flotillaIndex + 1, Color, flotillasDatum.IsFlotillaValid);
			}
			flotillaIndex++;
		}
	}
}
