/*
 * Passes when a named game setting currently holds a given item. The text
 * '<GameSettingName>,<ItemName>' is split into the two names. Check looks the definition up in the
 * GameSettingDefinition database and compares the value from the game setting service with the
 * item name.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GameSettingPrerequisite : Prerequisite
{
    private string prerequisiteContent;

    public GameSettingPrerequisite()
    {

    }

    public GameSettingPrerequisite(string gameSettingDefinitionName, string selectedItem, bool inverted, params string[] flags)
        : base(inverted, flags)
    {
        PrerequisiteContent = string.Format("{0},{1}", gameSettingDefinitionName, selectedItem);
    }

    [XmlIgnore]
    public StaticString GameSettingDefinitionName { get; private set; }

    [XmlIgnore]
    public StaticString SelectedItem { get; private set; }

    [XmlText]
    public override string PrerequisiteContent
    {
        get
        {
            return this.prerequisiteContent;
        }

        set
        {
            // Both names are cleared before parsing, so rejected content leaves them null.
            this.prerequisiteContent = value;
            this.GameSettingDefinitionName = null;
            this.SelectedItem = null;

            if (this.prerequisiteContent != null)
            {
                // Exactly one comma is required; a name containing a comma makes the whole content
                // rejected.
                string[] splitted = this.prerequisiteContent.Split(',');
                if (splitted.Length != 2)
                {
                    Game.LogError("Invalid GameSettingPrerequisiteContent '{0}'. It should be '<GameSettingName>,<ItemName>'", value);
                }
                else
                {
                    this.GameSettingDefinitionName = splitted[0];
                    this.SelectedItem = splitted[1];
                }
            }
        }
    }

    public override bool Check(PrerequisiteContext context)
    {
        // Content that was never set, or is empty, counts as satisfied.
        if (string.IsNullOrEmpty(this.PrerequisiteContent))
        {
            return true;
        }

        IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();
        Game.AssertNotNull(gameSettingService);

        IDatabase<GameSettingDefinition> database = Databases.GetDatabase<GameSettingDefinition>(false);
        GameSettingDefinition gameSettingDefinition;
        if (database != null && database.TryGetValue(this.GameSettingDefinitionName, out gameSettingDefinition))
        {
            // The service value is converted to StaticString before the equality test against the
            // expected item.
            return (StaticString)gameSettingService.GetSettingValue(gameSettingDefinition, false) == this.SelectedItem;
        }

        // A missing database or an unknown setting name fails the check rather than passing it.
        Data.LogError("GameSettingDefinition database not found or game setting {0} not in database.", this.GameSettingDefinitionName);

        return false;
    }

    public override string ToString()
    {
        return this.PrerequisiteContent;
    }
}
