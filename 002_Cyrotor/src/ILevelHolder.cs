/// <summary>
/// Exposes a replaceable level-up rule, a read-only integer level and an update call.
/// </summary>
public interface ILevelHolder
{
	LevelUpRuleDefinition LevelUpRule { get; }

	int Level { get; }

	void SetLevelUpRule(LevelUpRuleDefinition levelUpRule);

	void UpdateLevel();
}
