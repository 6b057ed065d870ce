/*
 * Defines proposal terms, read from XML together with a list of allowed treaty names. GetTerms
 * builds one model proposal to collect the third empires that the provider could sign one of those
 * treaties with. It then yields a new proposal for each such empire, fixed to that empire through
 * ChangeEmpire.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class DiplomaticTermProposalDefinition : DiplomaticTermDefinition
{
	public DiplomaticTermProposalDefinition()
	{
	}

	[XmlArray("AllowedTreaties")]
	[XmlArrayItem("AllowedTreaty")]
	public XmlNamedReference[] AllowedTreaties { get; set; }

	public override IEnumerable<DiplomaticTerm> GetTerms(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		DiplomaticTermProposal diplomaticTermProposalModel = new DiplomaticTermProposal(this, diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives);
		// thirdEmpires is a static list shared by every call, so it is cleared and refilled only
		// while this lock is held.
		lock (DiplomaticTermProposalDefinition.thirdEmpires)
		{
			DiplomaticTermProposalDefinition.thirdEmpires.Clear();
			// Passing a list makes TryGetValidEmpires collect every candidate instead of stopping
			// at the first one.
			if (diplomaticTermProposalModel.TryGetValidEmpires(diplomaticContract, diplomaticOption, ref DiplomaticTermProposalDefinition.thirdEmpires) && DiplomaticTermProposalDefinition.thirdEmpires.Count > 0)
			{
				for (int i = 0; i < DiplomaticTermProposalDefinition.thirdEmpires.Count; i++)
				{
					// Each yielded proposal is a separate instance. InstantiateTerm ignores
					// strict.
					DiplomaticTermProposal diplomaticTermProposal = this.InstantiateTerm(diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives, strict) as DiplomaticTermProposal;
					diplomaticTermProposal.ChangeEmpire(diplomaticContract, diplomaticOption, DiplomaticTermProposalDefinition.thirdEmpires[i]);
					yield return diplomaticTermProposal;
				}
			}
			yield break;
		}
	}

	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		return new DiplomaticTermProposal(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
	}

	private static List<Empire> thirdEmpires = new List<Empire>();
}
