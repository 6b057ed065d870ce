/*
 * Labels one statistic toggle with the statistic's localized title and description, and remembers
 * the statistic's name until Unbind clears it.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class VictoryScreenFigureToggle : GuiBehaviour
{
	private StaticString figureName;

	public AgeControlToggle Toggle;

	public AgePrimitiveLabel Label;

	public StaticString FigureName
	{
		get
		{
			return this.figureName;
		}
		private set
		{
			this.figureName = value;
		}
	}

	/// <summary>
	/// The name must resolve to a GUI element, which is asserted before anything is set.
	/// </summary>
	public void Bind(StaticString name)
	{
		GuiElement guiElement = Gui.GetGuiElement(name);
		Gui.AssertNotNull(guiElement);
		this.figureName = name;
		this.Label.Text = Gui.Localize(guiElement.Title);
		this.AgeTransform.AgeTooltip.Content = Gui.Localize(guiElement.Description);
	}

	public void Unbind()
	{
		this.figureName = null;
		this.Label.Text = string.Empty;
		this.AgeTransform.AgeTooltip.Content = string.Empty;
	}
}
