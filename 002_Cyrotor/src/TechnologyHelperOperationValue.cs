/*
 * Counts or sums simulation objects drawn from one of the context's source collections and scales
 * the result by Multiplier. Source picks the collection. An optional SimulationPath expands each
 * source object into the objects it validates. An optional property name switches from counting
 * objects to summing that property over them. A single list is kept per instance and reused as
 * scratch space in every call.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class TechnologyHelperOperationValue : TechnologyHelperOperationItem
{
	public enum SourceType
	{
		Empire,
		KnownEmpires,
		AllEmpires,
		VisibleSystems,
		OwnedSystems,
		NeutralSystems,
		AllSystems
	}

	/// <summary>
	/// Scratch buffer shared by every GetValue call on this instance; it is filled for one source
	/// object and cleared before the next, so it is empty between calls that finish.
	/// </summary>
	private List<SimulationObject> simulationObjects = new List<SimulationObject>();

	public TechnologyHelperOperationValue()
	{
		// Set here to match the DefaultValue of 1, so a definition without a Multiplier attribute
		// leaves totals unscaled.
		this.Multiplier = 1f;
	}

	[XmlAttribute]
	public TechnologyHelperOperationValue.SourceType Source
	{
		get;
		set;
	}

	/// <summary>
	/// XML form of Path, turned into a SimulationPath as it is read.
	/// </summary>
	[DefaultValue(null)]
	[XmlAttribute("Path")]
	public string XmlSerializableModifierPath
	{
		get
		{
			return this.Path.ToString();
		}
		set
		{
			this.Path = new SimulationPath(value);
		}
	}

	[XmlIgnore]
	public SimulationPath Path
	{
		get;
		private set;
	}

	[DefaultValue(null)]
	[XmlAttribute]
	public string PropertyName
	{
		get;
		set;
	}

	[DefaultValue(1f)]
	[XmlAttribute]
	public float Multiplier
	{
		get;
		set;
	}

	/// <summary>
	/// Worked example: two objects in the chosen source, a Path that yields three objects from the
	/// first and one from the second, no PropertyName and Multiplier 2 give (3 + 1) * 2 = 8.
	/// </summary>
	public override float GetValue(TechnologyHelperOperationContext context)
	{
		ReadOnlyCollection<SimulationObject> readOnlyCollection;
		switch (this.Source)
		{
		case TechnologyHelperOperationValue.SourceType.Empire:
			readOnlyCollection = context.EmpireSources;
			break;
		case TechnologyHelperOperationValue.SourceType.KnownEmpires:
			readOnlyCollection = context.KnownEmpiresSources;
			break;
		case TechnologyHelperOperationValue.SourceType.AllEmpires:
			readOnlyCollection = context.AllEmpiresSources;
			break;
		case TechnologyHelperOperationValue.SourceType.VisibleSystems:
			readOnlyCollection = context.VisibleSystemsSources;
			break;
		case TechnologyHelperOperationValue.SourceType.NeutralSystems:
			readOnlyCollection = context.NeutralSystemsSources;
			break;
		case TechnologyHelperOperationValue.SourceType.OwnedSystems:
			readOnlyCollection = context.OwnedSystemsSources;
			break;
		case TechnologyHelperOperationValue.SourceType.AllSystems:
			readOnlyCollection = context.AllSystemsSources;
			break;
		default:
			throw new NotImplementedException("SourceType");
		}
		float total = 0f;
		for (int i = 0; i < readOnlyCollection.Count; i++)
		{
			// Without a Path the source object itself is the only object counted or read.
			if (this.Path == null)
			{
				this.simulationObjects.Add(readOnlyCollection[i]);
			}
			else
			{
				this.simulationObjects.AddRange(this.Path.GetValidatedObjects(readOnlyCollection[i]));
			}
			for (int j = 0; j < this.simulationObjects.Count; j++)
			{
				// With no property name each object adds exactly 1, so the sum becomes a count.
				if (StaticString.IsNullOrEmpty(this.PropertyName))
				{
					total += 1f;
				}
				else
				{
					total += this.simulationObjects[j].GetPropertyValue(this.PropertyName);
				}
			}
			// Clearing here keeps objects from one source from being counted again with the next.
			this.simulationObjects.Clear();
		}
		return total * this.Multiplier;
	}
}
