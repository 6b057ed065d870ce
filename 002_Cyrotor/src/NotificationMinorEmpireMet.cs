/*
 * Notifies the first meeting with a minor empire. A witness component registered in
 * RegisterComponents supplies the location and an optional description suffix. The location counts
 * as available only while the witness is not a destroyed star system or fleet. The constructor
 * also calls AddLifeIfTurnIsPending.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class NotificationMinorEmpireMet : NotificationMinorEmpireCommon
{
	public override bool HasLocation
	{
		get
		{
            // No location when the witness is missing, has none itself, or is a destroyed
            // colonized system or fleet; witnesses of other types pass.
            if (this.witnessComponent == null
				|| !this.witnessComponent.HasLocation())
				return false;

			ColonizedStarSystem colonizedSystem = this.witnessComponent.Witness as ColonizedStarSystem;
			if (colonizedSystem != null
				&& colonizedSystem.Destroyed)
				return false;

			Fleet fleet = this.witnessComponent.Witness as Fleet;
			if (fleet != null 
				&& fleet.Destroyed)
				return false;

            return true;
		}
	}

    public NotificationMinorEmpireMet()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<MinorEmpireMetNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);

		this.AddLifeIfTurnIsPending();
	}

	public override void RegisterComponents()
	{
		base.RegisterComponents();

		this.witnessComponent = this.RegisterComponent<NotificationComponentWitness>();
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventMinorEmpireMet eventMinorEmpireMet = gameEvent as EventMinorEmpireMet;
		if (eventMinorEmpireMet == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		this.InitializeMinorEmpire(eventMinorEmpireMet.EmpireWhoHasBeenSeen as MinorEmpire);
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[]
		{
			Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity)
		});
    }

	public override string GetDescription()
	{
		string text = base.GetDescription();
        string witnessSuffixe = string.Empty;
		string populationFaction = Gui.GetLocalizedTitle(this.MinorEmpire.Faction.MajorPopulationAffinity.Affinity);

        // The string the witness returns is appended to the description template, and its out
        // value becomes the template's second argument.
        if (this.witnessComponent != null)
            text += this.witnessComponent.BuildWitnessTypeSuffixe(out witnessSuffixe);

		// With an empty suffix, the template receives only the affinity argument.
		if (!string.IsNullOrEmpty(witnessSuffixe))
            return Gui.Localize(text, new object[] { populationFaction, witnessSuffixe });

        return Gui.Localize(text, new object[] { populationFaction });
	}

	public override void ShowLocation()
	{
		// Checked against HasLocation, so a destroyed witness is never shown.
		if (this.witnessComponent == null
			|| !this.HasLocation)
			return;

		this.witnessComponent.ShowLocation();
	}

	private NotificationComponentWitness witnessComponent;
}
