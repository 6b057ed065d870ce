/// <summary>
/// Ownership kinds for a minor empire; Self is zero and so the default.
/// </summary>
public enum MinorEmpireOwnershipType : int
{
	Self,
	Suzerainty,
	Slavery,
	Integration,
	Private
}
