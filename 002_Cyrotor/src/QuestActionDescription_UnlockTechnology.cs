/*
 * Describes, for the quest interface and action log, an action that unlocks a technology or a
 * constructible for one empire. The description holds an empire index and two names. The full
 * constructor, SerializeElements or Unpack fills them, and BuildContextString and
 * BuildEffectDescriptions turn them into text. Pack and Unpack must write and read the three
 * fields in the same order, after the base class's own data.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Localization;

public class QuestActionDescription_UnlockTechnology : QuestActionDescription
{
	public int EmpireIndex { get; private set; }

	public StaticString TechnologyDefinitionName { get; private set; }

	public StaticString ConstructibleName { get; private set; }

	public QuestActionDescription_UnlockTechnology()
	{
	}

	public QuestActionDescription_UnlockTechnology(bool isPreview, string localizationKey, string contextLocalizationKey, int empireIndex, string technologyDefinitionName, string constructibleName) : base(isPreview, localizationKey, contextLocalizationKey)
	{
		// The technology name is required; the constructible name may be empty, and an empty one
		// selects the technology wording in BuildEffectDescriptions.
		Game.Assert(!StaticString.IsNullOrEmpty(technologyDefinitionName));
		this.TechnologyDefinitionName = technologyDefinitionName;
		this.ConstructibleName = constructibleName;
		this.EmpireIndex = empireIndex;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Each string key identifies its element in serialized data. The same call serves both
		// directions, and whatever the serializer returns is assigned back.
		this.TechnologyDefinitionName = serializer.SerializeElement<StaticString>("TechnologyDefinitionName", this.TechnologyDefinitionName);
		this.ConstructibleName = serializer.SerializeElement<StaticString>("ConstructibleName", this.ConstructibleName);
		this.EmpireIndex = serializer.SerializeElement<int>("EmpireIndex", this.EmpireIndex);
	}

	public override string BuildContextString()
	{
		// A context text from the base class wins; the empire title is built only when that text
		// is null or empty.
		string contextText = base.BuildContextString();
		if (string.IsNullOrEmpty(contextText))
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game.AssertNotNull(gameService);
			Game game = gameService.Game as Game;
			Game.AssertNotNull(gameService);
			// Example: with four empires, index 2 yields the localized empire title, a space and
			// that empire's name. Index -1 or 4 only logs an error, and the null or empty base
			// text is returned.
			if (this.EmpireIndex >= 0 && this.EmpireIndex < game.Empires.Length)
			{
				Empire empire = game.Empires[this.EmpireIndex];
				contextText = Gui.Localize("%ClassEmpireTitle") + " " + empire.LocalizedName;
			}
			else
			{
				Game.LogError("Action_UnlockTechnology : the empire index is invalid ({0})", new object[]
				{
					this.EmpireIndex
				});
			}
		}
		return contextText;
	}

	public override List<EffectDescription> BuildEffectDescriptions()
	{
		List<EffectDescription> effectDescriptions = new List<EffectDescription>();
		// An empty constructible name means the unlocked item is the technology itself, so its
		// localized title fills the technology wording. Otherwise the constructible's title fills
		// the constructible wording.
		if (StaticString.IsNullOrEmpty(this.ConstructibleName))
		{
			IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
			Game.AssertNotNull(database);
			ConstructibleElement constructibleElement = null;
			// The lookup only confirms that the name exists in the constructible database; the
			// title text comes from Gui.GetTitle, not from the fetched element. On a miss the
			// returned list stays empty.
			if (database.TryGetValue(this.TechnologyDefinitionName, out constructibleElement))
			{
				string technologyTitle = Gui.Localize(Gui.GetTitle(this.TechnologyDefinitionName));
				effectDescriptions.Add(new EffectDescription(Gui.Localize("%QuestActionDescriptionUnlockTechnologyTitle", new object[]
				{
					technologyTitle
				})));
			}
			else
			{
				Quest.LogError("[Quests] Action_UnlockTechnology description : the technology definition named {0} is not in the database", new object[]
				{
					this.TechnologyDefinitionName
				});
			}
		}
		else
		{
			IDatabase<ConstructibleElement> constructibleDatabase = Databases.GetDatabase<ConstructibleElement>(false);
			Game.AssertNotNull(constructibleDatabase);
			ConstructibleElement unlockedConstructible = null;
			if (constructibleDatabase.TryGetValue(this.TechnologyDefinitionName, out unlockedConstructible))
			{
				string constructibleTitle = Gui.Localize(Gui.GetTitle(this.ConstructibleName));
				effectDescriptions.Add(new EffectDescription(Gui.Localize("%QuestActionDescriptionUnlockConstructibleTitle", new object[]
				{
					constructibleTitle
				})));
			}
			else
			{
				Quest.LogError("[Quests] Action_UnlockTechnology description : the constructible element named {0} is not in the database", new object[]
				{
					this.ConstructibleName
				});
			}
		}
		return effectDescriptions;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Field order here must match Unpack exactly: empire index, technology name, constructible
		// name.
		writer.Write(this.EmpireIndex);
		writer.Write(this.TechnologyDefinitionName);
		writer.Write(this.ConstructibleName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.TechnologyDefinitionName = reader.ReadString();
		this.ConstructibleName = reader.ReadString();
	}
}
