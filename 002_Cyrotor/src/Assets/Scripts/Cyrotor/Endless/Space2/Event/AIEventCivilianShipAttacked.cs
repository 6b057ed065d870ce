/*
 * AI event naming the attacking and defending empires of a civilian ship attack; it calls the
 * parameterless base constructor, so neither empire is passed as a base parameter.
 */
namespace Assets.Scripts.Cyrotor.Endless.Space2.Event
{
    public class AIEventCivilianShipAttacked : AIEvent
    {
        public AIEventCivilianShipAttacked(Empire attackerEmpire, Empire defenderEmpire)
        {
            AttackerEmpire = attackerEmpire;
            DefenderEmpire = defenderEmpire;
        }

        public Empire AttackerEmpire { get; private set; }

        public Empire DefenderEmpire { get; private set; }
    }
}
