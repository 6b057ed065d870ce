/*
 * Grows regions outward from seed nodes in breadth-first rounds and labels each node with the
 * index of the seed that claims it. In each round, every unlabeled node next to a labeled one
 * takes the label of the neighbor whose region is currently smallest. All of a round's choices are
 * made first and applied together afterwards. When it finishes, SeededGraph holds a seed index for
 * each node, or -1 for nodes no seed reached.
 */
namespace Graphs.Algorithms
{
    using Graphs;
    using System;
    using System.Linq;
    using System.Collections.Generic;

    public class Seeder : Algorithm
    {
        public List<int> Seeds;

        public int[] SeededGraph;

        /// <summary>
        /// Node count per seed region, indexed by seed index; it is used to favour the smaller
        /// region.
        /// </summary>
        protected int[] seedCounter;

        public Seeder(IGraph graph) : base(graph)
        {
        }

        public override void Execute()
        {
            if (this.Seeds == null)
            {
                return;
            }

            if (this.Seeds.Count < 1)
            {
                return;
            }

            this.SeededGraph = new int[this.Graph.NodeCount];
            this.seedCounter = new int[this.Seeds.Count];

            for (int i = 0; i < this.Seeds.Count; i++)
            {
                // Labels are stored 1-based so that 0 can mean unlabeled during growth.
                this.SeededGraph[this.Seeds[i]] = i + 1;
                this.seedCounter[i]++;
            }

            //next turn possibilities
            HashSet<int> blanks = new HashSet<int>();

            for (int i = 0; i < this.Graph.NodeCount; i++)
                blanks.Add(i);

            this.Seeds.ForEach(seed=>blanks.Remove(seed));

            bool b = true;
            while (b)
            {
                b = false;

                Dictionary<int, int> seeded = new Dictionary<int, int>();

                foreach (int blankNode in blanks)
                {
                    // Example: a blank node next to label 1 (region of 3 nodes) and label 2
                    // (region of 1 node) takes label 2. OrderBy is stable, so ties keep adjacency
                    // order.
                    int seed = (from adj in Graph.Adjacents(blankNode).Where(a => this.SeededGraph[a] > 0).
                        OrderBy(a => seedCounter[SeededGraph[a] - 1]) select SeededGraph[adj]).FirstOrDefault();

                    if (seed > 0)
                    {
                        seeded.Add(blankNode, seed);
                        b = true;
                    }
                }

                // Labels are applied after the scan so that nodes claimed this round cannot pass
                // their label on within the same round.
                foreach (int seed in seeded.Keys)
                {
                    SeededGraph[seed] = seeded[seed];
                    seedCounter[seeded[seed]-1]++;
                }

                blanks.RemoveWhere(x => this.SeededGraph[x] > 0);
            }

            for (int i = 0; i < this.Graph.NodeCount; i++)
            {
                // Shifts labels back to 0-based seed indices, so unreached nodes become -1.
                this.SeededGraph[i]--;
            }
        }
    }
}
