/*
 * Quest decorator driven by end-of-turn events that succeeds after a number of turns have passed
 * or once a given turn number is reached. Initialize binds the optional Duration and EndTurn
 * arguments to quest variables. elapsedTurns is private state: Execute counts it, the node's
 * elements save it, and Reset clears it. Either condition alone is enough to succeed, and with
 * neither set the node stays running.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;

	public class QuestExecutionTreeDecorator_Wait : QuestExecutionTreeDecorator_EndTurn
	{
		/// <summary>
		/// End-turn events seen since the last Reset; only incremented while InputDuration is set.
		/// </summary>
		private int elapsedTurns;

		public QuestExecutionTreeDecorator_Wait()
		{
		}

		public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			InputDuration = serializer.SerializeElement<QuestInputArgument>("Duration", InputDuration);
			InputEndTurnNumber = serializer.SerializeElement<QuestInputArgument>("EndTurn", InputEndTurnNumber);
			// Saving the counter lets a loaded game resume the wait instead of starting it over.
			this.elapsedTurns = serializer.SerializeElement<int>("ElapsedTurns", this.elapsedTurns);
		}

		[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_WaitDuration")]
		[DefaultValue(null)]
		public QuestInputArgument InputDuration { get; set; }

		[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_EndTurn")]
		[DefaultValue(null)]
		public QuestInputArgument InputEndTurnNumber { get; set; }

		#region Quest Methods

		public override bool Initialize(IQuestInitializationContext context)
		{
			if (!base.Initialize(context))
			{
				return false;
			}

			if (InputDuration != null)
			{
				InputDuration = new QuestInputArgument(InputDuration.VarName, context.RetrieveQuestVariableByName(InputDuration.VarName));
				if (!InputDuration.IsValid)
				{
					return false;
				}
			}

			if (InputEndTurnNumber != null)
			{
				InputEndTurnNumber = new QuestInputArgument(InputEndTurnNumber.VarName, context.RetrieveQuestVariableByName(InputEndTurnNumber.VarName));
				if (!InputEndTurnNumber.IsValid)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Calls the base first, then restarts the turn count so a reused node waits the full
		/// duration again.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			this.elapsedTurns = 0;
		}

		protected override QuestExecutionState Execute(IQuestExecutionContext context, EventEndTurn e)
		{
			if (InputDuration != null)
			{
				// Counted before the comparison, so the first end turn counts as 1: a duration of
				// 3 succeeds on the third end-turn event.
				this.elapsedTurns++;

				int waitDuration = 0;
				// A failed read is logged; the comparison below still runs with whatever value the
				// out parameter received.
				if (!InputDuration.TryGetValue<int>(out waitDuration))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input duration !", new object[]
					{
						context.QuestDefinition.Name,
						GetType().ToString()
					});
				}

				// Duration is checked before EndTurn, so a met duration succeeds even when the end
				// turn has not yet been reached.
				if (this.elapsedTurns >= waitDuration)
				{
					return QuestExecutionState.Success;
				}
			}

			if (InputEndTurnNumber != null)
			{
				int endTurn = 0;
				if (!InputEndTurnNumber.TryGetValue<int>(out endTurn))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input end turn number !", new object[]
					{
						context.QuestDefinition.Name,
						GetType().ToString()
					});
				}

				// Absolute turn number: with EndTurn 10, the event for turn 10 or any later turn
				// succeeds.
				if (e.Turn >= endTurn)
				{
					return QuestExecutionState.Success;
				}
			}

			return QuestExecutionState.Running;
		}

		#endregion
	}
