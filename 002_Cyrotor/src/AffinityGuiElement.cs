/*
 * Describes an affinity's GUI data read from XML, whose model comes from an already preloaded
 * object when one is set, or is otherwise loaded by path.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;

public class AffinityGuiElement : ExtendedGuiElement
{
    public static readonly StaticString AffinityFactionRandom = "AffinityFactionRandom";

    [XmlElement("ModelPath")]
    public string ModelPath { get; set; }

    [XmlIgnore]
    public GameObject PreloadedModel { get; set; }

    [XmlAttribute("PreloadCount")]
    [DefaultValue(0)]
    public int PreloadCount { get; set; }

    public GameObject LoadModel()
    {
        // A set PreloadedModel skips the Resources lookup; otherwise ModelPath is loaded, giving
        // null if nothing is found there.
        return PreloadedModel ?? Resources.Load<GameObject>(ModelPath);
    }
}
