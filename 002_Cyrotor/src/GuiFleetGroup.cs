/*
 * Wraps a list of garrisons shown as one fleet group. The first garrison decides the empire: its
 * real empire when it is the player's, otherwise the empire it displays. The title counts the
 * garrisons and picks player, enemy, neutral or allied wording, singular or plural, from the
 * player's diplomatic relation with that empire.
 */
using System.Collections.Generic;

public class GuiFleetGroup : GuiWrapper, IGarrisonsListProvider
{
	public GuiFleetGroup(List<Garrison> garrisons) : base("GuiFleetGroup")
	{
		this.Garrisons = garrisons;
	}

	public List<Garrison> Garrisons { get; private set; }

	public Empire Empire
	{
		get
		{
			// A null or empty list gives no empire, and CategoryTitle then returns an empty
			// string.
			if (this.Garrisons != null && this.Garrisons.Count > 0)
			{
				// Garrisons of other empires are reported under the empire they display, not their
				// real one.
				if (this.Garrisons[0].Empire == Gui.PlayerEmpire)
				{
					return this.Garrisons[0].Empire;
				}
				return this.Garrisons[0].DisplayedEmpire;
			}
			return null;
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryFleetGroup";
		}
	}

	public override string CategoryTitle
	{
		get
		{
			if (this.Empire != null)
			{
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Empire);
				// The base category title is used as a format string and filled with the leader
				// and faction text for the first garrison, as seen by the player.
				return string.Format(base.CategoryTitle, new object[]
				{
					guiEmpire.GetLeaderAndFaction(this.Garrisons[0].GUID, Gui.PlayerEmpire, true, true)
				});
			}
			return string.Empty;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "FleetGroup";
		}
	}

	public override string Title
	{
		get
		{
			if (this.Empire == Gui.PlayerEmpire)
			{
				// A count of 1 uses the Single key; 2 or more use the Plural key.
				if (this.Garrisons.Count > 1)
				{
					return Gui.Localize("%PanelFeatureFleetCountPlayerPlural", new object[]
					{
						this.Garrisons.Count.ToString()
					});
				}
				return Gui.Localize("%PanelFeatureFleetCountPlayerSingle", new object[]
				{
					this.Garrisons.Count.ToString()
				});
			}
			else
			{
				DepartmentOfForeignAffairs departmentOfForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
				DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(this.Empire);
				// Relation states are compared by value: at or below cold war gives enemy wording,
				// above cold war up to peace gives neutral, and above peace gives allied.
				if (DiplomaticRelationState.GetDiplomaticRelationStateValue(diplomaticRelation.State.Name) <= DiplomaticRelationState.GetDiplomaticRelationStateValue(DiplomaticRelationState.Names.Major.ColdWar))
				{
					if (this.Garrisons.Count > 1)
					{
						return Gui.Localize("%PanelFeatureFleetCountEnemyPlural", new object[]
						{
							this.Garrisons.Count.ToString()
						});
					}
					return Gui.Localize("%PanelFeatureFleetCountEnemySingle", new object[]
					{
						this.Garrisons.Count.ToString()
					});
				}
				else if (DiplomaticRelationState.GetDiplomaticRelationStateValue(diplomaticRelation.State.Name) <= DiplomaticRelationState.GetDiplomaticRelationStateValue(DiplomaticRelationState.Names.Major.Peace))
				{
					if (this.Garrisons.Count > 1)
					{
						return Gui.Localize("%PanelFeatureFleetCountNeutralPlural", new object[]
						{
							this.Garrisons.Count.ToString()
						});
					}
					return Gui.Localize("%PanelFeatureFleetCountNeutralSingle", new object[]
					{
						this.Garrisons.Count.ToString()
					});
				}
				else
				{
					if (this.Garrisons.Count > 1)
					{
						return Gui.Localize("%PanelFeatureFleetCountAlliedPlural", new object[]
						{
							this.Garrisons.Count.ToString()
						});
					}
					return Gui.Localize("%PanelFeatureFleetCountAlliedSingle", new object[]
					{
						this.Garrisons.Count.ToString()
					});
				}
			}
		}
	}
}
