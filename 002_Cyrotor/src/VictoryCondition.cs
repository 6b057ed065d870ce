/*
 * State of one victory condition, linked by name to a definition that is looked up lazily in the
 * database. Initialize creates a solo evaluator, and an alliance evaluator when the definition has
 * one, and points each at its definition. The progress, score and discrete values read and write
 * whichever evaluator is current: the alliance one when the alliance GUID is valid and that
 * evaluator exists, otherwise the solo one. Instances compare by progress or score according to
 * the definition's rank indicator.
 */
using System;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class VictoryCondition : ISerializable, IComparable
{
	private VictoryConditionDefinition privateVictoryConditionDefinition;

	/// <summary>
	/// Initialize runs at once, so the named definition must already be in the database. The
	/// parameterless constructor leaves the name and evaluators unset until SerializeElements fills
	/// them.
	/// </summary>
	public VictoryCondition(StaticString definitionName)
		: this()
	{
		this.VictoryConditionDefinitionName = definitionName;
		this.Initialize();
	}

	public VictoryCondition()
	{ }

	public StaticString VictoryConditionDefinitionName { get; private set; }

	public VictoryConditionDefinition Definition
	{
		get
		{
			// Cached after the first successful lookup. A failed lookup logs a warning and leaves
			// the cache null, so the next access searches and warns again.
			if (this.privateVictoryConditionDefinition == null)
			{
				IDatabase<VictoryConditionDefinition> victoryConditionDefinitionDatabase = Databases.GetDatabase<VictoryConditionDefinition>(false);
				if (!victoryConditionDefinitionDatabase.TryGetValue(this.VictoryConditionDefinitionName, out this.privateVictoryConditionDefinition))
				{
					Data.LogWarning("Could not retrieve VictoryConditionDefinition '{0}'", this.VictoryConditionDefinitionName);
				}
			}

			return this.privateVictoryConditionDefinition;
		}
	}

	public VictoryConditionEvaluator SoloEvaluator { get; private set; }

	public VictoryConditionEvaluator AllianceEvaluator { get; private set; }

	public VictoryConditionEvaluator CurrentEvaluator
	{
		get
		{
			if (this.UseAllianceEvaluation && this.AllianceEvaluator != null)
			{
				return this.AllianceEvaluator;
			}

			return this.SoloEvaluator;
		}
	}

	public GameEntityGUID AllianceGUID { get; set; }

	public bool Achieved { get; private set; }

	/// <summary>
	/// With an invalid GUID, the condition is evaluated solo.
	/// </summary>
	public bool UseAllianceEvaluation { get { return this.AllianceGUID.IsValid; } }

	public int Rank { get; set; }

	public bool ExAequo { get; set; }

	/// <summary>
	/// These four properties go through CurrentEvaluator, which is null before Initialize has
	/// created an evaluator.
	/// </summary>
	public float Progress
	{
		get { return this.CurrentEvaluator.Progress; }
		set { this.CurrentEvaluator.Progress = value; }
	}

	public float Score
	{
		get { return this.CurrentEvaluator.Score; }
		set { this.CurrentEvaluator.Score = value; }
	}

	public int DiscreteProgress
	{
		get { return this.CurrentEvaluator.DiscreteProgress; }
		set { this.CurrentEvaluator.DiscreteProgress = value; }
	}

	public int DiscreteObjective
	{
		get { return this.CurrentEvaluator.DiscreteObjective; }
		set { this.CurrentEvaluator.DiscreteObjective = value; }
	}

	public int UpdateTurn
	{
		get;
		private set;
	}

	/// <summary>
	/// Existing evaluators, such as ones restored by SerializeElements, are kept and only get their
	/// definitions reassigned. An existing alliance evaluator stays even when the definition has no
	/// alliance evaluator.
	/// </summary>
	public void Initialize()
	{
		if (this.Definition != null)
		{
			if (this.SoloEvaluator == null)
			{
				this.SoloEvaluator = new VictoryConditionEvaluator();
			}

			this.SoloEvaluator.Definition = this.Definition.SoloEvaluator;

			if (this.Definition.AllianceEvaluator != null)
			{
				if (this.AllianceEvaluator == null)
				{
					this.AllianceEvaluator = new VictoryConditionEvaluator();
				}

				this.AllianceEvaluator.Definition = this.Definition.AllianceEvaluator;
			}
		}
	}

	/// <summary>
	/// Achieving twice logs an error but still leaves the flag set.
	/// </summary>
	public void Achieve()
	{
		if (this.Achieved)
		{
			Game.LogError("Victory condition is already achieved.");
		}

		this.Achieved = true;
	}

	public int CompareTo(object obj)
	{
		return this.CompareTo((VictoryCondition)obj);
	}

	/// <summary>
	/// Both conditions must share a definition name. The comparison is ascending, so higher
	/// progress or score sorts later. Any indicator other than Progress or Score throws
	/// NotImplementedException.
	/// </summary>
	private int CompareTo(VictoryCondition other)
	{
		Game.Assert(this.Definition.Name == other.Definition.Name);

		switch (this.Definition.Indicator)
		{
			case VictoryConditionDefinition.RankIndicator.Progress:
				return this.Progress.CompareTo(other.Progress);
			case VictoryConditionDefinition.RankIndicator.Score:
				return this.Score.CompareTo(other.Score);
			default:
				throw new NotImplementedException();
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	/// <summary>
	/// Rank is stored under the element name Position. The definition name is read last, so
	/// Definition and Initialize only work once this method has finished.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.AllianceGUID = serializer.SerializeElement("AllianceGUID", this.AllianceGUID);
		this.SoloEvaluator = serializer.SerializeElement("SoloEvaluator", this.SoloEvaluator);
		this.AllianceEvaluator = serializer.SerializeElement("AllianceEvaluator", this.AllianceEvaluator);
		this.Achieved = serializer.SerializeElement("Achieved", this.Achieved);
		this.Rank = serializer.SerializeElement("Position", this.Rank);
		this.UpdateTurn = serializer.SerializeElement("UpdateTurn", this.UpdateTurn);
        this.VictoryConditionDefinitionName = serializer.SerializeElement("Name", this.VictoryConditionDefinitionName);
	}
}
