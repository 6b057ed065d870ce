/*
 * A filter toggle row. Bind stores the filter name, shows its title and clears the tooltip text;
 * Unbind clears the name.
 */
using Cyrotor;
using UnityEngine;

public class LawFilter : GuiBehaviour
{
	public AgeControlToggle Toggle;
	public AgePrimitiveLabel TitleLabel;
	public AgeTooltip Tooltip;

	public StaticString LawFilterName { get; private set; }

	public void Bind(StaticString lawFilterName, GameObject client)
	{
		this.LawFilterName = lawFilterName;
		this.TitleLabel.Text = Gui.GetTitle(this.LawFilterName);
		this.Tooltip.Content = string.Empty;
	}

	public void Unbind()
	{
		this.LawFilterName = null;
	}
}
