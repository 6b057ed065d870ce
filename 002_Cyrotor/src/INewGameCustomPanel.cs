/// <summary>
/// Panel that receives the NewGameScreen through a single Load call.
/// </summary>
public interface INewGameCustomPanel
{
	void Load(NewGameScreen newGameScreen);
}
