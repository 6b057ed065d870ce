/*
 * Abstract base for curiosity effects. Subclasses load their data and apply themselves to an
 * empire through a curiosity controller and a seed, returning effect info. Both serialization
 * hooks do nothing unless overridden.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Xml;


public abstract class CuriosityEffect : ISerializable
{
	public abstract void Load();

	public abstract CuriosityEffectInfo ApplyEffect(Empire empire, ICuriosityController curiosityController, int applicationSeed);

	protected CuriosityEffect()
	{
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
