/*
 * Wraps a link between a source and a target technology wrapper for drawing the tree. Its gui
 * element comes from the link definition's sub-category, not from its name. The color is the
 * element's own when it is an ExtendedGuiElement and white otherwise, and EnforceValidGuiElement
 * always returns false.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTechnologyLink2 : GuiWrapper
{
	public GuiTechnologyLink2(TechnologyLinkDefinition technologyLinkDefinition, GuiTechnology2 guiSource, GuiTechnology2 guiTarget) : base(technologyLinkDefinition.Name)
	{
		this.guiElement = Gui.GetGuiElement(technologyLinkDefinition.SubCategory);
		// Color reads from this cast when the element is an ExtendedGuiElement.
		this.extendedGuiElement = (this.guiElement as ExtendedGuiElement);
		this.TechnologyLinkDefinition = technologyLinkDefinition;
		this.SourceGuiTechnology = guiSource;
		this.TargetGuiTechnology = guiTarget;
	}

	public override bool EnforceValidGuiElement
	{
		get
		{
			return false;
		}
	}

	public TechnologyLinkDefinition TechnologyLinkDefinition { get; private set; }

	public GuiTechnology2 SourceGuiTechnology { get; private set; }

	public GuiTechnology2 TargetGuiTechnology { get; private set; }

	public override Color Color
	{
		get
		{
			return (this.extendedGuiElement != null) ? this.extendedGuiElement.Color : Color.white;
		}
	}

	private ExtendedGuiElement extendedGuiElement;
}
