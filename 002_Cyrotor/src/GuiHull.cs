/*
 * Wraps a hull definition as an unlockable GUI item and exposes its size, first available role,
 * weapons, command points and slot multiplier. Command points come from the hull's ship-size
 * descriptor, and the slot multiplier follows the size. Costs are formatted for an empire's cost
 * context. The image follows the player empire's faction ship skin when a matching GUI element
 * exists.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;
using SimulationModifierDescriptors = Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public class GuiHull : GuiUnlock, IHullInfoProvider, IFinalCostsProvider
{
    public static readonly string TooltipClassName = "ShipHull";
    
    public static readonly string CategoryHull = "CategoryHull";

	public GuiHull(HullDefinition hullDefinition) : base(hullDefinition)
	{
		this.HullDefinition = hullDefinition;
	}

	public override string Category
	{
		get
		{
			return this.HullDefinition.Category;
		}
	}

	public override string CategoryTitle
	{
		get
		{
			return Gui.Localize(Gui.GetTitle(this.Category));
		}
	}

	public override string SubCategory
	{
		get
		{
			return this.HullDefinition.SubCategory;
		}
	}

	public HullDefinition HullDefinition { get; private set; }

	public StaticString Size
	{
		get { return this.HullDefinition.Size; }
	}

	public StaticString Role
	{
		get
		{
			// Passes null to GetFirstAvailableRole; returns a null name when no role is available.
			ShipRoleDefinition firstAvailableRole = this.HullDefinition.GetFirstAvailableRole(null);
			if (firstAvailableRole != null)
			{
				return firstAvailableRole.Name;
			}
			return null;
		}
	}

	public float CommandPoints
	{
		get { return this.GetCommandPoints(); }
	}

	public float SlotMultiplier
	{
		get { return this.GetSlotMultiplier(); }
	}

	/// <summary>
	/// Re-yields the definition's weapons lazily, so callers see the collection as it is when they
	/// enumerate.
	/// </summary>
	public IEnumerable<StaticString> AvailableWeapons
	{
		get
		{
			foreach (StaticString weapon in this.HullDefinition.AvailableWeapons)
			{
				yield return weapon;
			}
			yield break;
		}
	}

	public override string TooltipClass
	{
        get { return GuiHull.TooltipClassName; }
	}

	/// <summary>
	/// Returns an empty cost string for the planet colonization category when the empire has
	/// motherships. Otherwise the definition's costs are formatted with multiplier 1.
	/// </summary>
	public virtual string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		if (costResolutionContext.Empire.HasMotherships && this.Category == PlanetColonizationConstructibleElement.ReadOnlyCategory)
		{
			return string.Empty;
		}
		return Gui.FormatCosts(this.HullDefinition, costResolutionContext, null, null, 1f);
	}

	/// <summary>
	/// Falls back to the base image when there is no player empire, when the skinned name matches
	/// the current element, or when no element has that name.
	/// </summary>
	public override Texture2D GetImage(StaticString size)
	{
		Empire playerEmpire = Gui.PlayerEmpire;
		if (playerEmpire == null)
		{
			return base.GetImage(size);
		}
		string guiElementName = this.HullDefinition.GetGuiElementName(playerEmpire.FactionShipsCustomSkin);
		if (guiElementName == this.guiElement.Name)
		{
			return base.GetImage(size);
		}
		GuiElement guiElement = Gui.GetGuiElement(guiElementName);
		if (guiElement == null)
		{
			return base.GetImage(size);
		}
		return Gui.GetTexture(guiElement, size, null);
	}

	/// <summary>
	/// Scans ship-size descriptors for a CommandPoints modifier that is a single modifier, and
	/// returns the first float value found. A non-float value logs a warning and the search
	/// continues. Returns 0 when nothing matches.
	/// </summary>
	public float GetCommandPoints()
	{
		for (int i = 0; i < this.HullDefinition.Descriptors.Length; i++)
		{
			SimulationDescriptor simulationDescriptor = this.HullDefinition.Descriptors[i];
			if (Ship.ShipSizeDescriptorType == simulationDescriptor.Type)
			{
				foreach (SimulationModifierDescriptor simulationModifierDescriptor in simulationDescriptor.SimulationModifierDescriptors)
				{
					if (SimulationProperties.Ship.CommandPoints == simulationModifierDescriptor.TargetPropertyName)
					{
						SimulationModifierDescriptors.SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = simulationModifierDescriptor as SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
						if (singleSimulationModifierDescriptor != null)
						{
							if (singleSimulationModifierDescriptor.IsValueFloat)
							{
								return singleSimulationModifierDescriptor.ValueAsFloat;
							}
							Game.LogWarning("Incompatible Modifier value.", new object[0]);
						}
					}
				}
			}
		}
		return 0f;
	}

	/// <summary>
	/// Large gives 4, Medium gives 2, and any other size, including null, gives 1.
	/// </summary>
	public float GetSlotMultiplier()
	{
		StaticString size = this.Size;
		if (Ship.ShipSizeLarge == size)
		{
			return 4f;
		}
		if (Ship.ShipSizeMedium == size)
		{
			return 2f;
		}
		return 1f;
	}

	/// <summary>
	/// Lazily yields the hull descriptors whose type equals the given type.
	/// </summary>
	private IEnumerable<SimulationDescriptor> GetDescriptorsFromType(StaticString type)
	{
		foreach (SimulationDescriptor descriptors in this.HullDefinition.Descriptors)
		{
			if (type == descriptors.Type)
			{
				yield return descriptors;
			}
		}
	}
}
