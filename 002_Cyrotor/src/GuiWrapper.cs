/*
 * Base for GUI wrappers: it binds a name to a GUI element at construction and derives a localized
 * title, description, symbol, color and image from that element. Title, Description and
 * SymbolString are computed on the first read that finds an element and then cached. Without an
 * element they return an empty string each time. Subclasses override the virtual members to supply
 * their own category, title, tooltip class or images.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public abstract class GuiWrapper : ITitleProvider, IGuiCategoryProvider, IDescriptionProvider, IImageProvider, ISymbolProvider, IColorProvider
{
	/// <summary>
	/// Null when Bind found no element for the name; every getter below checks for that.
	/// </summary>
	protected GuiElement guiElement;
	private StaticString name;
	private string title;
	private string description;
	private string symbolString;

	public GuiWrapper(string wrappedObjectName)
	{
		// Bind runs inside the base constructor, so a subclass's EnforceValidGuiElement override
		// is consulted before the subclass constructor body runs.
		this.Bind(wrappedObjectName);
	}

	public virtual bool EnforceValidGuiElement
	{
		get
		{
			return false;
		}
	}

	public StaticString Name
	{
		get
		{
			return this.name;
		}
	}

	public virtual string Title
	{
		get
		{
			if (string.IsNullOrEmpty(this.title))
			{
				if (this.guiElement != null)
				{
					this.title = Gui.Localize(this.guiElement.Title);
					// Localize returning the key unchanged counts as a missing translation; the
					// key is still cached and returned as the title.
					if (this.title == this.guiElement.Title)
					{
						Gui.LogWarning("Missing translation for {0}", new object[]
						{
							this.guiElement.Title
						});
					}
				}
				else
				{
					return string.Empty;
				}
			}
			return this.title;
		}
	}

	public virtual string Category
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual string CategoryTitle
	{
		get
		{
			return Gui.GetLocalizedTitle(this.Category);
		}
	}

	public virtual string SubCategory
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual bool UseSubCategoryGuiElement
	{
		get
		{
			return true;
		}
	}

	public virtual bool DisplaySubCategoryString
	{
		get
		{
			return true;
		}
	}

	public virtual string Description
	{
		get
		{
			if (string.IsNullOrEmpty(this.description))
			{
				if (this.guiElement != null)
				{
					this.description = Gui.Localize(this.guiElement.Description);
					if (this.description == this.guiElement.Description)
					{
						Gui.LogWarning("Missing translation for {0}", new object[]
						{
							this.guiElement.Description
						});
					}
				}
				else
				{
					return string.Empty;
				}
			}
			return this.description;
		}
	}

	public virtual string SymbolString
	{
		get
		{
			if (string.IsNullOrEmpty(this.symbolString))
			{
				if (this.guiElement != null)
				{
					this.symbolString = Gui.GetSymbolString(this.guiElement.Name, true, false);
				}
				else
				{
					return string.Empty;
				}
			}
			return this.symbolString;
		}
	}

	public virtual Color Color
	{
		get
		{
			// Color is looked up by Name, whether or not a GUI element was found.
			return Gui.GetColor(this.Name, true);
		}
	}

	public virtual bool TintMainImage
	{
		get
		{
			return false;
		}
	}

	public virtual string TooltipClass
	{
		get
		{
			return "SimpleDescription";
		}
	}

	/// <summary>
	/// Calling Bind again replaces the name and element, but a title, description or symbol cached
	/// from the earlier binding is kept.
	/// </summary>
	public void Bind(string wrappedObjectName)
	{
		this.name = wrappedObjectName;
		this.guiElement = Gui.GetGuiElement(this.name);

		if (this.guiElement == null)
		{
			if (EnforceValidGuiElement)
			{
			   Gui.LogWarning("Cannot find the GuiElement for '{0}'", new object[] { this.name });			   
			}		
		}
	}

	public virtual string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		return string.Empty;
	}

	public virtual Texture2D GetImage(StaticString size)
	{
		if (this.guiElement != null)
		{
			return Gui.GetTexture(this.guiElement, size, null);
		}
		return null;
	}

	public override string ToString()
	{
		return string.Format("{0} - {1}", base.GetType().Name, this.Name);
	}

	/// <summary>
	/// Private parameterless constructor, so every subclass must pass a name through the public
	/// constructor.
	/// </summary>
	private GuiWrapper()
	{
	}
}
