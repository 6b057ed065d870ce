/*
 * Game setting whose registry path is "GameSettings/Galaxy/" followed by its Name, so Name "Size"
 * gives "GameSettings/Galaxy/Size". The path is excluded from XML serialization.
 */
using Cyrotor;
using System.Xml.Serialization;

public class WorldSettingDefinition : GameSettingDefinition
{
    public static readonly StaticString RegistryPathPrefix = "GameSettings/Galaxy";

    public WorldSettingDefinition()
    {
    }

    [XmlIgnore]
    public override string RegistryPath
    {
        get
        {
            return RegistryPathPrefix + "/" + Name;
        }
    }
}
