/*
 * Holds an icon, a title label and a tooltip; Bind passes a value controller to a GuiValueObserver
 * on the title when both exist.
 */
using UnityEngine;

public class GuiIconAndTitle : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgeTooltip Tooltip;

	public GuiValueController ValueController { get; private set; }

	public virtual void Bind(GuiValueController valueController = null)
	{
		this.ValueController = valueController;
		if (this.Title != null)
		{
			GuiValueObserver component = this.Title.GetComponent<GuiValueObserver>();
			if (this.ValueController != null && component != null)
			{
				component.Bind(valueController);
			}
		}
	}

	public virtual void Unbind()
	{
		if (this.Title != null)
		{
			GuiValueObserver component = this.Title.GetComponent<GuiValueObserver>();
			// The observer is unbound only when a controller was bound, matching the check in
			// Bind.
			if (this.ValueController != null && component != null)
			{
				component.Unbind();
			}
		}
		this.ValueController = null;
	}
}
