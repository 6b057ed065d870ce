/*
 * Base for rows of the options window. Load stores the option, the parent window and the tab,
 * fills the title and tooltip from localization keys built from the option type name, then applies
 * the constraint. Each subclass calls this base first in its Load and Refresh.
 */
using Cyrotor.Unity.Options;

public class OptionItem : GuiBehaviour
{
	public AgePrimitiveLabel TitleLabel;

	public AgeTooltip Tooltip;

	protected OptionsModalWindow parent;

	protected OptionsTabPanel tab;

	public Option Option
	{
		get;
		protected set;
	}

	public virtual void Load(Option option, OptionsModalWindow parent, OptionsTabPanel tab)
	{
		Gui.AssertNotNull(option);
		Option = option;
		this.parent = parent;
		this.tab = tab;
		TitleLabel.Text = Gui.Localize("%Option" + this.Option.OptionTypeAttribute.Name + "Title");
		Tooltip.Content = Gui.Localize("%Option" + this.Option.OptionTypeAttribute.Name + "Description");
		CheckConstraint();
	}

	public virtual void Refresh()
	{
		CheckConstraint();
	}

	/// <summary>
	/// Valid shows and enables the row, NotVisible hides it but keeps it enabled, and any other
	/// result shows it disabled; unconstrained options are left as they are. The method returns
	/// true in every case.
	/// </summary>
	public virtual bool CheckConstraint()
	{
		if (Option != null && Option.Constrained)
		{
			OptionTypeConstrainedResult optionTypeConstrainedResult = Option.CheckConstraint();
			if (optionTypeConstrainedResult == OptionTypeConstrainedResult.Valid)
			{
				base.AgeTransform.Enable = true;
				base.AgeTransform.Visible = true;
			}
			else if (optionTypeConstrainedResult == OptionTypeConstrainedResult.NotVisible)
			{
				base.AgeTransform.Enable = true;
				base.AgeTransform.Visible = false;
			}
			else
			{
				base.AgeTransform.Enable = false;
				base.AgeTransform.Visible = true;
			}
		}
		return true;
	}
}
