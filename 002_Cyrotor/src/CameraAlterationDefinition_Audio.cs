/*
 * Configures an alteration that posts one audio event by name when it starts and another when it
 * ends; BuildAlteration wraps this definition in a CameraAlteration_Audio. An empty name, which is
 * the constructor default, means no event is posted.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;

public class CameraAlterationDefinition_Audio : CameraAlterationDefinition
{
    public CameraAlterationDefinition_Audio()
    {
        this.StartEventName = String.Empty;
        this.EndEventName = String.Empty;
    }

    [XmlAttribute("StartEventName")]
    public string StartEventName { get; set; }

    [XmlAttribute("EndEventName")]
    public string EndEventName { get; set; }

    public override object Clone()
    {
        var cameraAlterationDefinition = base.Clone() as CameraAlterationDefinition_Audio;
        return cameraAlterationDefinition;
    }

    public override CameraAlteration BuildAlteration()
    {
        // The alteration keeps this instance, so it reads the event names at the moment it posts
        // them.
        var cameraAlteration = new CameraAlteration_Audio(this);
        return cameraAlteration;
    }
}
