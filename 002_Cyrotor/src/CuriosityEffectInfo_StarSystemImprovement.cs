/*
 * Describes a curiosity effect that grants a star system improvement. Only the definition name is
 * serialized. Definition looks the name up in the IndustryConstructibleElement database, casts the
 * result down to StarSystemImprovementDefinition and caches it. The tooltip target is a
 * constructible wrapper from the GUI wrapper provider, while the icon and the reward text use the
 * stored name.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CuriosityEffectInfo_StarSystemImprovement : CuriosityEffectInfo
{
	public CuriosityEffectInfo_StarSystemImprovement(StarSystemImprovementDefinition definition)
	{
		this.Definition = definition;
	}

	protected CuriosityEffectInfo_StarSystemImprovement()
	{
	}

	public StarSystemImprovementDefinition Definition
	{
		get
		{
			if (this.definition == null)
			{
				IDatabase<IndustryConstructibleElement> database = Databases.GetDatabase<IndustryConstructibleElement>(false);
				Game.AssertNotNull(database);
				IndustryConstructibleElement industryConstructibleElement;
				// The lookup uses the wider IndustryConstructibleElement database, so the name may
				// match an element of another constructible type.
				if (!database.TryGetValue(this.name, out industryConstructibleElement))
				{
					Game.LogError("Could not retrieve IndustryConstructibleElement {0}", new object[]
					{
						this.name
					});
				}
				// A found element of another type becomes null through the as cast, and because
				// the cache stays null the lookup runs again on the next read.
				this.definition = (industryConstructibleElement as StarSystemImprovementDefinition);
			}
			return this.definition;
		}
		private set
		{
			this.definition = value;
			this.name = value.Name;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "StarSystemImprovement";
		}
	}

	public override object TooltipTarget
	{
		get
		{
			// The wrapper is built from the resolved Definition on each read.
			return Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Definition);
		}
	}

	public override Texture2D Image
	{
		get
		{
			return Gui.GetTexture(this.name, Gui.ImageSize.Small, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return CuriosityEffectInfo_StarSystemImprovement.ReadonlyEffectTypeTitle;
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
		return Gui.GetLocalizedTitle(this.name);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The name is the only field saved, under the key "Name".
		this.name = serializer.SerializeAttribute<StaticString>("Name", this.name);
	}

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeStarSystemImprovementTitle";

	private StarSystemImprovementDefinition definition;

	private StaticString name;
}
