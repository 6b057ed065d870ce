using System;
using System.Collections;
using System.Linq;
using Cyrotor.Unity.Gui;

/// <summary>
/// The view out of any game: when it becomes active it shows the screen that it was given, the
/// main menu by default.
/// </summary>
public class OutGameView : Cyrotor.Unity.View.View
{
	public bool IsSceneLoaded
	{
		get
		{
			return base.HasBeenLoaded;
		}
	}

	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);

		if (active)
		{
			this.ShowScreen(parameters);
		}
	}

	public override IEnumerator ReactivateAsync(params object[] parameters)
	{
		yield return base.ReactivateAsync(parameters);
		this.ShowScreen(parameters);
	}

	private void ShowScreen(object[] parameters)
	{
		Type screenType = (parameters ?? new object[0]).OfType<Type>().FirstOrDefault() ?? typeof(MainMenuScreen);
		Cyrotor.Unity.Gui.GuiWindow window = Gui.GuiService.GetWindow(screenType, true);
		if (window != null)
		{
			Gui.GuiService.ShowWindow(window);
		}
	}
}
