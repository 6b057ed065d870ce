/*
 * Decorator that succeeds at most once per turn on turn-begin events and can skip the turn the
 * quest was initialized in. Both turn markers are serialized, so this behaviour carries over a
 * save and reload.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeDecorator_BeginTurn : QuestExecutionTreeDecorator<EventBeginTurn>
{
	public QuestExecutionTreeDecorator_BeginTurn()
	{
		AllowOnQuestStart = false;
		// -1 marks both turns as not yet recorded.
		LastExecutionTurn = -1;
		InitializationTurn = -1;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		AllowOnQuestStart = serializer.SerializeAttribute<bool>("AllowOnQuestStart", AllowOnQuestStart);
		LastExecutionTurn = serializer.SerializeAttribute<int>("LastExecutionTurn", LastExecutionTurn);
		InitializationTurn = serializer.SerializeAttribute<int>("InitializationTurn", InitializationTurn);
	}

	[XmlAttribute]
	[DefaultValue(false)]
	public bool AllowOnQuestStart { get; set; }

	private int LastExecutionTurn { get; set; }

	private int InitializationTurn { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// The turn is recorded only once, so a value restored from a save is kept.
		if (InitializationTurn == -1)
		{
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			Game.AssertNotNull(endTurnService);
			InitializationTurn = endTurnService.Turn;
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventBeginTurn e)
	{
		// Example: initialized on turn 5 without AllowOnQuestStart, a turn 5 event gives Running,
		// turn 6 gives Success and records 6, and a repeated turn 6 event gives Running. The turn
		// is recorded before the base class checks conditions, so a condition failure still uses
		// up that turn.
		if (e.Turn == InitializationTurn && !AllowOnQuestStart)
		{
			return QuestExecutionState.Running;
		}
		if (LastExecutionTurn >= e.Turn)
		{
			return QuestExecutionState.Running;
		}
		LastExecutionTurn = e.Turn;
		return QuestExecutionState.Success;
	}
}
