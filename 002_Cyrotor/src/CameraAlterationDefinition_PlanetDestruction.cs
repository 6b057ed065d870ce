/*
 * Configures an alteration that triggers the planet-destruction step named by EventType;
 * BuildAlteration creates a CameraAlteration_PlanetDestruction bound to it. Clone is not
 * overridden here.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;

public class CameraAlterationDefinition_PlanetDestruction : CameraAlterationDefinition
{
    public enum Type
    {
        SpawnWeapon,
        LaunchShot,
        LaunchImpactOnSolidPlanet,
        LaunchImpactOnGasPlanet,
        MorphPlanet,
        SwitchPlanet,
    }

    public CameraAlterationDefinition_PlanetDestruction()
    {
    }

    /// <summary>
    /// When the attribute is absent the enum keeps its zero value, SpawnWeapon.
    /// </summary>
    [XmlAttribute("EventType")]
    public Type EventType { get; set; }

    public override CameraAlteration BuildAlteration()
    {
        var cameraAlteration = new CameraAlteration_PlanetDestruction(this);
        return cameraAlteration;
    }
}
