/*
 * Datatable entry for one hero-unlock gauge, naming the simulation property that holds its total
 * points and listing its class gauge definitions. ApplyDescriptors forwards to each class gauge
 * definition in order.
 */
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class HeroUnlockGaugeDefinition : DatatableElement
{
    [XmlAttribute("GaugePointsPropertyName")]
    public string GaugePointsPropertyName;

    [XmlElement("ClassGauge")]
    public HeroUnlockClassGaugeDefinition[] ClassGauges;

    public HeroUnlockGaugeDefinition()
    {
    }

    public void ApplyDescriptors(SimulationObject target)
    {
        for (int i = 0; i < this.ClassGauges.Length; i++)
        {
            this.ClassGauges[i].ApplyDescriptors(target);
        }
    }
}
