/*
 * Splits a list of garrisons into the player's side and everyone else. Each side feeds its own
 * GarrisonsLabelButton, and a button is shown only when its side counts at least one ship. Bind
 * first clears any earlier split through Unbind, hides both buttons, fills the two private lists,
 * binds each button to its list and then centres the button table. Refresh and SetupTooltip pass
 * through to the buttons, and the click callbacks hand the matching list to OnClick subscribers.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Session;

public class DualGarrisonsLabelButtons : GuiBehaviour
{
	#region GuiBehaviour Members
	#endregion

	#region GarrisonsLabelButtons Members
	/// <summary>
	/// Owned here and handed to the buttons' Bind; Unbind clears it, and a non-empty list on entry
	/// to Bind triggers that Unbind.
	/// </summary>
	private List<Garrison> friendlyGarrisons = new List<Garrison>();
	private List<Garrison> hostileGarrisons = new List<Garrison>();

	public AgeTransform ButtonsTable;
	public GarrisonsLabelButton FriendlyGarrisonsButton;
	public GarrisonsLabelButton HostileGarrisonsButton;
	#endregion

	#region Callbacks
	public event System.Action<List<Garrison>> OnClick;
	#endregion

	#region Public Methods
	/// <summary>
	/// Returns true only when at least one side has a positive ship count. A garrison is friendly
	/// if either its real or its displayed empire is the player's. Automated fleets are skipped on
	/// both sides, and null entries only log a warning. Example: a player fleet with
	/// ShipsIncludingHeroCount 4 and an enemy hangar with ShipsCount 2 show both buttons; if both
	/// totals were 0, Unbind runs and false is returned.
	/// </summary>
	public virtual bool Bind(List<Garrison> garrisons)
	{
		if (this.friendlyGarrisons.Count > 0 || this.hostileGarrisons.Count > 0)
		{
			this.Unbind();
		}

		this.FriendlyGarrisonsButton.AgeTransform.Visible = false;
		this.HostileGarrisonsButton.AgeTransform.Visible = false;
		// The hostile button gets a visible MixedColor on every bind, so a hostile group spanning
		// several displayed empires is tinted with this colour rather than one empire's colour.
		this.HostileGarrisonsButton.MixedColor = Gui.GetColor("FleetChevronEnemy");

		if (garrisons != null)
		{
			int friendlyCount = 0;
			int hostileCount = 0;
			for (int i = 0; i < garrisons.Count; i++)
			{
				var garrison = garrisons[i];
				if (garrison != null)
				{
					var displayedEmpire = garrison.DisplayedEmpire;
					if (garrison.Empire == Gui.PlayerEmpire || displayedEmpire == Gui.PlayerEmpire)
					{
						Fleet fleet = garrison as Fleet;
						if (fleet == null || !fleet.IsAutomated)
						{
							this.friendlyGarrisons.Add(garrison);
							// Hangars add ShipsCount and other garrisons add
							// ShipsIncludingHeroCount. A garrison with zero ships is still listed;
							// only the side's total decides whether its button appears.
							friendlyCount += (garrison is Hangar ? garrison.ShipsCount : garrison.ShipsIncludingHeroCount);
						}
					}
					else
					{
						Fleet fleet = garrison as Fleet;
						if (fleet == null || !fleet.IsAutomated)
						{
							this.hostileGarrisons.Add(garrison);

							hostileCount += (garrison is Hangar ? garrison.ShipsCount : garrison.ShipsIncludingHeroCount);
						}
					}
				}
				else
				{
					Gui.LogWarning("[GarrisonsLabel] Binding DualGarrisonsLabelButtons with a garrison list containing a null garrison.");
				}
			}

			if (friendlyCount > 0 || hostileCount > 0)
			{
				if (friendlyCount > 0)
				{
					this.FriendlyGarrisonsButton.Bind(this.friendlyGarrisons);
					this.FriendlyGarrisonsButton.AgeTransform.Visible = true;
				}

				if (hostileCount > 0)
				{
					this.HostileGarrisonsButton.Bind(this.hostileGarrisons);
					this.HostileGarrisonsButton.AgeTransform.Visible = true;
				}
				this.ArrangeButtons();
				return true;
			}
			else
			{
				// Garrisons may have been added with zero ships; Unbind empties the lists again so
				// the next Bind starts clean.
				this.Unbind();
			}
		}
		else
		{
			Gui.LogWarning("[GarrisonsLabel] Binding DualGarrisonsLabelButtons with a null garrison list.");
		}

		return false;
	}

	public void Unbind()
	{
		this.FriendlyGarrisonsButton.AgeTransform.Visible = false;
		this.HostileGarrisonsButton.AgeTransform.Visible = false;
		this.FriendlyGarrisonsButton.Unbind();
		this.HostileGarrisonsButton.Unbind();
		this.friendlyGarrisons.Clear();
		this.hostileGarrisons.Clear();
	}

	public void Refresh()
	{
		this.FriendlyGarrisonsButton.Refresh();
		this.HostileGarrisonsButton.Refresh();
	}

	/// <summary>
	/// Fills the tooltip only when exactly one button is visible; with both or neither visible, the
	/// tooltip is left as it was.
	/// </summary>
	public void SetupTooltip(AgeTooltip tooltip)
	{
		bool friendlyVisible = this.FriendlyGarrisonsButton.AgeTransform.Visible;
		bool hostileVisible = this.HostileGarrisonsButton.AgeTransform.Visible;
		if (friendlyVisible || hostileVisible)
		{
			if (!friendlyVisible || !hostileVisible)
			{
				if (friendlyVisible)
				{
					this.FriendlyGarrisonsButton.SetupTooltip(tooltip);
				}
				else if (hostileVisible)
				{
					this.HostileGarrisonsButton.SetupTooltip(tooltip);
				}
			}
		}
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// IsTable is turned on only for the arrange and centring calls, then turned off again.
	/// </summary>
	private void ArrangeButtons()
	{
		this.ButtonsTable.IsTable = true;
		this.ButtonsTable.ArrangeChildren(false);
		this.ButtonsTable.CenterOnParentHorizontally();
		this.ButtonsTable.IsTable = false;
	}

	/// <summary>
	/// Passes the list object itself, so whatever a subscriber keeps will change on the next Bind
	/// or Unbind.
	/// </summary>
	private void OnFriendlyClickCb(GameObject obj = null)
	{
		if (this.friendlyGarrisons.Count > 0)
		{
			if (this.OnClick != null)
			{
				this.OnClick.Invoke(this.friendlyGarrisons);
			}
		}
	}

	private void OnHostileClickCb(GameObject obj = null)
	{
		if (this.hostileGarrisons.Count > 0)
		{
			if (this.OnClick != null)
			{
				this.OnClick.Invoke(this.hostileGarrisons);
			}
		}
	}
	#endregion
}
