/// <summary>
/// Whether a squadron joins or follows its target formation; join is zero.
/// </summary>
public enum SquadronMotionIntentionType
{
	JoinTargetFormation,
	FollowTargetFormation
}
