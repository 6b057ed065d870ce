/*
 * Adds a confirmation message and a pirate dialogue type to entity action data for empire actions.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game;
using System.ComponentModel;

// Data definitions for EmpireAction Datatables

public class EmpireActionGuiElement : EntityActionGuiElement
{
    [XmlElement]
    public string ConfirmationMessage { get; set; }

    [XmlElement]
    [DefaultValue(PirateDialogueType.None)]
    public PirateDialogueType PirateDialogueType { get; set; }

    public EmpireActionGuiElement()
        : base()
    {
        // Sets the starting value explicitly, because DefaultValue only affects what XmlSerializer
        // writes, not what a new object holds.
        PirateDialogueType = PirateDialogueType.None;
    }
}
