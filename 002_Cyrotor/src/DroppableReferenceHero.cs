/*
 * A drop that refers to a hero definition, with a spawn flag defaulting to false and a level
 * defaulting to 1. Both are added after the base name in attribute and binary serialization. When
 * Spawn is set, allocating the reward posts a recruit order at that level on the server.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DroppableReferenceHero : DroppableReference<HeroDefinition>, IDroppableWithRewardAllocation
{
	private GuiHero guiHero;

	[XmlAttribute(AttributeName = "Spawn")]
	[DefaultValue(false)]
	public bool Spawn
	{
		get;
		set;
	}

	[XmlAttribute(AttributeName = "Level")]
	[DefaultValue(1)]
	public int Level
	{
		get;
		set;
	}

	[XmlIgnore]
	public override string Category
	{
		get
		{
			return HeroDefinition.ReadOnlyCategory;
		}
	}

	public override Texture2D CategoryIcon
	{
		get
		{
			return Gui.GetTexture(this.GuiHero.Category, Gui.ImageSize.Small, null);
		}
	}

	public override Color SubCategoryColor
	{
		get
		{
			return this.GuiHero.Color;
		}
	}

	private GuiHero GuiHero
	{
		get
		{
			// Created once from the name and level; changing Level later does not rebuild the
			// cached wrapper.
			if (this.guiHero == null)
			{
				this.guiHero = new GuiHero(this.Name, this.Level);
			}
			return this.guiHero;
		}
	}

	public DroppableReferenceHero()
	{
		this.Spawn = false;
		this.Level = 1;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Spawn = serializer.SerializeAttribute<bool>("Spawn", this.Spawn);
		this.Level = serializer.SerializeAttribute<int>("Level", this.Level);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public override void Deserialize(BinaryReader reader)
	{
		// Reads the name, then Spawn, then Level, in the order Serialize writes them.
		base.Deserialize(reader);
		this.Spawn = reader.ReadBoolean();
		this.Level = reader.ReadInt32();
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.Spawn);
		writer.Write(this.Level);
	}

	public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
	{
		// The getter creates the wrapper first, so the field read in the next lines is already
		// set.
		if (this.GuiHero != null)
		{
			tooltip.Class = this.guiHero.TooltipClass;
			tooltip.Content = string.Empty;
			tooltip.Target = this.guiHero;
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

	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		// Does nothing without a server controller or when Spawn is false. The hero comes from
		// FindReference, which gives null for an unknown name.
		if (empire.PlayerControllers.Server != null && this.Spawn)
		{
			OrderRecruitHero orderRecruitHero = new OrderRecruitHero(empire.Index, base.FindReference());
			orderRecruitHero.HeroLevel = this.Level;
			empire.PlayerControllers.Server.PostOrder(orderRecruitHero);
		}
	}
}
