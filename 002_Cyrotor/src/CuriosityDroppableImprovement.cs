/*
 * Curiosity reward that grants a star system improvement in the system where the curiosity was
 * found. The improvement definition is resolved from the inherited reference and reused for the
 * tooltip, GUI title and effect info. The reward can only be picked when the picking empire has a
 * colonized system at the node. Allocation runs only where the empire has a server controller and
 * posts a spawn order for that system; if the system is gone by then, it logs a warning and grants
 * nothing.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using System;
using Cyrotor.Serialization;
using UnityEngine;


public class CuriosityDroppableImprovement : DroppableReference<IndustryConstructibleElement>, ICuriosityDroppable, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
	private StarSystemImprovementDefinition improvement;

	public CuriosityDroppableImprovement()
	{
	}

	/// <summary>
	/// Caches the result of FindReference cast to an improvement definition. A reference of another
	/// type yields null, and while the field stays null the lookup is repeated on each read.
	/// </summary>
	public StarSystemImprovementDefinition ImprovementDefinition
	{
		get
		{
			if (this.improvement == null)
			{
				this.improvement = (this.FindReference() as StarSystemImprovementDefinition);
			}
			return this.improvement;
		}
	}

	public override string Category
	{
		get { return "CategoryStarSystemImprovement"; }
	}

	public override Texture2D CategoryIcon
	{
		get { return Gui.GetTexture(this.Category, Gui.ImageSize.Small, null); }
	}

	/// <summary>
	/// The colour comes from the improvement's sub category, not from the category.
	/// </summary>
	public override Color SubCategoryColor
	{
		get { return Gui.GetColor(this.ImprovementDefinition.SubCategory, false); }
	}

	public bool Constrained
	{
		get { return true; }
	}

	/// <summary>
	/// With a definition, the tooltip shows the improvement's GUI wrapper with the empire as
	/// context. Otherwise every tooltip field is cleared.
	/// </summary>
	public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
	{
		if (this.ImprovementDefinition != null)
		{
			IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.ImprovementDefinition);
			tooltip.Class = guiConstructible.TooltipClass;
			tooltip.Content = string.Empty;
			tooltip.Target = guiConstructible;
			tooltip.Context = empire;
			return;
		}
		tooltip.Class = string.Empty;
		tooltip.Content = string.Empty;
		tooltip.Target = null;
		tooltip.Context = null;
	}

	public CuriosityEffectInfo GetCuriosityEffectInfo(global::Empire empire, global::StarSystemNode starSystemNode)
	{
		return new CuriosityEffectInfo_StarSystemImprovement(this.ImprovementDefinition);
	}

	/// <summary>
	/// Takes the node at index 0 and looks up the empire's colonized system at that node's position
	/// through the repository service.
	/// </summary>
	void IDroppableWithRewardAllocation.AllocateRewardTo(global::Empire empire, params object[] parameters)
	{
		if (empire.PlayerControllers.Server == null)
		{
			return;
		}
		if (parameters.Length < 1)
		{
			Game.LogError("Cannot allocate a Improvement without a GameNode parameter");
			return;
		}
		GameNode gameNode = parameters[0] as GameNode;
		Game.AssertNotNull(gameNode);
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		if (!colonizedStarSystemRepositoryService.TryGetValue(empire, gameNode.NodePosition, out colonizedStarSystem))
		{
			Game.LogWarning("Cannot allocate Improvement to {0} on {1}: empire has no system.", new object[]
			{
				empire,
				gameNode.LocalizedName
			});
			return;
		}
		Cyrotor.Unity.Game.Orders.Order order = new OrderSpawnImprovement(empire.Index, colonizedStarSystem.GUID, this.ImprovementDefinition.Name);
		empire.PlayerControllers.Server.PostOrder(order);
	}

	/// <summary>
	/// Reads the node at index 1. Returns true only when the empire owns a colonized system at that
	/// position, whatever state the system is in.
	/// </summary>
	bool IDroppableWithConstraint.CanBePicked(global::Empire empire, params object[] parameters)
	{
		if (parameters == null || parameters.Length < 2)
		{
			return false;
		}
		GameNode gameNode = parameters[1] as GameNode;
		if (gameNode == null)
		{
			return false;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		if (!colonizedStarSystemRepositoryService.TryGetValue(empire, gameNode.NodePosition, out colonizedStarSystem))
		{
			return false;
		}
		return true;
	}

	public override string ToGuiString()
	{
		return Gui.GetLocalizedTitle(this.ImprovementDefinition.Name);
	}
}
