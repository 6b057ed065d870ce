/*
 * A drop that names a faction and a display title, and resolves that faction's GUI wrapper on
 * demand for its icon, tooltip and text. The name and title are stored as attributes, and in
 * binary as two strings in order. The name "Default" stands for the player empire's initial
 * faction, both when the wrapper is resolved and when the title is formatted.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

public class DroppableFaction : Droppable
{
	private static string FactionNameDefault = "Default";

	private GuiFaction privateGuiFaction;

	[XmlAttribute]
	public string FactionName
	{
		get;
		set;
	}

	[XmlIgnore]
	public GuiFaction GuiFaction
	{
		get
		{
			// The wrapper is looked up lazily and cached in the field. A null or empty name skips
			// the lookup and yields null.
			if (this.privateGuiFaction == null && !string.IsNullOrEmpty(this.FactionName))
			{
				if (this.FactionName == DroppableFaction.FactionNameDefault)
				{
					this.privateGuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(Gui.PlayerEmpire.InitialFactionName, false);
				}
				else
				{
					this.privateGuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(this.FactionName, false);
				}
			}
			return this.privateGuiFaction;
		}
	}

	[XmlAttribute]
	public string Title
	{
		get;
		set;
	}

	[XmlIgnore]
	public override string Category
	{
		get
		{
			return "Faction";
		}
	}

	[XmlIgnore]
	public override Texture2D CategoryIcon
	{
		get
		{
			return this.GuiFaction.GetImage(Gui.ImageSize.Small);
		}
	}

	public override Color SubCategoryColor
	{
		get
		{
			return Color.grey;
		}
	}

	public DroppableFaction()
	{
	}

	public DroppableFaction(StaticString factionName, string title) : this()
	{
		this.FactionName = factionName;
		this.Title = title;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.FactionName = serializer.SerializeAttribute<string>("FactionName", this.FactionName);
		this.Title = serializer.SerializeAttribute<string>("Title", this.Title);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public override void Deserialize(BinaryReader reader)
	{
		// Reads the two strings in the order Serialize writes them. Changing one order without the
		// other misaligns the fields.
		this.FactionName = reader.ReadString();
		this.Title = reader.ReadString();
	}

	public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
	{
		// If the faction or its major population can't be resolved, every tooltip field is
		// cleared.
		if (this.GuiFaction != null && this.GuiFaction.MajorGuiPopulation != null)
		{
			GuiPopulationDefinition majorGuiPopulation = this.GuiFaction.MajorGuiPopulation;
			tooltip.Class = majorGuiPopulation.TooltipClass;
			tooltip.Target = majorGuiPopulation;
			tooltip.Content = majorGuiPopulation.Name;
			tooltip.Context = empire;
		}
		else
		{
			tooltip.Class = string.Empty;
			tooltip.Target = null;
			tooltip.Content = string.Empty;
			tooltip.Context = null;
		}
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.FactionName);
		writer.Write(this.Title);
	}

	public override string ToGuiString()
	{
		// Only a localization key is localized. The Default faction passes its resolved faction
		// title as the first format argument, and any other faction formats with no arguments. A
		// plain title is returned unchanged.
		if (Gui.IsLocalizationKey(this.Title))
		{
			if (this.FactionName == DroppableFaction.FactionNameDefault)
			{
				return Gui.Localize(this.Title, new object[]
				{
					this.GuiFaction.Title
				});
			}
			return Gui.Localize(this.Title, new object[0]);
		}
		else
		{
			return this.Title;
		}
	}
}
