/*
 * Hero class definition that adds nothing to HeroSkillProviderDefinition.
 */
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class HeroClassDefinition : HeroSkillProviderDefinition
{
}
