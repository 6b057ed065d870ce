/*
 * Describes a curiosity effect that refers to a resource deposit on a planet. A deposit is
 * identified by its planet's GUID plus its index on that planet. Those two values, together with
 * the deposit definition name, are the serialized state. After loading, ResourceDeposit finds the
 * planet again in the game entity repository and asks it for the deposit at the stored index,
 * caching the result. ResourceDepositDefinition is resolved lazily from the database by name. The
 * tooltip and the image each build a fresh GuiResourceDeposit wrapper, and the tooltip text lists
 * failure reasons for the player's empire.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CuriosityEffectInfo_ResourceDeposit : CuriosityEffectInfo
{
	/// <summary>
	/// Chains to the name constructor first. It then assigns the deposit, which records its planet
	/// GUID and index, and seeds the definition cache so no database lookup is needed.
	/// </summary>
	public CuriosityEffectInfo_ResourceDeposit(ResourceDeposit resourceDeposit) : this(resourceDeposit.Definition.Name)
	{
		this.ResourceDeposit = resourceDeposit;
		this.privateResourceDepositDefinition = resourceDeposit.Definition;
	}

	/// <summary>
	/// Sets only the definition name; the planet GUID and the deposit index keep their default
	/// values.
	/// </summary>
	public CuriosityEffectInfo_ResourceDeposit(StaticString resourceDepositDefinitionName)
	{
		this.ResourceDepositDefinitionName = resourceDepositDefinitionName;
	}

	protected CuriosityEffectInfo_ResourceDeposit()
	{
	}

	public ResourceDeposit ResourceDeposit
	{
		get
		{
			if (this.privateResourceDeposit == null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				Game.AssertNotNull(gameEntityRepositoryService);
				IGameEntity gameEntity;
				// If the planet GUID is not in the repository, the getter logs an error and
				// returns null without caching, so every later read repeats the lookup.
				if (!gameEntityRepositoryService.TryGetValue(this.resourceDepositPlanetGUID, out gameEntity))
				{
					Game.LogError("Could not retrieve entity #{0}", new object[]
					{
						this.resourceDepositPlanetGUID
					});
					return null;
				}
				// The entity is cast with as, so an entity that is not a Planet becomes null and
				// is checked only by the assertion.
				Planet planet = gameEntity as Planet;
				Game.AssertNotNull(planet);
				this.privateResourceDeposit = planet.GetResourceDeposit(this.resourceDepositIndex);
			}
			return this.privateResourceDeposit;
		}
		private set
		{
			this.privateResourceDeposit = value;
			// A null deposit resets the identity to GameEntityGUID.Zero and index -1; otherwise
			// the planet GUID and the deposit's own index are stored.
			this.resourceDepositPlanetGUID = ((value != null) ? value.Planet.GUID : GameEntityGUID.Zero);
			this.resourceDepositIndex = ((value != null) ? value.Index : -1);
		}
	}

	public StaticString ResourceDepositDefinitionName { get; private set; }

	public ResourceDepositDefinition ResourceDepositDefinition
	{
		get
		{
			if (this.privateResourceDepositDefinition == null)
			{
				IDatabase<ResourceDepositDefinition> database = Databases.GetDatabase<ResourceDepositDefinition>(false);
				Game.AssertNotNull(database);
				// On failure an error is logged, and the cache field returned is whatever
				// TryGetValue left in it.
				if (!database.TryGetValue(this.ResourceDepositDefinitionName, out this.privateResourceDepositDefinition))
				{
					Game.LogError("Could not retrieve ResourceDepositDefinition '{0}", new object[]
					{
						this.ResourceDepositDefinitionName
					});
				}
			}
			return this.privateResourceDepositDefinition;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "ResourceDeposit";
		}
	}

	public override object TooltipTarget
	{
		get
		{
			return new GuiResourceDeposit(this.ResourceDeposit);
		}
	}

	public override Texture2D Image
	{
		get
		{
			GuiResourceDeposit guiResourceDeposit = new GuiResourceDeposit(this.ResourceDeposit);
			return guiResourceDeposit.GetImage(Gui.ImageSize.Large);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return CuriosityEffectInfo_ResourceDeposit.ReadonlyEffectTypeTitle;
		}
	}

	public override string TooltipContent
	{
		get
		{
			GuiResourceDeposit guiResourceDeposit = new GuiResourceDeposit(this.ResourceDeposit);
			List<FailureInfo> list = new List<FailureInfo>();
			// CanBeExploited adds failure entries for the player's empire to the list, and
			// FormatFailureInfos turns those entries into the tooltip text.
			guiResourceDeposit.CanBeExploited(Gui.PlayerEmpire, list);
			return Gui.FormatFailureInfos(list);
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
		// The reward line uses only the definition name, so it does not need the deposit or its
		// planet to be resolved.
		return string.Format("{0} {1}", Gui.GetSymbolString(this.ResourceDepositDefinitionName, true, false), Gui.Localize(Gui.GetTitle(this.ResourceDepositDefinitionName)));
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The planet GUID, the deposit index and the definition name are handled in that order
		// under their own keys.
		this.resourceDepositPlanetGUID = serializer.SerializeAttribute<GameEntityGUID>("PlanetGUID", this.resourceDepositPlanetGUID);
		this.resourceDepositIndex = serializer.SerializeAttribute<int>("DepositIndex", this.resourceDepositIndex);
		this.ResourceDepositDefinitionName = serializer.SerializeAttribute<StaticString>("ResourceDepositDefinitionName", this.ResourceDepositDefinitionName);
	}

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeResourceDepositTitle";

	private GameEntityGUID resourceDepositPlanetGUID;

	private int resourceDepositIndex;

	private ResourceDeposit privateResourceDeposit;

	private ResourceDepositDefinition privateResourceDepositDefinition;
}
