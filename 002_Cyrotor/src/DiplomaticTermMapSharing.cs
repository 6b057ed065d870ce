/*
 * A term that copies what the provider knows of the map onto the receiver. This happens node by
 * node, for every node the receiver has not yet mapped, and then the two empires' fog of war is
 * combined.
 */
using System;
using Cyrotor.Unity.Framework;

public class DiplomaticTermMapSharing : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermMapSharing(DiplomaticTermMapSharingDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{ }

	protected DiplomaticTermMapSharing()
	{ }

	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		IColonizedStarSystemRepositoryService colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepository);
		DepartmentOfForeignAffairs agency = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		for (int i = 0; i < game.Galaxy.GameNodes.Length; i++)
		{
			GameNode gameNode = game.Galaxy.GameNodes[i];
			// Nodes the receiver has already mapped, or explored beyond that, are left alone.
			if (gameNode.Exploration[this.EmpireWhichReceives] < EntityExploration.State.Mapped)
			{
				// A node the provider does not know is skipped, and any state beyond Mapped is
				// replaced by Revealed before it is copied.
				EntityExploration.State state = gameNode.Exploration[this.EmpireWhichProvides];
				if (state != EntityExploration.State.Unknown)
				{
					if (state > EntityExploration.State.Mapped)
					{
						state = EntityExploration.State.Revealed;
					}
					// The state is written only when it is not below the receiver's current state,
					// so the receiver's exploration never goes down.
					if (state >= gameNode.Exploration[this.EmpireWhichReceives])
					{
						gameNode.Exploration.SetState(this.EmpireWhichReceives, state);
						gameNode.Visibility.SetLayer(this.EmpireWhichReceives, EntityVisibility.Layer.OrderOfBattle, false);
						if (agency != null)
						{
							// Each colonized system on the node that is not lost, is not owned by
							// the receiver and whose owner is not a MajorEmpire reports its owner
							// to the receiver as seen.
							foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepository.GetValues(gameNode.NodePosition))
							{
								if (colonizedStarSystem.State != StarSystemState.Lost)
								{
									Empire empire = colonizedStarSystem.Empire;
									if (!(empire == this.EmpireWhichReceives))
									{
										if (!(empire is MajorEmpire))
										{
											agency.OnEmpireSeen(empire, null);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// The fog of war is combined once, after every node has been handled, using the provider's
		// index and then the receiver's.
		IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
		Game.AssertNotNull(visibilityService);
		visibilityService.CombineFogOfWar(this.EmpireWhichProvides.Index, this.EmpireWhichReceives.Index);
	}
}
