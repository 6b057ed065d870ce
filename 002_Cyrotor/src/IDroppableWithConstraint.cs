/// <summary>
/// Constraint flag plus a pick check for an empire with extra parameters.
/// </summary>
public interface IDroppableWithConstraint
{
	bool Constrained { get; }
	bool CanBePicked(Empire empire, params object[] parameters);
}
