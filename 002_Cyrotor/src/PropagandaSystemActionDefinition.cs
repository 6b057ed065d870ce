/*
 * Defines the propaganda action that a colonized star system runs over time against a construction
 * in its queue. The politics definition is referenced by name in XML and resolved lazily. The
 * political score formula is tokenized once in PostDeserialization and exposed as
 * PoliticsScoreGainFormulaTokens. BuildEntityActionContext turns a Construction, or the GUID of
 * one, into a queue context. BuildEntityAction needs both that context and a ColonizedStarSystem
 * initiator, and CheckInitiator admits only colonies and outposts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using Cyrotor.Xna.Simulation;

[XmlRoot("PropagandaSystemAction")]
[XmlType("PropagandaSystemAction")]
public class PropagandaSystemActionDefinition : StarSystemActionDefinition
{
	/// <summary>
	/// Backing cache for PoliticsDefinition, passed by reference to the XML reference resolver.
	/// </summary>
	private PoliticsDefinition politicsDefinition;

	public PropagandaSystemActionDefinition()
	{
	}

	public object[] PoliticsScoreGainFormulaTokens
	{
		get;
		set;
	}

	public override bool IsContextNeeded
	{
		get
		{
			return true;
		}
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return false;
		}
	}

	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}

	[XmlElement("PoliticsDefinition")]
	[DefaultValue(null)]
	public XmlNamedReference XmlSerializablePoliticsDefinition
	{
		get;
		set;
	}

	public PoliticsDefinition PoliticsDefinition
	{
		get
		{
			if (this.XmlSerializablePoliticsDefinition == null)
			{
				return null;
			}
			// The field is passed by ref so the resolved instance can be stored in it for later
			// reads.
			return XmlNamedReference.GetInstanceFromXmlReference<PoliticsDefinition>(this.XmlSerializablePoliticsDefinition, ref this.politicsDefinition);
		}
	}

	[XmlElement("PoliticalScoreGainFormula")]
	[DefaultValue(null)]
	public string PoliticalScoreGainFormula
	{
		get;
		set;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem", new object[0]);
			return null;
		}
		if (!(context is EntityActionContext_ConstructionInQueue))
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_ConstructionInQueue", new object[0]);
			return null;
		}
		return new PropagandaSystemAction(entityActionID, this, initiator as ColonizedStarSystem, context as EntityActionContext_ConstructionInQueue);
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// Accepts a Construction directly, or a ulong GUID that must resolve in the entity
		// repository to a Construction. Any other first parameter, or an empty array, falls
		// through to the warning and returns null.
		if (parameters.Length > 0)
		{
			if (parameters[0] is Construction)
			{
				return new EntityActionContext_ConstructionInQueue(parameters[0] as Construction);
			}
			if (parameters[0] is ulong)
			{
				GameEntityGUID gameEntityGUID = (GameEntityGUID)((ulong)parameters[0]);
				IGameEntity gameEntity;
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
				{
					Construction construction = gameEntity as Construction;
					if (construction != null)
					{
						return new EntityActionContext_ConstructionInQueue(construction);
					}
				}
			}
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.", new object[0]);
		return null;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Tokenizing here means a malformed formula is reported once at load time. The tokens are
		// then left unset rather than holding a partial result.
		if (!string.IsNullOrEmpty(this.PoliticalScoreGainFormula))
		{
			try
			{
				string formula = this.PoliticalScoreGainFormula;
				this.PoliticsScoreGainFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
			}
			catch (Exception ex)
			{
				Diagnostics.LogError("An exception has been raised while parsing the PropagandaSystemAction formula : {0}", new object[]
				{
					ex.ToString()
				});
			}
		}
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
		Game.AssertNotNull(colonizedStarSystem);
		// Colony and Outpost pass, while Lost fails with a flag. None, or any value outside the
		// enum cases, is treated as an invalid argument and throws.
		switch (colonizedStarSystem.State)
		{
		case StarSystemState.Colony:
		case StarSystemState.Outpost:
			return true;
		case StarSystemState.Lost:
			FailureInfo.Add(FailureFlags.StarSystemStateIsntOutpost, failureInfos);
			return false;
		case StarSystemState.None:
			throw new ArgumentException();
		default:
			throw new ArgumentOutOfRangeException();
		}
	}
}
