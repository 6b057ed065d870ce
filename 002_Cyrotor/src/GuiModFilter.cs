#region Using directives

using Cyrotor.Unity.Runtime;
using Cyrotor.Unity;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

#endregion

/// <summary>
/// A named filter toggle. The base wrapper is keyed by "ModFilter" plus the filter name.
/// </summary>
public class GuiModFilter : GuiWrapper
{
    // The Constructors

    public GuiModFilter(string filterName, bool active = true)
        : base("ModFilter" + filterName)
    {
        this.FilterName = filterName;
        this.Active = active;
    }

	/// <summary>
	/// Gets the Name of the filter in raw string
	/// </summary>
	public string FilterName { get; private set; }

	/// <summary>
	/// Gets or sets a value indicating if the Filter tag is Active or not
	/// </summary>
	public bool Active { get; set; }

	/// <summary>
	/// Gets the title of this filter
	/// </summary>
	public override string Title
	{
		get
		{
			// Shows the raw filter name when there is no gui element or its title is empty.
			if (this.guiElement != null && !string.IsNullOrEmpty(this.guiElement.Title))
			{
				return base.Title;
			}
			return FilterName;
		}

	}

	/// <summary>
	/// Gets the description of this filter
	/// </summary>
	public override string Description
	{
		get
		{
			// No description is shown unless a gui element provides one.
			if (this.guiElement != null && !string.IsNullOrEmpty(this.guiElement.Description))
			{
				return base.Description;
			}
			return string.Empty;
		}
	}
}
