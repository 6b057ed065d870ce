/*
 * Shows one minigame team. Refresh uses the team name to fetch its GUI wrapper, which fills the
 * tooltip with the player empire as context, and to fetch the icon texture and tint.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FleetMinigameTeamItem : GuiBehaviour
{
	public AgePrimitiveImage TeamIcon;

	public FleetMinigameTeamItem()
	{
	}

	public void Refresh(MinigameTeam team)
	{
		GuiMinigameTeam guiMinigameTeam = Gui.GuiWrapperProviderService.GetGuiMinigameTeam(team.Name);
		base.AgeTransform.AgeTooltip.Class = guiMinigameTeam.TooltipClass;
		base.AgeTransform.AgeTooltip.Content = guiMinigameTeam.Title;
		base.AgeTransform.AgeTooltip.Target = guiMinigameTeam;
		base.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
		this.TeamIcon.Image = Gui.GetTexture(team.Name, Gui.ImageSize.Small, null);
		this.TeamIcon.TintColor = Gui.GetColor(team.Name, false);
	}
}
