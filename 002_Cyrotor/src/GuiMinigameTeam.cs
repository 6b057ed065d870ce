/*
 * Lists, for display, the empires that belong to the minigame team whose name matches this
 * wrapper's name.
 */
#region Usings

using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.ObjectModel;

#endregion

public class GuiMinigameTeam : GuiWrapper, IEmpireListProvider 
{
	#region Fields

	private List<GuiEmpire> participants = new List<GuiEmpire>();

	#endregion
	#region Constructors

	public GuiMinigameTeam(StaticString teamName) : base(teamName)
	{
	}

	#endregion

	#region Properties

	public override string TooltipClass
	{
		get { return "MinigameTeam"; }
	}

	public List<GuiEmpire> GuiEmpires
	{
		get 
		{
			// Rebuilds the shared list on every access and returns that same instance, so a list
			// obtained earlier is cleared and refilled by the next call. Only the first active
			// minigame is searched; with no minigame or no matching team, the list is empty.
			this.participants.Clear();
			IMinigamesManagementService minigameService = Services.GetService<IMinigamesManagementService>();
			Game.AssertNotNull(minigameService);

			ReadOnlyCollection<Minigame> minigames = minigameService.ActiveMinigames;
			if (minigames != null && minigames.Count > 0)
			{
				Minigame minigame = minigames[0];
				if (minigame.Teams != null && minigame.Teams.Length > 0)
				{
					for (int i = 0; i < minigame.Teams.Length; ++i)
					{
						if (minigame.Teams[i].Name == this.Name)
						{
							if (minigame.Teams[i].Empires != null && minigame.Teams[i].Empires.Count > 0)
							{
								for (int j = 0; j < minigame.Teams[i].Empires.Count; ++j)
								{
									this.participants.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(minigame.Teams[i].Empires[j]));
								}
							}
							break;
						}
					}
				}
			}

			return this.participants;
		}
	}
	#endregion
}
