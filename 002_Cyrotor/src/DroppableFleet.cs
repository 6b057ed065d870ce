/*
 * A drop that grants a fleet made of named ship designs, optionally led by a hero. The design
 * names and the hero name are stored as elements and in a binary form. The first design name is
 * resolved lazily to a definition and then to a loaded ShipDesign, which supply the tooltip and
 * the role color. On allocation the design names are counted into a name-to-amount map and posted
 * on the server as a create-fleet order at the node passed as the first parameter.
 * GetShipDesignName falls back to the hero's ship design when there are no design names.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class DroppableFleet : Droppable, ICuriosityDroppable, IDroppableWithRewardAllocation
{
	private ShipDesignDefinition shipDesignDefinition;

	private ShipDesign shipDesign;

	[XmlElement(ElementName = "HeroDefinition", Type = typeof(string))]
	public string XmlSerializableHeroDefinitionName
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString HeroDefinitionName
	{
		get
		{
			// A null or empty XML value maps to StaticString.Empty, so Equals and
			// PostDeserialization treat null and empty alike.
			if (string.IsNullOrEmpty(this.XmlSerializableHeroDefinitionName))
			{
				return StaticString.Empty;
			}
			return this.XmlSerializableHeroDefinitionName;
		}
	}

	[XmlElement(ElementName = "ShipDesign", Type = typeof(string))]
	public string[] ShipDesignNames
	{
		get;
		set;
	}

	[XmlIgnore]
	public ShipDesignDefinition ShipDesignDefinition
	{
		get
		{
			// Only the first entry of ShipDesignNames is looked up. The result is cached, and the
			// setter can replace it.
			if (this.shipDesignDefinition == null && this.ShipDesignNames != null && this.ShipDesignNames.Length > 0)
			{
				IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
				database.TryGetValue(this.ShipDesignNames[0], out this.shipDesignDefinition);
				Game.AssertNotNull(this.shipDesignDefinition);
			}
			return this.shipDesignDefinition;
		}
		set
		{
			this.shipDesignDefinition = value;
		}
	}

	[XmlIgnore]
	public ShipDesign ShipDesign
	{
		get
		{
			if (this.shipDesign == null && this.ShipDesignDefinition != null)
			{
				// Built once from the definition with a zero GUID and then loaded, giving a
				// standalone design for the tooltip.
				this.shipDesign = new ShipDesign(GameEntityGUID.Zero, 0u);
				this.shipDesign.BuildShipDesignFromDefinition(this.ShipDesignDefinition);
				this.shipDesign.Load();
			}
			return this.shipDesign;
		}
		set
		{
			this.shipDesign = value;
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryShip";
		}
	}

	public override Texture2D CategoryIcon
	{
		get
		{
			return Gui.GetTexture(this.Category, Gui.ImageSize.Small, null);
		}
	}

	public override Color SubCategoryColor
	{
		get
		{
			ShipDesignDefinition definition = this.ShipDesignDefinition;
			if (definition == null)
			{
				return Color.white;
			}
			return Gui.GetColor(definition.GetShipRoleDefinition().Name, false);
		}
	}

	public DroppableFleet()
	{
	}

	/// <summary>
	/// Adds to the given map rather than clearing it, and duplicates count up: ["A","B","A"] gives
	/// A=2 and B=1.
	/// </summary>
	public void BuildShipAmountsByName(Dictionary<StaticString, int> namesAndAmounts)
	{
		if (this.ShipDesignNames == null)
		{
			return;
		}
		for (int i = 0; i < this.ShipDesignNames.Length; i++)
		{
			StaticString key = new StaticString(this.ShipDesignNames[i]);
			if (!namesAndAmounts.ContainsKey(key))
			{
				namesAndAmounts[key] = 1;
			}
			else
			{
				namesAndAmounts[key]++;
			}
		}
	}

	public override bool Equals(IDroppable other)
	{
		DroppableFleet droppableFleet = other as DroppableFleet;
		if (droppableFleet == null)
		{
			return false;
		}
		if (droppableFleet.HeroDefinitionName != this.HeroDefinitionName)
		{
			return false;
		}
		// A null array matches only another null array. Names are then compared in order, so the
		// same designs in a different order are not equal.
		if (droppableFleet.ShipDesignNames == null && this.ShipDesignNames != null)
		{
			return false;
		}
		if (droppableFleet.ShipDesignNames != null && this.ShipDesignNames == null)
		{
			return false;
		}
		if (this.ShipDesignNames != null)
		{
			if (droppableFleet.ShipDesignNames.Length != this.ShipDesignNames.Length)
			{
				return false;
			}
			for (int i = 0; i < this.ShipDesignNames.Length; i++)
			{
				if (this.ShipDesignNames[i] != droppableFleet.ShipDesignNames[i])
				{
					return false;
				}
			}
		}
		return true;
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.XmlSerializableHeroDefinitionName = reader.ReadString();
		// The binary layout is the hero name, an Int32 count, then that many names, matching
		// Serialize. A null hero name is written as empty and a null array as count 0, so a null
		// array reads back as an empty one.
		int shipDesignCount = reader.ReadInt32();
		this.ShipDesignNames = new string[shipDesignCount];
		for (int i = 0; i < shipDesignCount; i++)
		{
			this.ShipDesignNames[i] = reader.ReadString();
		}
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.XmlSerializableHeroDefinitionName ?? string.Empty);
		int count = (this.ShipDesignNames != null) ? this.ShipDesignNames.Length : 0;
		writer.Write(count);
		for (int i = 0; i < count; i++)
		{
			writer.Write(this.ShipDesignNames[i]);
		}
	}

	public override void PostDeserialization(StaticString parent)
	{
		base.PostDeserialization(parent);
		// When neither a hero nor any design is set, this logs an error naming the parent and does
		// not throw.
		if (StaticString.IsNullOrEmpty(this.HeroDefinitionName))
		{
			if (this.ShipDesignNames == null || this.ShipDesignNames.Length < 1)
			{
				Data.LogError("'{0}' has a DroppableFleet with no ShipDesigns or HeroDefinition", new object[]
				{
					parent
				});
			}
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.ShipDesignNames = serializer.SerializeElement<string>("ShipDesignNames", this.ShipDesignNames);
		// Optional, as saves written before the hero name was kept lack it: they read as a fleet
		// without a hero.
		this.XmlSerializableHeroDefinitionName = serializer.SerializeElement<string>("HeroDefinitionName", this.XmlSerializableHeroDefinitionName, SerializationOption.Optional);
	}

	public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
	{
		if (this.ShipDesign != null)
		{
			GuiShipDesign guiShipDesign = new GuiShipDesign(this.ShipDesign);
			tooltip.Class = guiShipDesign.TooltipClass;
			tooltip.Content = string.Empty;
			tooltip.Context = empire;
			tooltip.Target = guiShipDesign;
		}
		else
		{
			tooltip.Class = string.Empty;
			tooltip.Content = string.Empty;
			tooltip.Context = null;
			tooltip.Target = null;
		}
	}

	public virtual CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
	{
		StaticString shipDesignName = this.GetShipDesignName();
		Game.AssertNotNull(shipDesignName);
		return new CuriosityEffectInfo_Ships(shipDesignName, false);
	}

	public virtual void AllocateRewardTo(Empire empire, params object[] parameters)
	{
		// Acts only where a server controller exists; otherwise the call does nothing.
		if (empire.PlayerControllers.Server == null)
		{
			return;
		}
		if (parameters.Length < 1)
		{
			Game.LogError("Cannot allocate a Fleet without a GameNode parameter", new object[0]);
			return;
		}
		// The first parameter is expected to be a GameNode, whose position places the new fleet.
		GameNode node = parameters[0] as GameNode;
		Game.AssertNotNull(node);
		Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
		this.BuildShipAmountsByName(dictionary);
		OrderCreateFleetFromShipDesignName order = new OrderCreateFleetFromShipDesignName(empire.Index, node.NodePosition, dictionary, this.HeroDefinitionName);
		empire.PlayerControllers.Server.PostOrder(order);
	}

	public override string ToGuiString()
	{
		// With no designs the title comes from the hero name; otherwise it comes from the first
		// design.
		if (this.ShipDesignNames == null || this.ShipDesignNames.Length < 1)
		{
			return Gui.GetTitle(this.XmlSerializableHeroDefinitionName ?? string.Empty);
		}
		return Gui.GetTitle(this.ShipDesignNames[0]);
	}

	protected StaticString GetShipDesignName()
	{
		IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
		Game.AssertNotNull(shipDesignRepositoryService);
		StaticString staticString;
		if (this.ShipDesignNames != null && this.ShipDesignNames.Length > 0)
		{
			staticString = this.ShipDesignNames[0];
		}
		else
		{
			Game.AssertNotNull(this.HeroDefinitionName);
			IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
			Game.AssertNotNull(database);
			HeroDefinition heroDefinition;
			if (!database.TryGetValue(this.HeroDefinitionName, out heroDefinition))
			{
				Game.LogError("Could not retrieve HeroDefinition {0}", new object[]
				{
					this.HeroDefinitionName
				});
				return null;
			}
			// With no designs, the hero's ship design reference supplies the name. An unknown hero
			// logs an error and returns null.
			staticString = heroDefinition.ShipDesignReference.Name;
		}
		return staticString;
	}
}
