/*
 * Combines child diplomatic prerequisites with a logical operator applied to how many of them
 * pass, with an optional inversion. Operator, flags, inversion and children are read from XML
 * attributes and elements. Children pass through an object array whose element names select the
 * concrete prerequisite type, and flags pass through a single attribute joined with a separator.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;

public class SimpleDiplomaticMetaPrerequisite : ISimpleDiplomaticPrerequisite
{
	public enum OperatorType
	{
		OR=0,
		XOR=1,
		NOR=2,
		AND=3,
		NAND=4
	}

	[XmlAttribute("Operator")]
	public OperatorType Operator { get; set; }

	[XmlIgnore]
	public string[] Flags { get; set; }

	[XmlAttribute]
	[DefaultValue(false)]
	public bool Inverted { get; set; }
	
	[XmlIgnore]
	public ISimpleDiplomaticPrerequisite[] Prerequisites { get; set; }

	[XmlElement(ElementName = "DiplomaticRelationStatePrerequisite", Type = typeof(DiplomaticRelationStatePrerequisite))]
	[XmlElement(ElementName = "DiplomaticAbilityPrerequisite", Type = typeof(DiplomaticAbilityPrerequisite))]
	public object[] XmlSerializablePrerequisiteElements { get { return this.Prerequisites; } set { this.Prerequisites = value?.Cast<ISimpleDiplomaticPrerequisite>().ToArray(); } }

    [XmlAttribute("Flags")]
    public string XmlSerializableFlags
    {
        get
        {
            // Null or empty flags give an empty string and a single flag gives itself; more flags
            // are joined with the first separator, so ["A","B"] gives "A", the separator, then
            // "B".
            if (this.Flags == null || this.Flags.Length == 0)
                return string.Empty;
            if (this.Flags.Length == 1)
                return this.Flags[0];
            StringBuilder stringBuilder = new StringBuilder();
            for (int index = 0; index < this.Flags.Length; ++index)
            {
                stringBuilder.Append(this.Flags[index]);
                if (index < this.Flags.Length - 1)
                    stringBuilder.Append(Cyrotor.String.Separators[0]);
            }
            return stringBuilder.ToString();
        }
        set
        {
            // Splits on any of the Separators characters; a null or empty attribute gives an empty
            // array, never null.
            this.Flags = string.IsNullOrEmpty(value) ? new string[0] : value.Split(Cyrotor.String.Separators);
        }
    }

	public SimpleDiplomaticMetaPrerequisite()
	{
	}

	/// <summary>
	/// Checks every child without short-circuiting, then applies the operator to the count of
	/// passes. With 3 children of which 2 pass, OR and NAND are true, and XOR, NOR and AND are
	/// false.
	/// </summary>
	public bool Check(Empire empireWhichProvides, Empire empireWhichReceives)
	{
		// At least one child is required.
		Game.Assert(this.Prerequisites != null && this.Prerequisites.Length > 0);

		int fulfilledUnitCount = 0;
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			ISimpleDiplomaticPrerequisite simplePrerequisite = this.Prerequisites[i];
			if (simplePrerequisite.Check(empireWhichProvides, empireWhichReceives))
			{
				fulfilledUnitCount++;
			}
		}

		bool check = false;
		switch (this.Operator)
		{
			case OperatorType.OR:
				check = (fulfilledUnitCount > 0);
				break;

			case OperatorType.XOR:
				check = (fulfilledUnitCount == 1);
				break;

			case OperatorType.NOR:
				check = (fulfilledUnitCount == 0);
				break;

			case OperatorType.AND:
				check = (fulfilledUnitCount == this.Prerequisites.Length);
				break;

			case OperatorType.NAND:
				check = (fulfilledUnitCount < this.Prerequisites.Length);
				break;
			default:
				throw new ArgumentOutOfRangeException("Operator");
		}
		
		// Exclusive-or with Inverted flips the result when Inverted is true; an unknown Operator
		// value has already thrown before this point.
		return this.Inverted ^ check;
	}
}
