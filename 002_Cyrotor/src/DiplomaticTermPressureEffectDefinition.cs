/*
 * A definition that points to a diplomatic pressure effect through an XML named reference. The
 * reference is resolved and cached the first time the effect is read. After deserialization, an
 * error is logged when the reference is missing. The definition builds pressure effect terms, and
 * each term copies the resolved effect.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;

using System.Xml.Serialization;

public class DiplomaticTermPressureEffectDefinition : DiplomaticTermDefinition
{
	private DiplomaticPressureEffectDefinition diplomaticPressureEffectDefinition;

	public DiplomaticTermPressureEffectDefinition()
	{ }

	[XmlIgnore]
	public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
	{
		get
		{
			// Once the reference is resolved, the cached field is returned and the reference is
			// not resolved again.
			return this.diplomaticPressureEffectDefinition ?? XmlNamedReference.GetInstanceFromXmlReference<DiplomaticPressureEffectDefinition>(this.DiplomaticPressureEffectDefinitionReference, ref this.diplomaticPressureEffectDefinition);
		}
	}

	[XmlElement]
	public XmlNamedReference DiplomaticPressureEffectDefinitionReference { get; set; }

	public override DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		return new DiplomaticTermPressureEffect(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
	}

	/// <summary>
	/// The check runs after the base post-deserialization step, and it only logs.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.DiplomaticPressureEffectDefinitionReference == null)
		{
			Data.LogError("{0} {1} has no DiplomaticPressureEffectDefinitionReference", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}
}
