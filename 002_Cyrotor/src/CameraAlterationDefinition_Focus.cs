/*
 * Configures an alteration that marks the planet chosen by Index as focused while it runs;
 * BuildAlteration creates the matching CameraAlteration_Focus. Index defaults to 0.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using UnityEngine;

public class CameraAlterationDefinition_Focus : CameraAlterationDefinition
{
    public CameraAlterationDefinition_Focus()
    {
        this.Index = 0;
    }

    [XmlAttribute("Index")]
    [DefaultValue(0)]
    public int Index { get; set; }

    public override object Clone()
    {
        var cameraAlterationDefinition = base.Clone() as CameraAlterationDefinition_Focus;
        return cameraAlterationDefinition;
    }

    public override CameraAlteration BuildAlteration()
    {
        var cameraAlteration = new CameraAlteration_Focus(this);
        return cameraAlteration;
    }
}
