/// <summary>
/// Holds screens by index, with calls to register and unregister them.
/// </summary>
public interface IAgeScreenContainer
{
	int ScreenCount { get; }

	IAgeScreen GetScreenAt(int index);

	void RegisterScreen(IAgeScreen screen);

	void UnregisterScreen(IAgeScreen screen);
}
