/*
 * Configures an alteration that sends numbered discovery events on start and on stop, and
 * BuildAlteration binds a CameraAlteration_Event to it. Indices are plain ints in XML, with
 * EventIndex naming the known values. Only indices above zero are dispatched, so None (0) sends
 * nothing.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using UnityEngine;

public class CameraAlterationDefinition_Event : CameraAlterationDefinition
{
    public enum EventIndex
    {
        None = 0,
        StartZoomingOnGroundBattle = 1,
        StartScanViewMode = 2,
        PlanetDestruction_SpawnWeapon = 3,
        PlanetDestruction_Shot = 4,
        PlanetDestruction_Explosion = 5,
    }
    
    public CameraAlterationDefinition_Event()
    {
        this.StartEventIndex = (int)EventIndex.None;
        this.EndEventIndex = (int)EventIndex.None;
    }

    [XmlAttribute("StartEventIndex")]
    [DefaultValue((int)EventIndex.None)]
    public int StartEventIndex { get; set; }

    [XmlAttribute("EndEventIndex")]
    [DefaultValue((int)EventIndex.None)]
    public int EndEventIndex { get; set; }

    public override object Clone()
    {
        var cameraAlterationDefinition = base.Clone() as CameraAlterationDefinition_Event;
        return cameraAlterationDefinition;
    }

    public override CameraAlteration BuildAlteration()
    {
        var cameraAlteration = new CameraAlteration_Event(this);
        return cameraAlteration;
    }

}
