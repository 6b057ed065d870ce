/*
 * A colonized star system that serves as a pirate lair and stores the index of a target empire.
 * The constructor gives its simulation object the ClassPirateLair descriptor and sets its state to
 * Colony. MaximumPirateFleetCount comes from a simulation property. PirateFleetCount is a plain
 * counter that PirateFleetData.LoadGame and Release adjust.
 */
namespace AI
{
    using Cyrotor;
    using Cyrotor.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;

    public class PirateLair : ColonizedStarSystem
    {
        private static readonly StaticString SimulationClass = new StaticString("ClassPirateLair");

        public PirateLair(GameEntityGUID guid, Empire empire, StarSystemNode node, int targetEmpireIndex)
            : base(guid, empire, node, true)
        {
            this.TargetEmpireIndex = targetEmpireIndex;
            this.BuildSimulationObject();
            // The simulation object is built and refreshed before the state changes to Colony.
            this.SetState(StarSystemState.Colony);
        }

        public PirateLair()
        {
        }

        public int TargetEmpireIndex { get; private set; }

        /// <summary>
        /// Not serialized; PirateFleetData rebuilds it on load.
        /// </summary>
        public int PirateFleetCount { get; set; }

        public int MaximumPirateFleetCount
        {
            get
            {
                // A destroyed lair allows no fleets, whatever its simulation property says.
                if (this.Destroyed)
                {
                    return 0;
                }
                
                // The cast drops any fraction of the property value; for example, 3.7 becomes 3.
                return (int)this.GetPropertyValue(SimulationProperties.PirateLair.MaximumPirateFleetCount);
            }
        }

        /// <summary>
        /// Adds only TargetEmpireIndex to what the base class saves.
        /// </summary>
        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeAttributes(serializer, versionProvider);
            this.TargetEmpireIndex = serializer.SerializeAttribute<int>("TargetEmpireIndex", this.TargetEmpireIndex);
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeElements(serializer, versionProvider);
        }

        private void BuildSimulationObject()
        {
            // Including the GUID in the name gives each lair's simulation object its own name.
            this.SimulationObject.Rename(new StaticString("PirateLair#" + this.GUID));

            var database = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor descriptor = null;
            if (database.TryGetValue(SimulationClass, out descriptor))
            {
                this.SimulationObject.AddDescriptor(descriptor);
            }
            else
            {
                // A missing descriptor is logged, and the lair continues without its class
                // descriptor.
                Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[] { SimulationClass });
            }

            // Recomputes the simulation object after its descriptor has been added.
            this.Refresh(true);
        }
    }
}
