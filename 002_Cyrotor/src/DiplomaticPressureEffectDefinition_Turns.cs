/*
 * Defines a pressure effect bounded by a number of turns and creates
 * DiplomaticPressureEffect_Turns instances from an (Empire, Empire) argument list; extra arguments
 * are ignored.
 */
using System;
using System.Xml.Serialization;

public class DiplomaticPressureEffectDefinition_Turns : DiplomaticPressureEffectDefinition
{
    public DiplomaticPressureEffectDefinition_Turns()
    {
    }

    /// <summary>
    /// Base turn count read from an XML attribute; the effect scales it by the initiator's game
    /// speed multiplier before comparing.
    /// </summary>
    [XmlAttribute]
    public int Duration { get; set; }

    public override DiplomaticPressureEffect CreateDiplomaticPressureEffect(params object[] args)
    {
        if (args.Length < 2)
        {
            throw new ArgumentException("Expecting 2 arguments.");
        }

        Empire initiatorEmpire = args[0] as Empire;
        Empire targetEmpire = args[1] as Empire;
        if (initiatorEmpire == null || targetEmpire == null)
        {
            throw new ArgumentException("Expecting arguments of type (Empire, Empire).");
        }

        return new DiplomaticPressureEffect_Turns(this, new DiplomaticPressureEffectContext(initiatorEmpire, targetEmpire));
    }
}
