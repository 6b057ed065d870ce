/*
 * Tracks the pirate AI's state for one fleet: the fleet itself, its power level name, its
 * remaining reinforcement stock, its current behaviour state, and an origin lair and a retrofit
 * lair. Only GUIDs and plain values are saved. The fleet and lair object references are restored
 * by LoadGame, which looks the GUIDs up in the game entity repository, so LoadGame must run after
 * attribute deserialization and after those entities exist. LoadGame and Release keep the origin
 * lair's PirateFleetCount in step: loading adds one for this fleet, and releasing removes it.
 */
namespace AI
{
    using Cyrotor;
    using Cyrotor.Serialization;
    using Cyrotor.Unity.Framework;

    public class PirateFleetData : ISerializable
    {
        private PirateLair retrofitPirateLair;

        private PirateLair originPirateLair;

        /// <summary>
        /// The two lair GUIDs mirror the lair references through the property setters, so the
        /// references can be rebuilt after a load.
        /// </summary>
        private GameEntityGUID retrofitLairGUID;

        private GameEntityGUID originLairGUID;

        /// <summary>
        /// Written by the constructor and the serializer, and the only key LoadGame has for finding
        /// Fleet again.
        /// </summary>
        private GameEntityGUID fleetGUID;

        public PirateFleetData(Fleet fleet, StaticString powerLevelName, float reinforcementsStock)
        {
            this.Fleet = fleet;
            this.fleetGUID = fleet.GUID;
            this.PowerLevelName = powerLevelName;
            this.ReinforcementsStock = reinforcementsStock;
            // A newly created pirate fleet always starts out roaming.
            this.CurrentState = State.Roaming;
        }

        /// <summary>
        /// Leaves every field at its default; SerializeAttributes supplies the saved values and
        /// LoadGame supplies the references.
        /// </summary>
        public PirateFleetData()
        {
        }

        public enum State
        {
            Roaming,

            Retrofitting,

            Attacking
        }

        public Fleet Fleet { get; private set; }

        public PirateLair OriginLair
        {
            get
            {
                return this.originPirateLair;
            }

            set
            {
                this.originPirateLair = value;
                // Clearing the lair stores GameEntityGUID.Zero, so a stale GUID is never saved for
                // a lair that was removed.
                this.originLairGUID = value != null ? value.GUID : GameEntityGUID.Zero;
            }
        }

        public PirateLair RetrofitPirateLair
        {
            get
            {
                return this.retrofitPirateLair;
            }

            set
            {
                this.retrofitPirateLair = value;
                this.retrofitLairGUID = value != null ? value.GUID : GameEntityGUID.Zero;
            }
        }

        public StaticString PowerLevelName { get; set; }

        public State CurrentState { get; set; }

        public float ReinforcementsStock { get; private set; }

        public void LoadGame(Game game)
        {
            var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepositoryService);
            Fleet fleet;
            // A failed lookup is logged but does not stop loading; Fleet still takes whatever
            // value the lookup left in the out variable.
            if (gameEntityRepositoryService.TryGetValue(this.fleetGUID, out fleet) == false)
            {
                Game.LogError("Could not retrieve entity #{0}", new object[] { this.fleetGUID });
            }

            this.Fleet = fleet;

            if (this.retrofitLairGUID.IsValid)
            {
                PirateLair pirateLair;
                if (gameEntityRepositoryService.TryGetValue(this.retrofitLairGUID, out pirateLair) == false)
                {
                    Game.LogError("Could not retrieve entity #{0}", new object[] { this.retrofitLairGUID });
                }

                this.retrofitPirateLair = pirateLair;
            }

            if (this.originLairGUID.IsValid)
            {
                PirateLair pirateLair;
                if (gameEntityRepositoryService.TryGetValue(this.originLairGUID, out pirateLair) == false)
                {
                    // A missing origin lair is logged only as a warning, while a missing fleet or
                    // retrofit lair is logged as an error.
                    Game.LogWarning("Could not retrieve entity #{0}", new object[] { this.originLairGUID });
                }

                this.originPirateLair = pirateLair;
            }

            // PirateLair does not save PirateFleetCount, so each loaded fleet adds itself back to
            // its origin lair's count here.
            if (this.OriginLair != null)
            {
                this.OriginLair.PirateFleetCount++;
            }
        }

        /// <summary>
        /// The origin lair's count is decremented before OriginLair is cleared; the setter then
        /// also resets originLairGUID to Zero.
        /// </summary>
        public void Release()
        {
            this.Fleet = null;
            this.RetrofitPirateLair = null;
            if (this.OriginLair != null)
            {
                this.OriginLair.PirateFleetCount--;
                this.OriginLair = null;
            }
        }

        /// <summary>
        /// Each line assigns the serializer's result back to its field, so the same code handles
        /// both saving and loading.
        /// </summary>
        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.fleetGUID = serializer.SerializeAttribute<GameEntityGUID>("FleetGUID", this.fleetGUID);
            this.retrofitLairGUID = serializer.SerializeAttribute<GameEntityGUID>("RetrofitLairGUID", this.retrofitLairGUID);
            this.originLairGUID = serializer.SerializeAttribute<GameEntityGUID>("OriginLairGUID", this.originLairGUID);
            this.PowerLevelName = serializer.SerializeAttribute<StaticString>("PowerLevelName", this.PowerLevelName);
            this.CurrentState = serializer.SerializeAttribute<State>("CurrentState", this.CurrentState);
            this.ReinforcementsStock = serializer.SerializeAttribute<float>("ReinforcementsStock", this.ReinforcementsStock);
        }

        /// <summary>
        /// Everything this class saves is written as attributes, so there are no child elements.
        /// </summary>
        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }
    }
}
