namespace Cyrotor
{
    /// <summary>
    /// The access level of a build, from the most open (Private, the developers' own) to the most
    /// closed (Public, the released game); the application sets it in its version, and a feature
    /// or a data rule names the most closed level at which it is still available (Completed: all).
    /// </summary>
    public enum Accessibility
    {
        Private,
        Protected,
        Profile,
        Automation,
        Public,
        Completed,
    }
}
