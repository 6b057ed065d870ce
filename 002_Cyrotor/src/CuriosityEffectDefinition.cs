/*
 * Abstract base for curiosity effect definitions, which Apply to an empire for a curiosity with a
 * seed and an effect index and return effect info. PostDeserialization is an optional validation
 * hook.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using Cyrotor.Serialization;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;


public abstract class CuriosityEffectDefinition
{
	public abstract CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex);

	protected CuriosityEffectDefinition()
	{
	}

	public virtual void PostDeserialization(StaticString curiosityName)
	{
	}
}
