/*
 * Presents a contextual diplomatic term between two empires as an entry in the diplomacy
 * interface. The term is tied to a context entity GUID. Its cooldown and newness are fetched from
 * the contextual diplomacy service each time they are read, while quantity, amounts and costs are
 * constants. Title and description come from a ContextualDiplomaticTermGuiElement when the base
 * wrapper resolved one. Newness also turns the colour red and enlarges the small image.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiContextualDiplomaticTerm : GuiWrapper, IGuiDiplomaticTerm
{
	/// <summary>
	/// Category string returned by every instance.
	/// </summary>
	public static readonly string TermCategoryContextualTerm = "CategoryContextualTerm";

	private ContextualDiplomaticTermGuiElement contextualDiplomaticTermGuiElement;

	public GuiContextualDiplomaticTerm(ContextualDiplomaticTermDefinition contextualTermDefinition, GameEntityGUID contextGUID, Empire firstEmpire, Empire secondEmpire, List<FailureInfo> failureInfos = null) : base(contextualTermDefinition.Name)
	{
		this.ContextualTermDefinition = contextualTermDefinition;
		this.ContextGUID = contextGUID;
		this.FirstEmpire = firstEmpire;
		this.SecondEmpire = secondEmpire;
		// The failure infos are turned into one string here, at construction time; the stored
		// value is that string, not the list.
		this.FailureInfos = Gui.FormatFailureInfos(failureInfos);
		this.Type = GuiDiplomaticTermType.ContextualExchange;
		// Null when the base wrapper's element is not of this type; Title and Description then
		// fall back to the base text.
		this.contextualDiplomaticTermGuiElement = (base.guiElement as ContextualDiplomaticTermGuiElement);
	}

	public ContextualDiplomaticTermDefinition ContextualTermDefinition { get; private set; }

	public GameEntityGUID ContextGUID { get; private set; }

	public Empire FirstEmpire { get; private set; }

	public Empire SecondEmpire { get; private set; }

	public GuiDiplomaticTermType Type { get; private set; }

	public override string Title
	{
		get
		{
			if (this.contextualDiplomaticTermGuiElement == null)
			{
				return base.Title;
			}
			return Gui.Localize(this.contextualDiplomaticTermGuiElement.TermTitle);
		}
	}

	public override string Description
	{
		get
		{
			if (this.contextualDiplomaticTermGuiElement == null)
			{
				return base.Description;
			}
			return Gui.Localize(this.contextualDiplomaticTermGuiElement.TermDescription);
		}
	}

	public override string Category
	{
		get
		{
			return GuiContextualDiplomaticTerm.TermCategoryContextualTerm;
		}
	}

	public bool IsQuantified
	{
		get
		{
			return false;
		}
	}

	public float Amount
	{
		get
		{
			return 0f;
		}
	}

	public float ResourceStockValue
	{
		get
		{
			return 0f;
		}
	}

	public DiplomaticTerm.ApplicationMethod ApplicationMethod
	{
		get
		{
			return DiplomaticTerm.ApplicationMethod.Symmetrical;
		}
	}

	public float OtherEmpireResourceStockValue
	{
		get
		{
			return 0f;
		}
	}

	public float OtherEmpireResourceMaxValue
	{
		get
		{
			return float.MaxValue;
		}
	}

	public override Color Color
	{
		get
		{
			if (this.IsNew)
			{
				return Gui.GetColor("ColorContextualAlertRed", false);
			}
			return Color.white;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Advanced";
		}
	}

	public object TooltipTarget
	{
		get
		{
			return this;
		}
	}

	public object TooltipContext
	{
		get
		{
			return null;
		}
	}

	public float EmpirePointCost
	{
		get
		{
			return 0f;
		}
	}

	public int Cooldown
	{
		get
		{
			// There are three outcomes. While the context is active, the definition's full
			// cooldown is returned; otherwise the service's term cooldown is returned; without the
			// service the result is -1.
			IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
			if (contextualDiplomacyService != null)
			{
				if (contextualDiplomacyService.IsContextActive(this.ContextualTermDefinition, this.FirstEmpire, this.SecondEmpire, this.ContextGUID))
				{
					return this.ContextualTermDefinition.Cooldown;
				}
				return contextualDiplomacyService.GetTermCooldown(this.ContextualTermDefinition, this.FirstEmpire, this.SecondEmpire, this.ContextGUID);
			}
			else
			{
				return -1;
			}
		}
	}

	public float AIPreviewFeedbackValue
	{
		get
		{
			return 0f;
		}
	}

	public bool Hidden
	{
		get
		{
			return false;
		}
	}

	public string FailureInfos { get; private set; }

	public bool IsNew
	{
		get
		{
			IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
			// False when the service is unavailable, which also keeps Color white and the image at
			// its requested size.
			return contextualDiplomacyService != null && contextualDiplomacyService.IsTermNewlyAvailable(this.ContextualTermDefinition.Name, this.FirstEmpire, this.SecondEmpire, this.ContextGUID);
		}
	}

	public int Priority
	{
		get
		{
			return 0;
		}
	}

	public override Texture2D GetImage(StaticString size)
	{
		// A newly available term swaps only the small size for the small-extended image; other
		// sizes pass through unchanged.
		if (size == Gui.ImageSize.Small && this.IsNew)
		{
			return base.GetImage(Gui.ImageSize.SmallExtended);
		}
		return base.GetImage(size);
	}
}
