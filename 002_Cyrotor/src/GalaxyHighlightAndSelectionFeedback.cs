/*
 * Holds selected and highlighted flags and calls a virtual hook only when a flag actually changes,
 * so subclasses react to transitions rather than to repeated sets.
 */
using Cyrotor.Unity.Framework;

public class GalaxyHighlightAndSelectionFeedback : Behaviour
{
	private bool selected;

	private bool highlighted;

	public bool Selected
	{
		get
		{
			return this.selected;
		}
		set
		{
			if (value != this.selected)
			{
				this.selected = value;
				this.OnSelectedChanged();
			}
		}
	}

	public bool Highlighted
	{
		get
		{
			return this.highlighted;
		}
		set
		{
			if (this.highlighted != value)
			{
				this.highlighted = value;
				this.OnHighLightChanged();
			}
		}
	}

	public virtual void Release()
	{
	}

	protected virtual void OnHighLightChanged()
	{
	}

	protected virtual void OnSelectedChanged()
	{
	}
}
