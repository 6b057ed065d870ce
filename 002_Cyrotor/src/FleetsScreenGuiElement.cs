/*
 * Lists the fleet screen's action buttons from repeated FleetActionButton elements. Each button
 * names an action definition, a StaticString read through a string attribute, and a button type
 * name.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class FleetsScreenGuiElement : WindowGuiElement
{
    [XmlElement(ElementName = "FleetActionButton")]
    public FleetActionButtonItem[] FleetActionButtons { get; set; }

    public class FleetActionButtonItem
    {
        [XmlAttribute("ActionName")]
        public string XmlSerializableActionDefinitionName
        {
            get { return ActionDefinitionName; }
            set { ActionDefinitionName = value; }
        }

        [XmlIgnore]
        public StaticString ActionDefinitionName { get; private set; }

        [XmlAttribute("ButtonType")]
        public string ButtonControlTypeName { get; set; }
    }
}
