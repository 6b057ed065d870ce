/// <summary>
/// Direction of a prerequisite's target relation; ReceiverToProvider is zero.
/// </summary>
public enum PrerequisiteTargetRelation : int
{
	ReceiverToProvider,
	ProviderToReceiver
}
