/// <summary>
/// Exposes the object's AlterationController.
/// </summary>
public interface IAlterable
{
	AlterationController AlterationController { get; }
}
