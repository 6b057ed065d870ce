namespace Cyrotor.Path
{
	/// <summary>
	/// Both is 0, the value a ModifierForward field holds until it is set. Only ParentOnly and
	/// ChildrenOnly restrict the forwarding: the other members forward both ways.
	/// </summary>
	public enum ModifierForwardType : int
	{
		Both = 0,
		ParentOnly = 1,
		ChildrenOnly = 2,
		None = 3,
		Multiplicative = 4,
		Center = 5,
		Fleet = 6,
		Invalid = 7,
	}
}
