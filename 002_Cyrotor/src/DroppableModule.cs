/*
 * A drop that refers to a ship module by name and builds on the technology reference drop. The
 * module name is added after the base data in element and binary serialization. The category, icon
 * and colors come from the GUI module wrapper, found through the module definition's name. The
 * same definition feeds the curiosity effect info and the tooltip.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DroppableModule : DroppableReferenceTechnology, ICuriosityDroppable, IDroppableWithRewardAllocation
{
	private ModuleDefinition moduleDefinition;

	[XmlIgnore]
	public ModuleDefinition ModuleDefinition
	{
		get
		{
			// While a name is set, the definition is looked up on every read, and an error is
			// logged if it is missing. With no name, whatever was last stored in the field is
			// returned.
			if (!string.IsNullOrEmpty(this.ModuleName))
			{
				IDatabase<ModuleDefinition> database = Databases.GetDatabase<ModuleDefinition>(false);
				Game.AssertNotNull(database);
				if (!database.TryGetValue(this.ModuleName, out this.moduleDefinition))
				{
					Game.LogError("There is no module named {0} in the database.", new object[]
					{
						this.ModuleName
					});
				}
			}
			return this.moduleDefinition;
		}
		set
		{
			this.moduleDefinition = value;
		}
	}

	[XmlAttribute("ModuleName")]
	public string ModuleName
	{
		get;
		set;
	}

	public override string Category
	{
		get
		{
			if (this.GuiModule != null)
			{
				return this.GuiModule.Category;
			}
			return string.Empty;
		}
	}

	public override Texture2D CategoryIcon
	{
		get
		{
			return this.GuiModule.GetImage(Gui.ImageSize.Small);
		}
	}

	public override Color CategoryColor
	{
		get
		{
			return this.GuiModule.CategoryColor;
		}
	}

	public override Color SubCategoryColor
	{
		get
		{
			return this.GuiModule.SubCategoryColor;
		}
	}

	private GuiModule GuiModule
	{
		get
		{
			return Gui.GuiWrapperProviderService.GetGuiModule(this.ModuleDefinition.Name);
		}
	}

	public DroppableModule()
	{
		this.moduleDefinition = null;
	}

	public DroppableModule(StaticString constructibleName) : this()
	{
		this.ModuleName = constructibleName;
	}

	public override void Deserialize(BinaryReader reader)
	{
		// Base fields are read first and the name after them, matching the order Serialize writes
		// them.
		base.Deserialize(reader);
		this.ModuleName = reader.ReadString();
	}

	public override bool Equals(IDroppable other)
	{
		// Only module names are compared, so two drops for the same module are equal whatever the
		// base class holds.
		return other is DroppableModule && this.ModuleName == (other as DroppableModule).ModuleName;
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.ModuleName);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.ModuleName = serializer.SerializeElement<string>("ModuleName", this.ModuleName);
	}

	public override string ToGuiString()
	{
		return Gui.GetLocalizedTitle(this.ModuleName);
	}

	public override string ToString()
	{
		return string.Format("Droppable Module (Name: '{0}')", this.ModuleName);
	}

	public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
	{
		if (this.ModuleDefinition != null)
		{
			// The tooltip wrapper is built with GuiModule.Create on the definition, not through
			// the wrapper service the category members use.
			GuiModule guiModule = GuiModule.Create(this.ModuleDefinition);
			tooltip.Class = guiModule.TooltipClass;
			tooltip.Content = string.Empty;
			tooltip.Target = guiModule;
			tooltip.Context = empire;
		}
		else
		{
			tooltip.Class = string.Empty;
			tooltip.Content = string.Empty;
			tooltip.Target = null;
			tooltip.Context = null;
		}
	}

	public CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
	{
		return new CuriosityEffectInfo_Module(this.ModuleDefinition);
	}
}
