/*
 * Presents one dynamic sub-effect of a contextual diplomatic term as a diplomacy entry between two
 * empires. Most term values are constants; the application method comes from the containing effect
 * and the category from the sub-effect. The gui element is looked up by the sub-effect's runtime
 * type name, so sub-effects of one class share title and description templates. Those templates
 * are filled with the sub-effect's localized title or the temporary effect's name. The first
 * failure info, if any, is kept so it can be merged into the description.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiContextualDynamicTerm : GuiWrapper, IGuiDiplomaticTerm
{
	/// <summary>
	/// First failure info given at construction, or null when none; only this one is merged into
	/// Description, while FailureInfos holds the whole list as formatted text.
	/// </summary>
	private readonly FailureInfo failureInfoCache;

	public GuiContextualDynamicTerm(ContextualDiplomaticTermSubDynamicEffect dynamicEffect, ContextualDiplomaticTermDynamicEffect effectContainer, Empire myEmpire, Empire hisEmpire, ContextualDiplomaticTermDynamicEffectContext effectContext, IGameEntity contextEntity, List<FailureInfo> failureInfos = null) : base(dynamicEffect.Name)
	{
		this.DynamicEffect = dynamicEffect;
		this.EffectContainer = effectContainer;
		this.MyEmpire = myEmpire;
		this.HisEmpire = hisEmpire;
		this.EffectContext = effectContext;
		this.ContextEntity = contextEntity;
		this.Type = GuiDiplomaticTermType.ContextualDynamicEffect;
		this.failureInfoCache = ((failureInfos != null && failureInfos.Count > 0) ? failureInfos[0] : null);
		this.FailureInfos = Gui.FormatFailureInfos(failureInfos);
		// Replaces the element the base constructor looked up by the sub-effect's name with one
		// keyed on its type's full name.
		this.guiElement = Gui.GetGuiElement(this.DynamicEffect.GetType().ToString());
	}

	public ContextualDiplomaticTermSubDynamicEffect DynamicEffect { get; private set; }

	public ContextualDiplomaticTermDynamicEffect EffectContainer { get; private set; }

	public Empire MyEmpire { get; private set; }

	public Empire HisEmpire { get; private set; }

	public ContextualDiplomaticTermDynamicEffectContext EffectContext { get; private set; }

	public IGameEntity ContextEntity { get; private set; }

	public GuiDiplomaticTermType Type { get; private set; }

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
			return this.EffectContainer.ApplicationMethod;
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

	public override string TooltipClass
	{
		get
		{
			return "Advanced";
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
			// Dynamic effects report no cooldown, always -1.
			return -1;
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

	public override string Title
	{
		get
		{
			// Only temporary-effect sub-effects get a custom title, made from the element's title
			// template and the localized "%TemporaryEffect" key for the effect's name; every other
			// case uses the base title.
			if (!(this.DynamicEffect is ContextualDiplomaticTermEffect_ApplyTemporaryEffect))
			{
				return base.Title;
			}
			ContextualDiplomaticTermEffect_ApplyTemporaryEffect contextualDiplomaticTermEffect_ApplyTemporaryEffect = (ContextualDiplomaticTermEffect_ApplyTemporaryEffect)this.DynamicEffect;
			if (this.guiElement != null && contextualDiplomaticTermEffect_ApplyTemporaryEffect.TemporaryEffectDefinition != null)
			{
				return Gui.Localize(this.guiElement.Title, new object[]
				{
					Gui.Localize("%TemporaryEffect" + contextualDiplomaticTermEffect_ApplyTemporaryEffect.TemporaryEffectDefinition.Name)
				});
			}
			return base.Title;
		}
	}

	public override string Description
	{
		get
		{
			// When an element exists, the sub-effect's localized title fills the template; it is
			// computed with HisEmpire first and MyEmpire second and reads EffectContext.Parameter.
			string text = (this.guiElement == null) ? base.Description : Gui.Localize(this.guiElement.Description, new object[]
			{
				this.DynamicEffect.GetLocalizedTitle(this.HisEmpire, this.MyEmpire, this.EffectContext.Parameter, this.ContextEntity)
			});
			// A recorded failure is merged into the description text.
			if (this.failureInfoCache != null)
			{
				return Gui.FormatFailureInfo(text, this.failureInfoCache);
			}
			return text;
		}
	}

	public override string Category
	{
		get
		{
			return this.DynamicEffect.GuiCategory;
		}
	}

	public int Priority
	{
		get
		{
			return 0;
		}
	}
}
