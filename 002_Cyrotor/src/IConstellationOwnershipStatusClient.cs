/*
 * Dependencies an ownership status draws on: the alliance and colonized system repositories, the
 * event service, the game, the galaxy and a minimal colony count.
 */
using Cyrotor.Unity.Event;
public interface IConstellationOwnershipStatusClient
{
	IAllianceRepositoryService AllianceRepository { get; }

	IColonizedStarSystemRepositoryService ColonizedStarSystemRepository { get; }

	IEventService EventService { get; }

	Game Game { get; }

	Galaxy Galaxy { get; }

	int MinimalColoniesCount { get; }
}
