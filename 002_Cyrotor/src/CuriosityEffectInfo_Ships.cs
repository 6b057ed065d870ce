/*
 * Describes a curiosity effect about ships of a named ship design, for either ships or pirates
 * depending on IsPirates. The design name and the pirates flag are serialized. ShipDesign resolves
 * the name through the ship design repository service on the first read and caches it. The pirates
 * flag makes the effect negative and swaps the category and effect type titles. The image and the
 * reward text draw on the resolved design's hull and role.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CuriosityEffectInfo_Ships : CuriosityEffectInfo
{
	public CuriosityEffectInfo_Ships(StaticString shipDesignDefinitionName, bool isPirates)
	{
		this.name = shipDesignDefinitionName;
		this.IsPirates = isPirates;
	}

	protected CuriosityEffectInfo_Ships()
	{
	}

	public ShipDesign ShipDesign
	{
		get
		{
			if (this.shipDesign == null)
			{
				IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
				Game.AssertNotNull(shipDesignRepositoryService);
				ShipDesign shipDesign;
				// A failed lookup is logged, and the out value is cached and returned as it is.
				if (!shipDesignRepositoryService.TryGetValue(this.name, out shipDesign))
				{
					Game.LogError("Could not retrieve ShipDesign {0}", new object[]
					{
						this.name
					});
				}
				this.shipDesign = shipDesign;
			}
			return this.shipDesign;
		}
		private set
		{
			this.shipDesign = value;
			this.name = value.Name;
		}
	}

	public bool IsPirates { get; private set; }

	/// <summary>
	/// Pirates are the only case in this class where the effect counts as negative.
	/// </summary>
	public override bool IsNegative
	{
		get
		{
			return this.IsPirates;
		}
	}

	public override string CategoryTitle
	{
		get
		{
			// The same flag picks both this category title and the effect type title below, so the
			// two always agree.
			if (this.IsPirates)
			{
				return "%CuriosityEffectPiratesCategoryTitle";
			}
			return "%CuriosityEffectShipsCategoryTitle";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "ShipDesign";
		}
	}

	public override object TooltipTarget
	{
		get
		{
			return new GuiShipDesign(this.ShipDesign);
		}
	}

	public override Texture2D Image
	{
		get
		{
			// The hull's name is the texture key, so the image needs ShipDesign to be resolved.
			return Gui.GetTexture(this.ShipDesign.Hull.Name, Gui.ImageSize.Large, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			if (this.IsPirates)
			{
				return CuriosityEffectInfo_Ships.ReadonlyPirateEffectTypeTitle;
			}
			return CuriosityEffectInfo_Ships.ReadonlyEffectTypeTitle;
		}
	}

	public override string TooltipContent
	{
		get
		{
			return string.Empty;
		}
	}

	protected override int Importance
	{
		get
		{
			return 1;
		}
	}

	public override string GetEffectRewardInfo()
	{
		// The symbol comes from the design's role, while the title comes from the stored design
		// name.
		return string.Format("{0} {1}", Gui.GetSymbolString(this.ShipDesign.Role.Name, true, false), Gui.GetLocalizedTitle(this.name));
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.name = serializer.SerializeAttribute<StaticString>("Name", this.name);
		// The design name is handled before the pirates flag, under the keys "Name" and
		// "IsPirates".
		this.IsPirates = serializer.SerializeAttribute<bool>("IsPirates", this.IsPirates);
	}

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeShipsTitle";

	private static readonly StaticString ReadonlyPirateEffectTypeTitle = "%CuriosityEffectTypePiratesTitle";

	private ShipDesign shipDesign;

	private StaticString name;
}
