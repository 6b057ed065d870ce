/*
 * Defines a GUI element that can be highlighted: it creates a highlight in a frame at an index,
 * updates it, and destroys it again.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public interface IGuiHighlightTarget
{
	StaticString TargetKey { get; }

	GuiHighlight Highlight { get; }

	bool IsActive { get; }

	void CreateHighlight(AgeTransform frame, TutorialGuiElement.Highlight highlight, int index);

	void Update();

	void DestroyHighlight(AgeTransform frame);

	void UpdateHighlightLayer(IGuiGameWindowService gameWindowService);
}
