/*
 * Holds a player's ID and current Empire and raises EmpireChange each time a different empire is
 * assigned.
 */
namespace Cyrotor.Unity.Game
{
    using System;

    public class PlayerController
    {
        private Empire empire;

        public event EventHandler<PlayerControllerEmpireChangeEventArgs> EmpireChange;

        public Empire Empire
        {
            get
            {
                return this.empire;
            }
            set
            {
                // Assigning an equal empire again raises nothing; setting null after an empire
                // does, with null in the event arguments.
                if (value != this.empire)
                {
                    this.empire = value;
                    this.OnEmpireChange(new PlayerControllerEmpireChangeEventArgs(this.empire));
                }
            }
        }

        public StaticString PlayerID { get; set; }

        protected virtual void OnEmpireChange(PlayerControllerEmpireChangeEventArgs e)
        {
            // The event field is null when nothing subscribes; handlers run synchronously inside
            // the setter.
            if (this.EmpireChange != null)
            {
                this.EmpireChange(this, e);
            }
        }
    }
}
