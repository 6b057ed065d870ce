/*
 * Displays one diplomatic term in a notification. Bind runs the base term-line binding and
 * justifies the name group for symmetrical terms. It shows the quantity label only for quantified
 * terms, then fills a consequences icon's tooltip. The tooltip text comes from one of three cases:
 * an alliance term received by the player lists the proposer's war opponents, a faction pact shows
 * its upkeep, and a star system exchange warns about a trade company headquarters. The icon stays
 * hidden when no case produces text.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationTermLine : TermLine
{

	public override void Bind(GameObject client, IGuiDiplomaticTerm guiDiplomaticTerm, bool showAIPreview)
	{
		// The showAIPreview argument is ignored; false is always passed to the base.
		base.Bind(client, guiDiplomaticTerm, false);
		if (base.GuiTerm.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symmetrical)
		{
			this.NameGroup.Arrangement = AgeTableArrangement.Justified;
		}
		else
		{
			this.NameGroup.Arrangement = AgeTableArrangement.Beginning;
		}
		this.RefreshConsequences();
		if (base.GuiTerm.IsQuantified)
		{
			this.QuantityLabel.AgeTransform.Visible = true;
			this.QuantityLabel.Text = base.GuiTerm.Amount.ToString();
		}
		else
		{
			this.QuantityLabel.AgeTransform.Visible = false;
		}
	}

	protected override void RefreshNameLabel()
	{
		this.NameLabel.Text = base.GuiTerm.Title;
	}

	protected override void RefreshConsequences()
	{
		if (this.ConsequencesIcon != null)
		{
			// The icon is hidden at the start of every refresh and only shown again when a case
			// below yields text. Terms that aren't a GuiDiplomaticTerm leave it hidden.
			this.ConsequencesIcon.Visible = false;
			GuiDiplomaticTerm guiDiplomaticTerm = base.GuiTerm as GuiDiplomaticTerm;
			if (guiDiplomaticTerm != null)
			{
				string consequencesText = string.Empty;
				string tooltipClass = "Simple";
				object target = null;
				if (guiDiplomaticTerm.Term.EmpireWhichReceives.Index == Gui.PlayerEmpire.Index && guiDiplomaticTerm.Term is DiplomaticTermAlliance)
				{
					IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
					string opposingEmpires = string.Empty;
					// For each war the proposer is part of, every empire in the opposite group is
					// appended as a new "- name" line. For example, a proposer defending against
					// two attackers yields two lines.
					foreach (WarInstance warInstance in diplomaticWarRepositoryService)
					{
						WarGroup.Role role = warInstance.GetRole(guiDiplomaticTerm.Term.EmpireWhichProposes);
						if (role != WarGroup.Role.None)
						{
							WarGroup warGroup = (role == WarGroup.Role.Attacker) ? warInstance.DefenderGroup : warInstance.AttackerGroup;
							foreach (WarEmpire warEmpire in warGroup)
							{
								GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(warEmpire.Empire);
								opposingEmpires = opposingEmpires + "\n- " + guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
							}
						}
					}
					if (!string.IsNullOrEmpty(opposingEmpires))
					{
						// JoinAlliance terms use their own localization tag, and every other
						// alliance term uses the propose-alliance tag.
						string tag = (!(guiDiplomaticTerm.Term is DiplomaticTermAlliance_JoinAlliance)) ? "%NotificationDiplomaticRelationChangeProposeAllianceConsequencesDescription" : "%NotificationDiplomaticRelationChangeJoinAllianceConsequencesDescription";
						consequencesText = Gui.Localize(tag, new object[]
						{
							opposingEmpires
						});
					}
				}
				else if (guiDiplomaticTerm.Term is DiplomaticTermFactionPact)
				{
					// The consequences are computed for whichever side of the pact is not the
					// player.
					Empire empire = (Gui.PlayerEmpire.Index == guiDiplomaticTerm.Term.EmpireWhichProposes.Index) ? guiDiplomaticTerm.Term.EmpireWhichReceives : guiDiplomaticTerm.Term.EmpireWhichProposes;
					GuiDiplomaticConsequences guiDiplomaticConsequences = new GuiDiplomaticConsequences(guiDiplomaticTerm.Term, empire);
					string factionPactUpkeepString = base.GetFactionPactUpkeepString();
					// Only a non-empty upkeep string switches the tooltip to the
					// DiplomaticConsequences class, with the consequences object as its target.
					if (!string.IsNullOrEmpty(factionPactUpkeepString))
					{
						tooltipClass = "DiplomaticConsequences";
						target = guiDiplomaticConsequences;
						consequencesText = Gui.Localize("%NegotiationModalWindowFactionPactConsequencesDescription", new object[]
						{
							Gui.HighlightText(factionPactUpkeepString)
						});
					}
				}
				else if (guiDiplomaticTerm.Term is DiplomaticTermStarSystemExchange)
				{
					IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
					Gui.AssertNotNull(colonizedStarSystemRepositoryService);
					DiplomaticTermStarSystemExchange diplomaticTermStarSystemExchange = (DiplomaticTermStarSystemExchange)guiDiplomaticTerm.Term;
					ColonizedStarSystem exchangedSystem = colonizedStarSystemRepositoryService.GetValue(diplomaticTermStarSystemExchange.ColonizedStarSystemGUID);
					if (exchangedSystem != null)
					{
						bool hasTradeCompanyHeadquarters = false;
						// The search stops at the first trade company headquarters improvement. A
						// system missing from the repository produces no text.
						for (int i = 0; i < exchangedSystem.StarSystemImprovements.Count; i++)
						{
							if (exchangedSystem.StarSystemImprovements[i].StarSystemImprovementDefinition is TradeCompanyHeadquartersStarSystemImprovementDefinition)
							{
								hasTradeCompanyHeadquarters = true;
								break;
							}
						}
						if (hasTradeCompanyHeadquarters)
						{
							consequencesText = Gui.Localize("%NegotiationModalWindowExchangeSystemTradingCompanyConsequencesDescription");
						}
					}
				}
				// When the text is empty, the tooltip data is released and the icon stays hidden.
				if (!string.IsNullOrEmpty(consequencesText))
				{
					this.ConsequencesIcon.Visible = true;
					this.ConsequencesIcon.AgeTooltip.Class = tooltipClass;
					this.ConsequencesIcon.AgeTooltip.Content = consequencesText;
					this.ConsequencesIcon.AgeTooltip.Target = target;
				}
				else
				{
					this.ConsequencesIcon.AgeTooltip.ReleaseData();
				}
			}
		}
	}

	public AgeTransform NameGroup;

	public AgeTransform ConsequencesIcon;

	public AgePrimitiveLabel QuantityLabel;
}
