/*
 * Wraps an AnomalyDefinition so it can be saved, reloaded, and asked for encounter entities and
 * global effect descriptors. The definition is the only saved state: SerializeElements writes it
 * and reads it back, and SerializeAttributes writes nothing. Name, quality and the indestructible
 * flag fall back to empty or false when no definition is set, but the two encounter methods call
 * straight into the definition, so they need one to be present.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System.Collections.Generic;
using Serialization = Cyrotor.Serialization;

public class Anomaly : Serialization.ISerializable, IEncounterEntityProvider, IEncounterGlobalEffectProvider
{
	public Anomaly(AnomalyDefinition definition)
	{
		Game.AssertNotNull(definition);
		this.AnomalyDefinition = definition;
	}

	/// <summary>
	/// Leaves the definition null until SerializeElements assigns it.
	/// </summary>
	public Anomaly()
	{
	}

	public StaticString AnomalyName
	{
		get
		{
			if (this.AnomalyDefinition != null)
			{
				return this.AnomalyDefinition.Name;
			}
			return StaticString.Empty;
		}
	}

	public string AnomalyQuality
	{
		get
		{
			if (this.AnomalyDefinition == null)
			{
				return StaticString.Empty;
			}
			// The quality text is built once and cached, with the empty string marking it as not
			// yet computed.
			if (this.anomalyQuality == string.Empty)
			{
				this.anomalyQuality = this.AnomalyDefinition.Quality.ToString();
			}
			return this.anomalyQuality;
		}
	}

	public AnomalyDefinition AnomalyDefinition { get; private set; }

	public bool Indestructible
	{
		get
		{
			return this.AnomalyDefinition != null && this.AnomalyDefinition.Indestructible;
		}
	}

	public void SerializeAttributes(Serialization.IAttributesSerializer serializer, Serialization.IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(Serialization.IElementsSerializer serializer, Serialization.IVersionProvider versionProvider)
	{
		// The serializer gets the current definition together with the AnomalyDefinition database,
		// and whatever it returns replaces the property, so after reading, the definition comes
		// from that database lookup.
		this.AnomalyDefinition = (AnomalyDefinition)serializer.SerializeElement<DatabaseElementSerializer<AnomalyDefinition>>("AnomalyDefinition", new DatabaseElementSerializer<AnomalyDefinition>(this.AnomalyDefinition, Databases.GetDatabase<AnomalyDefinition>(false)));
	}

	public IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
	{
		return this.AnomalyDefinition.GetEncounterEntities();
	}

	public IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
	{
		return this.AnomalyDefinition.GetEncounterGlobalEffectDescriptors();
	}

	private string anomalyQuality = string.Empty;
}
