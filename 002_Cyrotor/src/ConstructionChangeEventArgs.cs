using System;

/// <summary>
/// Defines arguments for <see cref="ConstructionQueue"/> change notifications.
/// </summary>
public class ConstructionChangeEventArgs : EventArgs
{
    /// <summary>
    /// All values are fixed here because the setters are private.
    /// </summary>
    public ConstructionChangeEventArgs(ConstructionChangeEventAction action, IGameEntity context, Construction construction)
    {
        this.Action = action;
        this.Context = context;
        this.Construction = construction;
    }

    /// <summary>
    /// The action stored on <see cref="ConstructionQueue"/>.
    /// </summary>
    public ConstructionChangeEventAction Action { get; private set; }  

    /// <summary>
    /// The <see cref="IGameEntity"/> context.
    /// </summary>
    public IGameEntity Context { get; private set; }

    /// <summary>
    /// The changed <see cref="Construction"/>
    /// </summary>
    public Construction Construction { get; private set; }
}
