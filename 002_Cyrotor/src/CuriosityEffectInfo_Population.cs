/*
 * Describes a curiosity effect that grants a population, given by its definition name. The public
 * constructor stores only the name. The Definition getter looks it up in the PopulationDefinition
 * database on the first read and caches it. The icon, the reward text and serialization all work
 * from the name alone.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CuriosityEffectInfo_Population : CuriosityEffectInfo
{
	public CuriosityEffectInfo_Population(StaticString name)
	{
		this.name = name;
	}

	protected CuriosityEffectInfo_Population()
	{
	}

	public PopulationDefinition Definition
	{
		get
		{
			if (this.definition == null)
			{
				IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
				Game.AssertNotNull(database);
				PopulationDefinition populationDefinition;
				// A missing definition is logged and not treated as fatal; the out value is cached
				// and returned as it is.
				if (!database.TryGetValue(this.name, out populationDefinition))
				{
					Game.LogError("Could not retrieve PopulationDefinition {0}", new object[]
					{
						this.name
					});
				}
				this.definition = populationDefinition;
			}
			return this.definition;
		}
		private set
		{
			// Keeps the serialized name in step with any definition assigned here.
			this.definition = value;
			this.name = value.Name;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Population";
		}
	}

	public override object TooltipTarget
	{
		get
		{
			// Only the tooltip target needs the resolved definition, so this is where the database
			// lookup first happens.
			return new GuiPopulationDefinition(this.Definition, -1);
		}
	}

	public override Texture2D Image
	{
		get
		{
			return Gui.GetTexture(this.name, Gui.ImageSize.Large, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return CuriosityEffectInfo_Population.ReadonlyEffectTypeTitle;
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
		// Joins the population's symbol string and its localized title with one space between
		// them.
		return string.Format("{0} {1}", Gui.GetSymbolString(this.name, true, false), Gui.GetLocalizedTitle(this.name));
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.name = serializer.SerializeAttribute<StaticString>("Name", this.name);
	}

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypePopulationTitle";

	private PopulationDefinition definition;

	private StaticString name;
}
