/// <summary>
/// Server-side control of colonized systems: refresh the outposts' state, transfer an outpost to a
/// new owner and refresh influence conversion.
/// </summary>
public interface IColonizedStarSystemRepositoryControl
{
	void ServerRefreshOutpostsState();

	void ServerTransferOutpost(ColonizedStarSystem outpost, Empire newOwner);

	void RefreshInfluenceConversion();
}
