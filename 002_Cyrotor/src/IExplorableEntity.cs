/// <summary>
/// Holds an EntityExploration that callers can both read and replace.
/// </summary>
public interface IExplorableEntity
{
    EntityExploration Exploration { get; set; }
}
