/*
 * Fills an options drop list with the item names of the 'TutorialMode' game setting definition, in
 * the definition's order. The list is rebuilt from the database on every read, and assignments are
 * ignored.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using Cyrotor;

public class OptionTypeTutorialModeDropListAttribute : OptionTypeDropListAttribute
{
    public OptionTypeTutorialModeDropListAttribute(string name)
        : base(name, null)
    {
    }

    public override string[] Items
    {
        get
        {
            IDatabase<GameSettingDefinition> gameSettingDefinitionDatabase = Databases.GetDatabase<GameSettingDefinition>(false);
            Game.AssertNotNull(gameSettingDefinitionDatabase);

            GameSettingDefinition settingDefinition;
            // The lookup uses this literal setting name, so the data must define a setting under
            // exactly this name.
            bool success = gameSettingDefinitionDatabase.TryGetValue("TutorialMode", out settingDefinition);
            Data.Assert(success);

            string[] names = new string[settingDefinition.ItemDefinitions.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = settingDefinition.ItemDefinitions[i].Name;
            }

            return names;
        }

        set { }
    }
}
