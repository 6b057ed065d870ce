/*
 * Adds an AffectedBy text element to hero class GUI data and implements
 * IHeroClassAffectingOddsProvider.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class HeroClassGuiElement : ExtendedGuiElement, IHeroClassAffectingOddsProvider
{
    [XmlElement("AffectedBy")]
    public string AffectedBy { get; set; }
}
