/*
 * Describes a curiosity effect that grants an encounter play definition, shown as a battle play
 * card. Only the definition name is serialized. The Definition getter looks the name up in the
 * EncounterPlayDefinition database on first use and caches the result. The icon and the reward
 * text use the stored name directly, so they never trigger that lookup.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CuriosityEffectInfo_Play : CuriosityEffectInfo
{
	public CuriosityEffectInfo_Play(EncounterPlayDefinition definition)
	{
		this.Definition = definition;
	}

	protected CuriosityEffectInfo_Play()
	{
	}

	public EncounterPlayDefinition Definition
	{
		get
		{
			if (this.definition == null)
			{
				IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
				Game.AssertNotNull(database);
				EncounterPlayDefinition encounterPlayDefinition;
				// A failed lookup only logs an error; whatever the out value holds is still cached
				// and returned.
				if (!database.TryGetValue(this.name, out encounterPlayDefinition))
				{
					Game.LogError("Could not retrieve EncounterPlayDefinition {0}", new object[]
					{
						this.name
					});
				}
				this.definition = encounterPlayDefinition;
			}
			return this.definition;
		}
		private set
		{
			// Keeps name in step with the definition so that SerializeAttributes persists the
			// right name.
			this.definition = value;
			this.name = value.Name;
		}
	}

	public override bool TooltipAnchored
	{
		get
		{
			return true;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "BattlePlayCard";
		}
	}

	public override object TooltipTarget
	{
		get
		{
			// The tooltip target goes through Definition, so it resolves the definition on first
			// use.
			return new GuiBattlePlayCard(this.Definition);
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
			return CuriosityEffectInfo_Play.ReadonlyEffectTypeTitle;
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
		this.name = serializer.SerializeAttribute<StaticString>("Name", this.name);
	}

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypePlayTitle";

	private EncounterPlayDefinition definition;

	private StaticString name;
}
