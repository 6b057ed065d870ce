/*
 * Defines an XML-loaded prerequisite that passes when the diplomatic option carries a term whose
 * definition name equals the element text, with the result flipped by Inverted.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;

public class DiplomaticContractContainsTermPrerequisite : DiplomaticPrerequisite
{
	[XmlIgnore]
	public virtual StaticString DiplomaticTermName { get; protected set; }

	[XmlText]
	public override string XmlText
	{
		get
		{
			return DiplomaticTermName;
		}
		set
		{
			DiplomaticTermName = value;
		}
	}

	public override bool Check(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		// A missing option counts as no match, so the result is just Inverted, the same as
		// Inverted ^ false.
		if (diplomaticOption == null)
		{
			return base.Inverted;
		}
		Game.AssertNotNull(diplomaticOption.Terms);
		return base.Inverted ^ diplomaticOption.Terms.Any((DiplomaticTerm term) => term.Definition.Name == DiplomaticTermName);
	}
}
