namespace Cyrotor.Path
{
	/// <summary>
	/// Both is 0, the value a ModifierForward field holds until it is set.
	/// </summary>
	public enum ModifierForwardType : int
	{
		Both = 0,
		ParentOnly = 1,
		ChildrenOnly = 2,
	}
}
