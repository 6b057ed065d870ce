/*
 * Sets up a pirate diplomatic action that marks another major empire's colonized star system for a
 * pirate attack lasting several turns, and prices cancelling that mark with a formula. A target
 * context is built from a StarSystemNode or a GUID. The CheckInitiator and CheckContext overrides
 * decide whether the action is allowed, and BuildEntityAction creates an
 * AttackSystemPirateDiplomaticAction that keeps this definition. The cancel-cost formula is
 * tokenized once, on first read, then evaluated per call in the interpreterContext with per-action
 * variables. The LeechedResources entries are validated after XML loading in PostDeserialization.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor.Xna.Simulation;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
[System.Xml.Serialization.XmlRootAttribute("AttackSystemPirateDiplomaticAction")]
[System.Xml.Serialization.XmlTypeAttribute("AttackSystemPirateDiplomaticAction")]
public partial class AttackSystemPirateDiplomaticActionDefinition : PirateDiplomaticActionDefinition
{
	#region Constructors
	public AttackSystemPirateDiplomaticActionDefinition() : base()
	{
	}
	#endregion
	#region Attributes
	/// <summary>
	/// Cache of the tokenized cancel-cost formula. It stays null until CancelCostTokens is read
	/// with a non-empty formula. It also stays null after a failed tokenization, so parsing is
	/// tried again on the next read.
	/// </summary>
	private object[] cancelCostTokens;
	#endregion
	#region Properties
	/// <summary>
	/// The action runs across turns; its length comes from GetDuration.
	/// </summary>
	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}
	/// <summary>
	/// A target context is required, which BuildEntityActionContext produces.
	/// </summary>
	public override bool IsContextNeeded
	{
		get
		{
			return true;
		}
	}
	/// <summary>
	/// Base length in turns before GetDuration scales it by game speed.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
	public int Duration { get; set; }
	/// <summary>
	/// One XML LeechedResource element per entry; each is checked in PostDeserialization.
	/// </summary>
	[System.Xml.Serialization.XmlElement("LeechedResource")]
	public AttackSystemPirateDiplomaticActionDefinition.LeechedResource[] LeechedResources { get; set; }
	/// <summary>
	/// Formula text evaluated by GetCancelCost. It can use the variables MarkRemainingTurns,
	/// PirateEmpire, EmpireWhoPlacedMark and TargetEmpire.
	/// </summary>
	[System.Xml.Serialization.XmlElement]
	public string CancelCostFormula { get; set; }
	[System.Xml.Serialization.XmlIgnore]
	public object[] CancelCostTokens
	{
		get
		{
			// Tokenizes only when a formula exists and nothing is cached yet. An empty formula
			// returns null, which GetCancelCost treats as a zero cost.
			if (!string.IsNullOrEmpty(this.CancelCostFormula) && this.cancelCostTokens == null)
			{
				try
				{
					this.cancelCostTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(this.CancelCostFormula);
				}
				catch (Exception ex)
				{
					// A tokenization error is logged rather than thrown, so callers see null and
					// the cost falls back to zero.
					Data.LogException(ex);
				}
			}
			return this.cancelCostTokens;
		}
	}
	#endregion
	#region Methods
	/// <summary>
	/// Scales Duration by the empire's GameSpeedMultiplier and rounds up. For example, Duration 5
	/// at multiplier 1.5 gives 7.5, which becomes 8. A result of 0 or less makes CheckInitiator
	/// reject the action.
	/// </summary>
	public int GetDuration(Empire empire)
	{
		float gameSpeedMultiplier = empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		return (int)Math.Ceiling((double)(this.Duration * gameSpeedMultiplier));
	}
	/// <summary>
	/// Returns the cost of cancelling the mark. It is 0 when the action has no target colony, when
	/// no formula tokens exist, or when evaluation throws; in the last case the error is logged
	/// with the action's type and Id.
	/// </summary>
	public float GetCancelCost(AttackSystemPirateDiplomaticAction action)
	{
		float result = 0f;
		ColonizedStarSystem targetColony = action.GetTargetColony();
		if (targetColony == null)
		{
			return result;
		}
		try
		{
			if (this.CancelCostTokens == null)
			{
				return result;
			}
			// The interpreter context is shared by every call on this definition, so registration,
			// execution and clearing must happen together under its lock.
			lock (this.interpreterContext)
			{
				try
				{
					// These four registrations are the only variables the cancel-cost formula can
					// read for this action.
					this.interpreterContext.Register("MarkRemainingTurns", action.RemainingTurns);
					this.interpreterContext.Register("PirateEmpire", action.PirateEmpire.SimulationObject);
					this.interpreterContext.Register("EmpireWhoPlacedMark", action.Empire.SimulationObject);
					this.interpreterContext.Register("TargetEmpire", targetColony.Empire.SimulationObject);
					// The cast unboxes the interpreter's result. Anything other than a boxed float
					// throws here, and the outer catch then leaves the cost at 0.
					result = (float)Cyrotor.Unity.Framework.Interpreter.Execute(this.CancelCostTokens, this.interpreterContext);
				}
				finally
				{
					// Reached after evaluation or on an error, so the registered variables do not
					// carry over to the next use of the shared context.
					this.interpreterContext.Clear();
				}
			}
		}
		catch (Exception e)
		{
			// result is still 0 at this point, so a failed evaluation reports a free cancellation.
			Game.LogError("An exception was raised when calculating the cancel cost of {0} #{1}", new object[]
			{
				action.GetType(),
				action.Id
			});
			Game.LogException(e);
		}
		return result;
	}
	/// <summary>
	/// The first parameter may be a StarSystemNode, used directly, or a ulong GUID looked up in the
	/// entity repository. Empty parameters, any other type, or an unknown GUID log a warning and
	/// return null.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters.Length > 0)
		{
			if (parameters[0] is StarSystemNode)
			{
				return new EntityActionContext_StarSystemNode((StarSystemNode)parameters[0]);
			}
			if (parameters[0] is ulong)
			{
				// The raw ulong is converted to a GameEntityGUID so the repository lookup can use
				// it.
				GameEntityGUID guid = (GameEntityGUID)((ulong)parameters[0]);
				IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
				Game.AssertNotNull(gameEntityRepositoryService);
				StarSystemNode node;
				if (gameEntityRepositoryService.TryGetValue<StarSystemNode>(guid, out node))
				{
					return new EntityActionContext_StarSystemNode(node);
				}
			}
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.", new object[0]);
		return null;
	}
	/// <summary>
	/// After the base checks, the target is rejected in this order: already marked, not visible to
	/// the initiator, not a colony, owned by the initiator, owner not exactly a MajorEmpire, owner
	/// protected from pirate marks, or no fleet or spawn point to attack with. Each rejection adds
	/// a failure flag except the visibility one.
	/// </summary>
	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		Empire empire = initiator.GetEmpire();
		Game.AssertNotNull(empire);
		EntityActionContext_StarSystemNode entityActionContext_StarSystemNode = context as EntityActionContext_StarSystemNode;
		if (entityActionContext_StarSystemNode == null)
		{
			// A context of the wrong type throws instead of returning false. Callers must pass the
			// kind BuildEntityActionContext creates.
			throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_StarSystemNode (type = {0})", new object[]
			{
				context.GetType()
			});
		}
		StarSystemNode starSystemNode = entityActionContext_StarSystemNode.StarSystemNode;
		Game.AssertNotNull(starSystemNode);
		if (starSystemNode.ActivePirateMark != null)
		{
			FailureInfo.Add(FailureFlags.TargetAlreadyMarked, failureInfos);
			return false;
		}
		// Fails with no failure flag, so the caller gets no reason for this rejection.
		if (starSystemNode.Visibility[empire] < EntityVisibility.Layer.Visible)
		{
			return false;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		if (!colonizedStarSystemRepositoryService.TryGetColony(entityActionContext_StarSystemNode.StarSystemNode.NodePosition, out colonizedStarSystem))
		{
			// only colonzed star system can be marked
			FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
			return false;
		}
		if (colonizedStarSystem.Empire == empire)
		{
			// don't attack our own colonies
			FailureInfo.Add(FailureFlags.CannotAttackOwnSystem, failureInfos);
			return false;
		}
		Empire targetOwner = colonizedStarSystem.Empire;
		// The exact type is compared, so an owner whose type derives from MajorEmpire is rejected
		// too.
		if (targetOwner.GetType() != typeof(MajorEmpire))
		{
			// only major empires colonies can be marked
			FailureInfo.Add(FailureFlags.CanOnlyMarkOtherMajorEmpireStarSystem, failureInfos);
			return false;
		}
		IPiratesManagementService piratesManagementService = Cyrotor.Unity.Framework.Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManagementService);
		PirateEmpire pirateEmpire = piratesManagementService.PirateEmpire;
		Game.AssertNotNull(pirateEmpire);
		// The target owner holding the PirateMarksProtection ability toward the pirate empire
		// blocks the mark.
		if (DepartmentOfForeignAffairs.HasDiplomaticAbility(targetOwner, pirateEmpire, DiplomaticAbilityDefinition.Names.PirateMarksProtection))
		{
			FailureInfo.Add(FailureFlags.TargetIsAlliedToPirates, failureInfos);
			return false;
		}
		bool canAttack = false;
		// One available fleet is enough, so the loop stops at the first one.
		foreach (Fleet _ in piratesManagementService.GetFleetsForAttack(targetOwner, starSystemNode))
		{
			canAttack = true;
			break;
		}
		if (!canAttack)
		{
			// With no existing fleet, a spawn point for a new attack fleet also lets the attack go
			// ahead.
			canAttack = (piratesManagementService.GetAttackFleetSpawnPoint(targetOwner, starSystemNode) != null);
		}
		if (!canAttack)
		{
			FailureInfo.Add(FailureFlags.NoPirateFleetsAvailableForTarget, failureInfos);
			return false;
		}
		return true;
	}
	/// <summary>
	/// Beyond the base checks, fails only when the scaled duration is 0 or less, for example with
	/// Duration 0. The pirate service and empire are asserted but not used otherwise.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfo = null)
	{
		if (!base.CheckInitiator(initiator, failureInfo))
		{
			return false;
		}
		Empire empire = initiator.GetEmpire();
		Game.AssertNotNull(empire);
		int duration = this.GetDuration(empire);
		if (duration <= 0)
		{
			return false;
		}
		IPiratesManagementService piratesManagementService = Cyrotor.Unity.Framework.Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManagementService);
		PirateEmpire pirateEmpire = piratesManagementService.PirateEmpire;
		Game.AssertNotNull(pirateEmpire);
		return true;
	}
	/// <summary>
	/// Needs an Empire initiator and a star system node context; anything else logs a warning and
	/// returns null.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is Empire))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire", new object[0]);
			return null;
		}
		if (!(context is EntityActionContext_StarSystemNode))
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_StarSystemNode", new object[0]);
			return null;
		}
		return new AttackSystemPirateDiplomaticAction(entityActionID, this, initiator as Empire, (EntityActionContext_StarSystemNode)context);
	}
	/// <summary>
	/// Runs the base post-load step, then validates each leeched resource, passing this definition
	/// for the error messages. A null array is skipped.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.LeechedResources != null)
		{
			for (int i = 0; i < this.LeechedResources.Length; i++)
			{
				this.LeechedResources[i].PostDeserialization(this);
			}
		}
	}
	#endregion
	/// <summary>
	/// An XML entry naming a resource and a property, with a Modifier that defaults to 1 and must
	/// not be negative.
	/// </summary>
	public class LeechedResource
	{
		#region Constructors
		public LeechedResource()
		{
			this.Modifier = 1f;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Held as a StaticString; XmlSerializableResourceName converts to and from string for the
		/// ResourceName XML attribute.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Cyrotor.StaticString ResourceName { get; private set; }
		[System.Xml.Serialization.XmlAttribute("ResourceName")]
		public string XmlSerializableResourceName
		{
			get
			{
				return this.ResourceName;
			}
			set
			{
				this.ResourceName = value;
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public Cyrotor.StaticString PropertyName { get; private set; }
		[System.Xml.Serialization.XmlAttribute("PropertyName")]
		public string XmlSerializablePropertyName
		{
			get
			{
				return this.PropertyName;
			}
			set
			{
				this.PropertyName = value;
			}
		}
		/// <summary>
		/// The DefaultValue matches the constructor's 1, so the serializer leaves out a Modifier of
		/// 1 when writing.
		/// </summary>
		[System.ComponentModel.DefaultValue(1f)]
		[System.Xml.Serialization.XmlAttribute("Modifier")]
		public float Modifier { get; set; }
		#endregion
		#region Methods
		/// <summary>
		/// Only logs errors, once per bad field, and invalid entries remain in use.
		/// </summary>
		public void PostDeserialization(AttackSystemPirateDiplomaticActionDefinition parent)
		{
			if (Cyrotor.StaticString.IsNullOrEmpty(this.ResourceName))
			{
				Data.LogError("{0} {1} has a LeechedResource with an invalid ResourceName", new object[]
				{
					parent.GetType(),
					parent.Name
				});
			}
			if (Cyrotor.StaticString.IsNullOrEmpty(this.PropertyName))
			{
				Data.LogError("{0} {1} has a LeechedResource with an invalid PropertyName", new object[]
				{
					parent.GetType(),
					parent.Name
				});
			}
			if (this.Modifier < 0f)
			{
				Data.LogError("{0} {1} has a LeechedResource with an invalid Modifier", new object[]
				{
					parent.GetType(),
					parent.Name
				});
			}
		}
		#endregion
	}
}
