/*
 * Holds the live state of one victory condition evaluation: it asks its Definition for a score, a
 * progress value or a win check against an interpreter context, and caches the first two. Score
 * and Progress are saved as attributes and the alert turn list as an element, while
 * DiscreteProgress and DiscreteObjective are not written by this serialization.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;

public class VictoryConditionEvaluator : ISerializable
{
	private float _score;

	private float _progress;

	public VictoryConditionEvaluatorDefinition Definition { get; set; }

	public int[] LastTurnWhenAlertWasTriggered { get; set; }

	public float Progress
	{
		get
		{
			return this._progress;
		}
		set
		{
			this._progress = value;
		}
	}

	public float Score
	{
		get
		{
			return this._score;
		}
		set
		{
			this._score = value;
		}
	}

	public int DiscreteProgress { get; set; }

	public int DiscreteObjective { get; set; }

	/// <summary>
	/// Definition must be assigned before this call; the new value replaces the cached score.
	/// </summary>
	public void ComputeScore(InterpreterContext interpreterContext)
	{
		this._score = this.Definition.ComputeScore(interpreterContext);
	}

	public void ComputeProgress(InterpreterContext interpreterContext)
	{
		this._progress = this.Definition.ComputeProgress(interpreterContext);
	}

	/// <summary>
	/// Unlike the compute methods, the result is returned without being stored.
	/// </summary>
	public bool Evaluate(InterpreterContext interpreterContext)
	{
		bool result = this.Definition.Evaluate(interpreterContext);
		return result;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Score = serializer.SerializeAttribute<float>("Score", this.Score);
		this.Progress = serializer.SerializeAttribute<float>("Progress", this.Progress);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.LastTurnWhenAlertWasTriggered = serializer.SerializeElement<int>("LastTurnAlertWasTriggered", this.LastTurnWhenAlertWasTriggered);
	}
}
