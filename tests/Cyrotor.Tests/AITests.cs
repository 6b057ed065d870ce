using Cyrotor.AI.Common.IO.Messages;
using Xunit;

namespace Cyrotor.Tests
{
	// The game's AI over the AI module: its players take the turn the game begins and end it
	// when the game asks, which the server's turn waits for.
	public class AITests
	{
		[Fact]
		public void TheAIPlayersEndTheTurnTheGameAsksThemToFinish()
		{
			Cyrotor.Unity.AI.AI ai = new Cyrotor.Unity.AI.AI("AI0");
			ai.Load(new[] { typeof(Cyrotor.AI.EndTurnModule).Assembly.Location }, null, new global::Game());
			try
			{
				Assert.Equal(global::AIState.WaitingForBeginTurn, ai.CurrentState);
				ai.PostToENFERModule(new ChangePlayerStateMessage(1, false));
				Assert.Equal(Cyrotor.AI.Common.AIPlayerExecutionMode.Main, ai.GetAIPlayerExecutionMode(1));

				// The server locks the AI's state while it processes the turn, and unlocks it in the new one.
				ai.LockCurrentState();
				ai.UnlockCurrentState();
				Assert.Equal(global::AIState.Running, ai.CurrentState);

				ai.AskToFinishTheTurn();
				Assert.Equal(global::AIState.WaitingForEndTurn, ai.CurrentState);
			}
			finally
			{
				ai.Release();
			}
		}

		// An agent's parameter is read and written as the data files hold it, whatever the machine's culture.
		[Fact]
		public void AnAgentParameterKeepsItsNumberUnderACommaDecimalCulture()
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Cyrotor.Unity.AI.Amas.AgentDefinition.Parameter parameter = new Cyrotor.Unity.AI.Amas.AgentDefinition.Parameter { XmlSerializableValue = "0.5" };
				Assert.Equal(0.5f, parameter.Value);
				Assert.Equal("0.5", parameter.XmlSerializableValue);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
