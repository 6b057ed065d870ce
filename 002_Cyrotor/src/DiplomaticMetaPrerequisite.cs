/*
 * Evaluates every child prerequisite against the same contract, option and empires, counts how
 * many pass, and compares that count with the operator before Inverted is applied.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Combines child diplomatic prerequisites with an operator over how many of them pass, as
/// SimpleDiplomaticMetaPrerequisite does for prerequisites that see no contract. Inverted then
/// flips the result.
/// </summary>
public class DiplomaticMetaPrerequisite : DiplomaticPrerequisite
{
	/// <summary>
	/// The operator is read from an XML attribute, and its type is shared with
	/// SimpleDiplomaticMetaPrerequisite.
	/// </summary>
	[XmlAttribute("Operator")]
	public SimpleDiplomaticMetaPrerequisite.OperatorType Operator { get; set; }

	[XmlIgnore]
	public IDiplomaticPrerequisite[] Prerequisites { get; set; }

	/// <summary>
	/// XmlSerializer picks each child's type from its element name, including nested meta
	/// prerequisites. The setter casts the read objects into Prerequisites, and a null array stays
	/// null.
	/// </summary>
	[XmlElement(ElementName = "DiplomaticRelationStateEmpirePrerequisite", Type = typeof(DiplomaticRelationStateEmpirePrerequisite))]
	[XmlElement(ElementName = "DiplomaticRelationStatePrerequisite", Type = typeof(DiplomaticRelationStatePrerequisite))]
	[XmlElement(ElementName = "DiplomaticAbilityPrerequisite", Type = typeof(DiplomaticAbilityPrerequisite))]
	[XmlElement(ElementName = "DiplomaticContractContainsTermPrerequisite", Type = typeof(DiplomaticContractContainsTermPrerequisite))]
	[XmlElement(ElementName = "DiplomaticPressurePrerequisite", Type = typeof(DiplomaticPressurePrerequisite))]
	[XmlElement(ElementName = "DiplomaticMetaPrerequisite", Type = typeof(DiplomaticMetaPrerequisite))]
	public object[] XmlSerializablePrerequisiteElements { get { return this.Prerequisites; } set { this.Prerequisites = value?.Cast<IDiplomaticPrerequisite>().ToArray(); } }

	public override bool Check(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		// Every child is evaluated and none is skipped once the result is known, so each one's
		// Check runs on every call.
		Game.Assert(this.Prerequisites != null && this.Prerequisites.Length > 0);
		int fulfilledUnitCount = 0;
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			if (this.Prerequisites[i].Check(diplomaticContract, diplomaticOption, empireWhichProvides, empireWhichReceives))
			{
				fulfilledUnitCount++;
			}
		}
		// Example with three children of which two pass: OR gives true, XOR false, NOR false, AND
		// false and NAND true.
		bool check;
		switch (this.Operator)
		{
			case SimpleDiplomaticMetaPrerequisite.OperatorType.OR:
				check = fulfilledUnitCount > 0;
				break;
			case SimpleDiplomaticMetaPrerequisite.OperatorType.XOR:
				check = fulfilledUnitCount == 1;
				break;
			case SimpleDiplomaticMetaPrerequisite.OperatorType.NOR:
				check = fulfilledUnitCount == 0;
				break;
			case SimpleDiplomaticMetaPrerequisite.OperatorType.AND:
				check = fulfilledUnitCount == this.Prerequisites.Length;
				break;
			case SimpleDiplomaticMetaPrerequisite.OperatorType.NAND:
				check = fulfilledUnitCount < this.Prerequisites.Length;
				break;
			default:
				throw new ArgumentOutOfRangeException("Operator");
		}
		// Example: an Inverted AND whose children all pass returns false.
		return base.Inverted ^ check;
	}
}
