/*
 * Counts fleet interceptions reported by EventFleetHasInterceptedAnEnemy and succeeds once
 * InputCount of them have passed every configured filter. Each event is tested in this order: the
 * node filter, then the interceptor filters (fleet, fleet GUID, ship), which must all hold for one
 * fleet among the interceptors, then the victim filters (fleet, GUID, ship) against the single
 * victim fleet. An event that fails a filter yields Running and is not counted. An input that
 * cannot be read yields Failure. Once the count is reached, the optional outputs receive the node,
 * the interceptor collection and the victim's GUID.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
namespace Cyrotor.Unity.Quests
{
	public class QuestExecutionTreeDecorator_Intercept : QuestExecutionTreeDecorator_EmpireEvent<EventFleetHasInterceptedAnEnemy>
	{
		public QuestExecutionTreeDecorator_Intercept()
		{
			// The default of 1 matches the DefaultValue attribute, so the first matching
			// interception completes the node unless the quest data asks for more.
			this.InputCount = 1;
		}
		[DefaultValue(1), XmlElement(Type = typeof(int), ElementName = "Input_Count")]
		public int InputCount { get; set; }
		[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Node")]
		public QuestInputArgument InputNode { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_InterceptorFleetGUID")]
		public QuestInputArgument InputInterceptorGUID { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_InterceptorFleet")]
		public QuestInputArgument InputInterceptor { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_InterceptorShip")]
		public QuestInputArgument InputInterceptorShip { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_VictimFleetGUID")]
		public QuestInputArgument InputVictimGUID { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_VictimFleet")]
		public QuestInputArgument InputVictim { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_VictimShip")]
		public QuestInputArgument InputVictimShip { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
		public QuestOutputArgument OutputNode { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Interceptors")]
		public QuestOutputArgument OutputInterceptors { get; set; }
		[DefaultValue(null), XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_VictimGUID")]
		public QuestOutputArgument OutputVictimGUID { get; set; }
		public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			this.InputNode = serializer.SerializeElement<QuestInputArgument>("InputNode", this.InputNode);
			this.InputInterceptor = serializer.SerializeElement<QuestInputArgument>("InputInterceptor", this.InputInterceptor);
			this.InputInterceptorGUID = serializer.SerializeElement<QuestInputArgument>("InputInterceptorGUID", this.InputInterceptorGUID);
			this.InputInterceptorShip = serializer.SerializeElement<QuestInputArgument>("InputInterceptorShip", this.InputInterceptorShip);
			this.InputVictim = serializer.SerializeElement<QuestInputArgument>("InputVictim", this.InputVictim);
			this.InputVictimGUID = serializer.SerializeElement<QuestInputArgument>("InputVictimGUID", this.InputVictimGUID);
			this.InputVictimShip = serializer.SerializeElement<QuestInputArgument>("InputVictimShip", this.InputVictimShip);
			this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
			this.OutputInterceptors = serializer.SerializeElement<QuestOutputArgument>("OutputInterceptors", this.OutputInterceptors);
			this.OutputVictimGUID = serializer.SerializeElement<QuestOutputArgument>("OutputVictimGUID", this.OutputVictimGUID);
			// The running count is saved with the arguments under "InterceptedFleets", so
			// interceptions matched before a save still count after loading.
			this.interceptedFleetsCount = serializer.SerializeElement<int>("InterceptedFleets", this.interceptedFleetsCount);
		}
		/// <summary>
		/// Every argument here is optional. Each one that is configured is replaced by an argument
		/// bound to the quest variable of the same name, and any binding that is not valid makes
		/// Initialize fail. Arguments left null simply switch their filter off, so with none
		/// configured every interception matches.
		/// </summary>
		public override bool Initialize(IQuestInitializationContext context)
		{
			if (!base.Initialize(context))
			{
				return false;
			}
			if (this.InputInterceptor != null)
			{
				this.InputInterceptor = new QuestInputArgument(this.InputInterceptor.VarName, context.RetrieveQuestVariableByName(this.InputInterceptor.VarName));
				if (!this.InputInterceptor.IsValid)
				{
					return false;
				}
			}
			if (this.InputInterceptorGUID != null)
			{
				this.InputInterceptorGUID = new QuestInputArgument(this.InputInterceptorGUID.VarName, context.RetrieveQuestVariableByName(this.InputInterceptorGUID.VarName));
				if (!this.InputInterceptorGUID.IsValid)
				{
					return false;
				}
			}
			if (this.InputInterceptorShip != null)
			{
				this.InputInterceptorShip = new QuestInputArgument(this.InputInterceptorShip.VarName, context.RetrieveQuestVariableByName(this.InputInterceptorShip.VarName));
				if (!this.InputInterceptorShip.IsValid)
				{
					return false;
				}
			}
			if (this.InputVictim != null)
			{
				this.InputVictim = new QuestInputArgument(this.InputVictim.VarName, context.RetrieveQuestVariableByName(this.InputVictim.VarName));
				if (!this.InputVictim.IsValid)
				{
					return false;
				}
			}
			if (this.InputVictimGUID != null)
			{
				this.InputVictimGUID = new QuestInputArgument(this.InputVictimGUID.VarName, context.RetrieveQuestVariableByName(this.InputVictimGUID.VarName));
				if (!this.InputVictimGUID.IsValid)
				{
					return false;
				}
			}
			if (this.InputVictimShip != null)
			{
				this.InputVictimShip = new QuestInputArgument(this.InputVictimShip.VarName, context.RetrieveQuestVariableByName(this.InputVictimShip.VarName));
				if (!this.InputVictimShip.IsValid)
				{
					return false;
				}
			}
			if (this.InputNode != null)
			{
				this.InputNode = new QuestOutputArgument(this.InputNode.VarName, context.RetrieveQuestVariableByName(this.InputNode.VarName));
				if (!this.InputNode.IsValid)
				{
					return false;
				}
			}
			if (this.OutputNode != null)
			{
				this.OutputNode = new QuestOutputArgument(this.OutputNode.VarName, context.RetrieveQuestVariableByName(this.OutputNode.VarName));
				if (!this.OutputNode.IsValid)
				{
					return false;
				}
			}
			if (this.OutputInterceptors != null)
			{
				this.OutputInterceptors = new QuestOutputArgument(this.OutputInterceptors.VarName, context.RetrieveQuestVariableByName(this.OutputInterceptors.VarName));
				if (!this.OutputInterceptors.IsValid)
				{
					return false;
				}
			}
			if (this.OutputVictimGUID != null)
			{
				this.OutputVictimGUID = new QuestOutputArgument(this.OutputVictimGUID.VarName, context.RetrieveQuestVariableByName(this.OutputVictimGUID.VarName));
				if (!this.OutputVictimGUID.IsValid)
				{
					return false;
				}
			}
			return true;
		}
		protected override QuestExecutionState Execute(IQuestExecutionContext context, EventFleetHasInterceptedAnEnemy e)
		{
			if (this.InputNode != null)
			{
				GameNode gameNode;
				// A configured node that cannot be read as a GameNode is a configuration error and
				// ends the node with Failure. A readable node that differs from the event's node
				// only means this event is ignored.
				if (!this.InputNode.TryGetValue<GameNode>(out gameNode))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input node !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Failure;
				}
				if (e.GameNode != gameNode)
				{
					return QuestExecutionState.Running;
				}
			}
			Fleet fleet = null;
			if (this.InputInterceptor != null && !this.InputInterceptor.TryGetValue<Fleet>(out fleet))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input fleet !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			// Zero serves as the "no GUID filter" value, so a quest variable holding a GUID of 0
			// behaves as if InputInterceptorGUID were not set.
			ulong interceptorGUID = 0uL;
			if (this.InputInterceptorGUID != null && !this.InputInterceptorGUID.TryGetValue<ulong>(out interceptorGUID))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input fleet GUID !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			Ship ship = null;
			if (this.InputInterceptorShip != null && !this.InputInterceptorShip.TryGetValue<Ship>(out ship))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input ship !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			// The loop runs only when at least one interceptor filter is active, and all active
			// filters must hold for the same fleet. Example: with fleet A and ship S configured,
			// the event matches only if e.Fleets contains A and A's Ships contain S. If A is
			// present but S sits in another intercepting fleet B, the result is Running.
			if (ship != null || fleet != null || interceptorGUID != 0uL)
			{
				bool interceptorMatched = false;
				foreach (Fleet interceptor in e.Fleets)
				{
					if (fleet == null || interceptor == fleet)
					{
						if (interceptorGUID == 0uL || interceptor.GUID == interceptorGUID)
						{
							if (ship == null || interceptor.Ships.Contains(ship))
							{
								interceptorMatched = true;
								break;
							}
						}
					}
				}
				if (!interceptorMatched)
				{
					return QuestExecutionState.Running;
				}
			}
			// The victim filters apply to e.Fleet, the one intercepted fleet. Each filter returns
			// Running on a mismatch, so every configured victim condition must hold.
			Fleet victim = null;
			if (this.InputVictim != null)
			{
				if (!this.InputVictim.TryGetValue<Fleet>(out victim))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input victim !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Failure;
				}
				if (e.Fleet != victim)
				{
					return QuestExecutionState.Running;
				}
			}
			ulong victimGUID = 0uL;
			if (this.InputVictimGUID != null)
			{
				if (!this.InputVictimGUID.TryGetValue<ulong>(out victimGUID))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input fleet GUID !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Failure;
				}
				// Unlike the interceptor GUID, a configured victim GUID of 0 is still compared, so
				// it matches only a victim whose GUID is 0.
				if (e.Fleet.GUID != victimGUID)
				{
					return QuestExecutionState.Running;
				}
			}
			Ship victimShip = null;
			if (this.InputVictimShip != null)
			{
				if (!this.InputVictimShip.TryGetValue<Ship>(out victimShip))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input ship !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Failure;
				}
				if (!e.Fleet.Ships.Contains(victimShip))
				{
					return QuestExecutionState.Running;
				}
			}
			// The counter grows only after every filter has passed. Example: with InputCount 3,
			// the first two matching interceptions return Running with the count at 1 and 2, and
			// the third returns Success.
			this.interceptedFleetsCount++;
			if (this.interceptedFleetsCount >= this.InputCount)
			{
				// Each output is written only if it was configured and bound to a valid variable,
				// so leaving an output unset never blocks Success.
				if (this.OutputNode != null && this.OutputNode.IsValid)
				{
					this.OutputNode.OutputVariable.Object = e.GameNode;
				}
				if (this.OutputInterceptors != null && this.OutputInterceptors.IsValid)
				{
					// The variable receives e.Fleets as a collection of every intercepting fleet,
					// not only the fleet that matched the filters.
					this.OutputInterceptors.OutputVariable.Object = e.Fleets;
				}
				if (this.OutputVictimGUID != null && this.OutputVictimGUID.IsValid)
				{
					this.OutputVictimGUID.OutputVariable.Object = e.Fleet.GUID;
				}
				return QuestExecutionState.Success;
			}
			return QuestExecutionState.Running;
		}
		/// <summary>
		/// This is the number of matching interceptions so far. It is persisted in
		/// SerializeElements and compared with InputCount in Execute.
		/// </summary>
		private int interceptedFleetsCount;
	}
}
