/*
 * Builds a label for a planet's depletion state: the icon comes from the state's GUI element.
 * While depletion is in progress, the title and tooltip use the element's keys with an OnGoing
 * suffix, filled with the turns left and the depletion points and maximum.
 */
using Cyrotor.Unity.Gui;

public class PlanetDepletionStatusItem : GuiIconAndTitle
{
	public void Bind(Planet planet, GuiValueController valueController = null)
	{
		base.Bind(valueController);
		GuiElement guiElement = Gui.GetGuiElement("PlanetDepletionState" + planet.GetDepletionState());
		this.Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
		if (planet.IsDepletionInProgress())
		{
			int depletionRemainingTurns = planet.GetDepletionRemainingTurns();
			float depletionPoints = planet.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionPoints).Value;
			float depletionMax = planet.SimulationObject.GetProperty(SimulationProperties.Planet.DepletionMax).Value;
			this.Title.Text = Gui.Localize(guiElement.Title + "OnGoing", new object[]
			{
				(depletionRemainingTurns < 999) ? depletionRemainingTurns.ToString() : "999+"
			});
			this.Tooltip.Content = Gui.Localize(guiElement.Description + "OnGoing", new object[]
			{
				(depletionRemainingTurns < 999) ? depletionRemainingTurns.ToString() : "999+",
				depletionPoints,
				depletionMax
			});
		}
		else
		{
			this.Title.Text = guiElement.Title;
			this.Tooltip.Content = guiElement.Description;
		}
	}

	/// <summary>
	/// Releases the tooltip data before the base class unbinds.
	/// </summary>
	public override void Unbind()
	{
		this.Tooltip.ReleaseData();
		base.Unbind();
	}
}
