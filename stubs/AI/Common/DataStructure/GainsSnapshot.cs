// Stand-in for the AI module's gains snapshot (namespace Cyrotor.AI.Common.DataStructure): what the game
// reports that an element brings, by gain category, for the AI to weigh.
using System;
using System.Collections.Generic;

namespace Cyrotor.AI.Common.DataStructure
{
    public class GainsSnapshot
    {
        public GainsSnapshot()
        {
            this.Gains = new List<Gain>();
        }

        public List<Gain> Gains { get; private set; }

        /// <summary>
        /// Inverted marks a gain that costs the empire; computed marks one the game worked out from
        /// the element's effects rather than read from its AI data.
        /// </summary>
        public void Add(string category, bool inverted, string[] tags, bool computed)
        {
            this.Gains.Add(new Gain(category, inverted, tags ?? new string[0], computed));
        }

        public bool HasGain(string category)
        {
            return this.Gains.Exists(gain => gain.Category == category);
        }

        public bool HasGain(string category, string tag)
        {
            return this.Gains.Exists(gain => gain.Category == category && Array.IndexOf(gain.Tags, tag) >= 0);
        }

        /// <summary>
        /// A capability is a gain of the "Capability" category, named by its tag.
        /// </summary>
        public bool HasCapability(string capability)
        {
            return this.HasGain("Capability", capability);
        }

        public class Gain
        {
            public Gain(string category, bool inverted, string[] tags, bool computed)
            {
                this.Category = category;
                this.Inverted = inverted;
                this.Tags = tags;
                this.Computed = computed;
            }

            public string Category { get; private set; }

            public bool Inverted { get; private set; }

            public string[] Tags { get; private set; }

            public bool Computed { get; private set; }
        }
    }
}
