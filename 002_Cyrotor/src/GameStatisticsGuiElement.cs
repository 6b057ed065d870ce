/*
 * Holds game statistics GUI data with a Curve element and a nested parameter type. The parameter
 * type's minimum and maximum default to the float extremes, and its step has no default.
 */
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;

public class GameStatisticsGuiElement : GuiElement
{
    [XmlElement("Curve", typeof(CurveParameters))]
    public float Curve { get; set; }

    public class CurveParameters
    {
        [XmlElement("MinValue")]
        [DefaultValue(float.MinValue)]
        public float MinValue { get; set; }

        [XmlElement("MaxValue")]
        [DefaultValue(float.MaxValue)]
        public float MaxValue { get; set; }

        [XmlElement("Step")]
        public float Step { get; set; }
    }
}
