/*
 * Configures alliance terms. Its DiplomaticRelationStateReference, loaded from XML through a
 * string property, names the state DiplomaticTermAlliance writes between allied empires.
 * InstantiateTerm chooses create, invite or join from whether provider and receiver already belong
 * to an alliance, and GetTerms exposes that choice as a sequence of zero or one term.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;
using System.Xml.Serialization;

public class DiplomaticTermAllianceDefinition : DiplomaticTermDefinition
{
    public DiplomaticTermAllianceDefinition()
    {
    }

    [XmlIgnore]
    public StaticString DiplomaticRelationStateReference { get; protected set; }

    /// <summary>
    /// XML form of DiplomaticRelationStateReference; the getter and setter rely on the implicit
    /// conversions between StaticString and string.
    /// </summary>
    [XmlElement("DiplomaticRelationStateReference")]
    public string XmlSerializableDiplomaticRelationStateReference
    {
        get
        {
            return this.DiplomaticRelationStateReference;
        }
        set
        {
            this.DiplomaticRelationStateReference = value;
        }
    }

    /// <summary>
    /// Runs lazily when enumerated; the proposer is taken from the contract, and nothing is yielded
    /// when InstantiateTerm returns null.
    /// </summary>
    public override IEnumerable<DiplomaticTerm> GetTerms(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
    {
        DiplomaticTerm instance = this.InstantiateTerm(diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives, strict);
        if (instance != null)
        {
            yield return instance;
        }
        yield break;
    }

    public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
    {
        IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        Alliance providerAlliance = allianceRepositoryService.FindAllianceOf(empireWhichProvides);
        Alliance receiverAlliance = allianceRepositoryService.FindAllianceOf(empireWhichReceives);
        // Strict mode maps membership one to one: neither in an alliance gives create, only the
        // provider gives invite, only the receiver gives join.
        if (strict)
        {
            if (providerAlliance == null && receiverAlliance == null)
            {
                return new DiplomaticTermAlliance_CreateAlliance(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
            }
            if (providerAlliance != null && receiverAlliance == null)
            {
                return new DiplomaticTermAlliance_InviteToAlliance(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
            }
            if (providerAlliance == null && receiverAlliance != null)
            {
                return new DiplomaticTermAlliance_JoinAlliance(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
            }
            // Both empires already in alliances: no term fits, so strict mode returns null.
            return null;
        }
        else
        {
            // Lenient mode never returns null: a provider in an alliance always gives invite, even
            // when the receiver is in one too.
            if (providerAlliance == null)
            {
                if (receiverAlliance != null)
                {
                    return new DiplomaticTermAlliance_JoinAlliance(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
                }
                return new DiplomaticTermAlliance_CreateAlliance(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
            }
            else
            {
                return new DiplomaticTermAlliance_InviteToAlliance(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
            }
        }
    }
}
