/*
 * Makes a transition fire once enough turns have passed since the relation entered its current
 * state, with the duration scaled by the owner empire's game-speed multiplier.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System.Xml.Serialization;



/// <summary>
/// <see cref="DiplomaticRelationStateTransition"/> dependant on time.
/// </summary>
public class DiplomaticRelationStateTurnsTransition : DiplomaticRelationStateTransition
{
    public DiplomaticRelationStateTurnsTransition()
    {
    }


    [XmlAttribute(AttributeName = "Duration")]
    public int TurnDurationPrerequisite { get; set; }


    /// <summary>
    /// Example: Duration 10 and multiplier 1.5 give RoundToInt(15) = 15 turns. If the state began
    /// on turn 20 and the game is on turn 30, the result is 20 + 15 - 30 = 5. The result goes
    /// negative once the time is past, and Unity rounds exact halves to even, so 2.5 becomes 2.
    /// </summary>
    public int GetRemainingTurns(DiplomaticRelation diplomaticRelation)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        float gameSpeedMultiplier = game.Empires[diplomaticRelation.OwnerEmpireIndex].GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        int gameSpeedDependentTurnDurationPrerequisite = Mathf.RoundToInt(this.TurnDurationPrerequisite * gameSpeedMultiplier);
        return diplomaticRelation.TurnAtTheBeginningOfTheState + gameSpeedDependentTurnDurationPrerequisite - game.Turn;
    }


    /// <summary>
    /// Applicable from the turn the scaled duration runs out and on every later turn.
    /// </summary>
    public override bool IsApplicable(DiplomaticRelation diplomaticRelation)
    {
        return this.GetRemainingTurns(diplomaticRelation) <= 0;
    }
}
