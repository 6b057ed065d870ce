/*
 * Defines a named technology helper variable as a list of operation items read from XML, where the
 * element name sets each item's concrete type. Its value is the plain sum of every item's value
 * for one context. After loading, each item receives the variable's name so that its own checks
 * can report errors against it.
 */
using System;
using System.Xml.Serialization;

public class TechnologyHelperVariableDefinition : DatatableElement
{
	[XmlElement(ElementName = "Operation", Type = typeof(TechnologyHelperOperation))]
	[XmlElement(ElementName = "Int", Type = typeof(TechnologyHelperOperationInt))]
	[XmlElement(ElementName = "Value", Type = typeof(TechnologyHelperOperationValue))]
	[XmlElement(ElementName = "RefinedProperty", Type = typeof(TechnologyHelperOperationRefinedProperty))]
	public TechnologyHelperOperationItem[] Items
	{
		get;
		set;
	}

	public float GetValue(TechnologyHelperOperationContext context)
	{
		float total = 0f;
		// Each item contributes with equal weight; with an empty array the result is 0.
		for (int i = 0; i < this.Items.Length; i++)
		{
			total += this.Items[i].GetValue(context);
		}
		return total;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// A missing list is logged, and the item checks are skipped.
		if (this.Items == null)
		{
			Data.LogError("{0} {1} has no items", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
		else
		{
			for (int i = 0; i < this.Items.Length; i++)
			{
				this.Items[i].PostDeserialization(this.Name);
			}
		}
	}
}
