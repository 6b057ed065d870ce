/*
 * Wraps a simulation Module for display. The constructor works out the category and subcategory
 * localization keys and an optional category color from the module's definition once, and the
 * overridden properties then return those stored values. Titles, descriptions and textures are
 * looked up through Gui by name. Wrappers flagged as dummies own their Module and dispose it in
 * the finalizer. The class also forwards property reads and descriptor lookups to the Module,
 * formats costs from the definition, and checks the definition's prerequisites against a context,
 * reporting the flags of the first one that fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;

using Cyrotor.Extensions;

using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class GuiModule : GuiUnlock, IModuleEffectsProvider, IFinalCostsProvider
{
	public static StaticString CategoryModulePrefix = "CategoryModule";

	public static StaticString SubCategoryModulePrefix = "SubCategoryModule";

	/// <summary>
	/// True when this wrapper owns its Module and must dispose it on finalization; set only from
	/// the constructor argument.
	/// </summary>
	private bool isDummyModule;

	private string categoryString = string.Empty;

	private string subCategoryString = string.Empty;

	private Color categoryColor = Color.white;

	/// <summary>
	/// Constructs a new <see cref="GuiModule"/> object.
	/// </summary>
	protected GuiModule(Module module, bool isDummy = false) : base(module.Definition)
	{
		this.isDummyModule = isDummy;
		this.Module = module;

		// define Category
		this.categoryString = CategoryModulePrefix + this.ModuleDefinition.Category.ToString();

		// define SubCategory
		var weaponModuleDefinition = this.ModuleDefinition as WeaponModuleDefinition;
		// Weapon and squadron modules get a per-type key made of prefix, category and type.
		// Defense, support and destruction modules get a fixed key. Any other kind keeps the base
		// class subcategory.
		if (weaponModuleDefinition != null)
		{
			this.subCategoryString = SubCategoryModulePrefix + this.ModuleDefinition.Category.ToString() + weaponModuleDefinition.Type.ToString();
		}
		else if (this.ModuleDefinition as SquadronModuleDefinition != null)
		{
			SquadronModuleDefinition squadronModuleDefinition = this.ModuleDefinition as SquadronModuleDefinition;
			this.subCategoryString = SubCategoryModulePrefix + this.ModuleDefinition.Category.ToString() + squadronModuleDefinition.Type.ToString();
		}
		else if (this.ModuleDefinition as DefenseModuleDefinition != null)
		{
			this.subCategoryString = "SubCategoryModuleDefense";
		}
		else if (this.ModuleDefinition as SupportModuleDefinition != null)
		{
			this.subCategoryString = "SubCategoryModuleSupport";
		}
		else if (this.ModuleDefinition as DestructionModuleDefinition != null)
		{
			this.subCategoryString = "SubCategoryModuleDestruction";
		}
		else
		{
			this.subCategoryString = base.SubCategory;
		}

		// Strategic module color
		var moduleName = (string)module.Definition.Name;
		// The color key is built from the name's tail: a name such as "ShieldStrategicA" gives
		// "StrategicA" and the key "CategoryStrategicA". Names without "Strategic" keep white.
		if (moduleName.Contains("Strategic"))
		{
			int index = moduleName.IndexOf("Strategic");
			var strategicString = moduleName.Substring(index);
			var categoryKey = "Category" + strategicString;

			this.categoryColor = Gui.GetColor(categoryKey, false);
		}
	}

	public Module Module { get; private set; }

   public ModuleDefinition ModuleDefinition
   {
	   // Null once the Module has been cleared, which the finalizer does for dummy wrappers.
	   get {return this.Module!=null ? this.Module.Definition : null; }
	}

	public override string Category
	{
		get { return this.categoryString; }
	}

	public override UnityEngine.Color CategoryColor
	{
		get { return this.categoryColor; }
	}

	public override string SubCategory
	{
		get
		{
			return this.subCategoryString;
		}
	}

	public override bool DisplaySubCategoryString
	{
		// True for the two kinds whose subcategory key the constructor built from their type.
		get { return this.ModuleDefinition is WeaponModuleDefinition || this.ModuleDefinition is SquadronModuleDefinition; }
	}

	public override string Title
	{
		get { return Gui.GetTitle(this.Name); }
	}

	public override string Description
	{
		get { return Gui.GetDescription(this.Name); }
	}

	public override string TooltipClass
	{
		get { return "ShipModule"; }
	}

	public override Texture2D CategoryIcon
	{
		get
		{
			var weaponModuleDefinition = this.ModuleDefinition as WeaponModuleDefinition;
			var squadronModuleDefinition = this.ModuleDefinition as SquadronModuleDefinition;
			// Weapon and squadron modules use their type-specific subcategory key as the icon
			// name; all other modules use the base icon.
			if (weaponModuleDefinition != null || squadronModuleDefinition != null)
			{
				return Gui.GetTexture(this.SubCategory, Gui.ImageSize.Small, null);
			}
			return base.CategoryIcon;
		}
	}

	public override UnityEngine.Color SubCategoryColor
	{
		get
		{
			// The subcategory color is looked up with the category key, not the subcategory key.
			return Gui.GetColor(this.Category, false);
		}
	}

	public ModuleCategory ModuleCategory
	{
		get { return ModuleDefinition.Category; }

	}

	public int Level { get { return ModuleDefinition.Level; } }

	public List<ModuleDefinition.DescriptorEffectProviderWithCategory> CategorizedSimulationDescriptors
	{
		get { return ModuleDefinition.CategorizedSimulationDescriptorsToDisplay; }
	}

	public static GuiModule Create(Module module, bool isDummy = false)
	{
		return new GuiModule(module, isDummy);
	}

	public static GuiModule Create(ModuleDefinition moduleDefinition)
	{
		return Gui.GuiWrapperProviderService.GetGuiModule(moduleDefinition.Name);
	}

	public static GuiEditionModule Create(ModuleDefinition moduleDefinition, List<FailureInfo> failureInfos)
	{
		// Builds a new Module from the bare definition instead of fetching a shared wrapper, so
		// the result can carry its own failure list.
		var module = new Module(moduleDefinition, -1, null);
		return new GuiEditionModule(module, true, failureInfos);
	}

	~GuiModule()
	{
		// Only dummy wrappers dispose their Module; a module handed in as non-dummy is left to its
		// owner.
		if (this.isDummyModule)
		{
			this.Module.Dispose();
			this.Module = null;
		}
	}

	public float GetPropertyValue (StaticString key)
	{
		return this.Module.GetPropertyValue(key);
	}

	public bool HasDescriptor(StaticString name)
	{
		SimulationDescriptor[] descriptors = this.Module.GetSimulationDescriptors();
		// Linear scan that compares descriptor names; returns false for a module with no
		// descriptors.
		for (int i = 0; i < descriptors.Length; i++)
		{
			if (descriptors[i].Name == name)
			{
				return true;
			}
		}
		return false;
	}

	public override UnityEngine.Texture2D GetImage(StaticString size)
	{
		// Only the small size is backed by the gui element's texture. Any other size, or a missing
		// gui element, gives Unity's plain white texture.
		if (size != Gui.ImageSize.Small)
		{
			return UnityEngine.Texture2D.whiteTexture;
		}
		else if(this.guiElement==null)
		{
			return UnityEngine.Texture2D.whiteTexture;
		}
		else
		{
			return Gui.GetTexture(this.guiElement, Gui.ImageSize.Small, null);
		}
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		return Gui.FormatCosts(this.ModuleDefinition, costResolutionContext, null, null, 1f);
	}

	public bool CheckPrerequisites(PrerequisiteContext context, ref List<StaticString> failureFlags, StaticString flag)
	{
		// With no context nothing can be checked, so the result is false. A definition with no
		// prerequisites is always accepted.
		if (context == null)
		{
			return false;
		}
		if (this.ModuleDefinition.Prerequisites == null)
		{
			return true;
		}
		for (int i = 0; i < this.ModuleDefinition.Prerequisites.Length; i++)
		{
			Prerequisite prerequisite = this.ModuleDefinition.Prerequisites[i];
			// Prerequisites that the flag rules out are skipped and can never cause a failure.
			if (Cyrotor.Unity.Framework.PrerequisiteHelper.NeedToJumpBasedOnFlags(flag, prerequisite))
			{
				continue;
			}
			// The first failing prerequisite ends the check. Its flags are added to failureFlags
			// without duplicates, and later prerequisites are not evaluated, so only that
			// prerequisite's flags are added.
			if (!prerequisite.Check(context))
			{
				if (prerequisite.Flags != null)
				{
					for (int j = 0; j < prerequisite.Flags.Length; j++)
					{
						failureFlags.AddOnce(prerequisite.Flags[j]);
					}
				}
				else
				{
					Cyrotor.Diagnostics.LogWarning("Prerequisite <{0}> are false but there is no associated flags to set in the production state.", prerequisite.ToString());
				}
				return false;
			}
		}
		return true;
	}
}
