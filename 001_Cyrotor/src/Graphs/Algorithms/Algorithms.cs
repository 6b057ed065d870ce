/*
 * Breadth-first searches over an IGraph's integer node indexes, each packaged as an Algorithm
 * whose inputs are set before Execute and whose results are read from public members afterwards.
 * Proximity is the shared building block: a multi-source search that fills a distance table.
 * Diameter reuses it to search again from the farthest node found, and Partitioner uses it to
 * measure every node's distance to each seed. CheckConnectivity, FindConnexSets and FloodFill run
 * their own single-source queues. Several of them return early on empty or invalid input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Graphs.Algorithms
{
    public class
        CheckConnectivity : Algorithm
    {
        public
            CheckConnectivity(IGraph graph)
            : base(graph)
        {
            IsConnected = false;
        }

        public bool IsConnected { get; protected set; }

        #region Inherited from Algorithm

        public override void
            Execute()
        {
            IsConnected = false;

            if (Graph.NodeCount < 2)
            {
                IsConnected = true;
                return;
            }

            var check = new bool[Graph.NodeCount];
            var front = new Queue<int>();

            front.Enqueue(0);
            check[0] = true;

            while (front.Count > 0)
            {
                var I = front.Dequeue();

                // Nodes are marked as they are enqueued, so later dequeues skip them and the
                // search ends once no unmarked neighbour remains.
                Graph.Adjacents(I).Where(i => !front.Contains(i) && !check[i]).ToList().ForEach(i => { front.Enqueue(i); check[i] = true; });
            }

            IsConnected = true;
            // The graph counts as connected only if the search from node 0 marked every index.
            for (int I = 0 ; I < Graph.NodeCount ; I++) IsConnected = IsConnected && check[I];
        }

        #endregion
    }

    public class
        Diameter : Algorithm
    {
        protected int[] diameter;

        public
            Diameter(IGraph graph)
            : base(graph)
        {
        }

        /// <summary>
        /// Null until Execute has run. Afterwards it holds the departure and far end of the last
        /// sweep.
        /// </summary>
        public int[] Extrema { get { return diameter; } }

        #region Inherited from Algorithm

        public override void Execute()
        {
            // This is a repeated sweep: search from node 0, then from the farthest node found, and
            // keep going while the best distance grows. For the path 0-1-2, node 2 is at distance
            // 2 from 0. From 2, node 0 ties at 2, so the distance does not grow and Extrema
            // becomes [2, 0].
            diameter = new int[2];
            var proximity = new Proximity(Graph);
            int departureIndex, farthestIndex = 0;
            int previousDistance, farthestDistance = 0;

            do
            {
                departureIndex = farthestIndex;
                previousDistance = farthestDistance;
                // One Proximity instance is reused, so its departure set is emptied before each
                // sweep.
                proximity.DepartureIndexes.Clear();
                proximity.DepartureIndexes.Add(departureIndex);

                proximity.Execute();

                for (int I = 0 ; I < Graph.NodeCount ; I++)
                {
                    // The >= comparison means ties pick the highest index. Excluding farthestIndex
                    // avoids picking the current end again at equal distance.
                    if (proximity.DistanceTable[I] >= farthestDistance && I != farthestIndex)
                    {
                        farthestDistance = proximity.DistanceTable[I];
                        farthestIndex = I;
                    }
                }
            } while (farthestDistance > previousDistance);

            diameter[0] = departureIndex;
            diameter[1] = farthestIndex;
        }

        #endregion
    }

    public class
        FindConnexSets : Algorithm
    {
        public
            FindConnexSets(IGraph graph)
            : base(graph)
        {
            Reset();
        }

        public List<HashSet<int>> ConnexSets { get; protected set; }

        #region Inherited from Algorithm

        public void
            Reset()
        {
            ConnexSets = new List<HashSet<int>>();
        }

        public override void
            Execute()
        {
            // Each pass starts a breadth-first search from the lowest index not yet in any set.
            // The outer loop ends once every index is assigned.
            Reset();

            if (Graph.NodeCount < 1) return;
            if (Graph.NodeCount == 1)
            {
                ConnexSets.Add(new HashSet<int> { 0 });
                return;
            }

            var globalHashSet = new HashSet<int>();

            while (globalHashSet.Count < Graph.NodeCount)
            {
                var oneHashSet = new HashSet<int>();
                int departureIndex = 0;
                while (globalHashSet.Contains(departureIndex)) departureIndex++;

                var fifo = new Queue<int>();
                fifo.Enqueue(departureIndex);

                while (fifo.Count > 0)
                {
                    var index = fifo.Dequeue();

                    globalHashSet.Add(index);
                    oneHashSet.Add(index);

                    // An index can be queued more than once before it is dequeued. The hash sets
                    // absorb the repeats.
                    foreach (var otherIndex in Graph.Adjacents(index)) if (!globalHashSet.Contains(otherIndex)) fifo.Enqueue(otherIndex);
                }

                ConnexSets.Add(oneHashSet);
            }

            // OrderByDescending is stable, so sets of equal size keep their discovery order.
            ConnexSets = ConnexSets.OrderByDescending(s => s.Count).ToList();
        }

        #endregion
    }

    public class
        FloodFill : Algorithm
    {
        public int StartNodeIndex;
        public int[] DistanceTable;

        public
            FloodFill(IGraph graph)
            : base(graph)
        {
        }

        #region Inherited from Algorithm

        public override void
            Execute()
        {
            // On these early returns DistanceTable keeps the result of any earlier run.
            if (Graph.NodeCount < 1) return;
            if (StartNodeIndex < 0 || StartNodeIndex >= Graph.NodeCount) return;

            DistanceTable = new int[Graph.NodeCount];
            // Every distance starts at 99 times the node count, and nodes the search does not
            // reach keep that value.
            for (int i = 0 ; i < Graph.NodeCount ; i++) DistanceTable[i] = 99 * Graph.NodeCount;

            var fifo = new Queue<int>();

            fifo.Enqueue(StartNodeIndex);
            DistanceTable[StartNodeIndex] = 0;

            while (fifo.Count > 0)
            {
                var I = fifo.Dequeue();
                var d = DistanceTable[I];

                // A neighbour is queued only when this path improves its distance, which also
                // keeps the start node at 0.
                Graph.Adjacents(I).Where(i => DistanceTable[i] > d + 1).ToList().ForEach(i => { fifo.Enqueue(i); DistanceTable[i] = d + 1; });
            }
        }

        #endregion
    }

    public class
        Partitioner : Algorithm
    {
        public List<int> Seeds;
        public HashSet<int>[] Partition;

        public
            Partitioner(IGraph graph)
            : base(graph)
        {
        }

        #region Inherited from Algorithm

        public override void
            Execute()
        {
            if (Seeds == null) return;
            // With no seeds or fewer than two, Partition is left as it was.
            if (Seeds.Count < 2) return;

            int nSeeds = Seeds.Count;
            var dstTables = new Proximity[nSeeds];

            Partition = new HashSet<int>[nSeeds];
            for (int i = 0 ; i < nSeeds ; i++)
            {
                Partition[i] = new HashSet<int>();
                Partition[i].Add(Seeds[i]);

                dstTables[i] = new Proximity(Graph)
                {
                    DepartureIndexes = { Seeds[i] }
                };
                dstTables[i].Execute();
            }

            // front[s][n] is the distance from node n to the nearest seed other than s. Proximity
            // reports unreached nodes as -1, which is below the NodeCount + 1 start value and so
            // becomes the minimum.
            var front = new int[nSeeds][];
            var seedOrder = new List<int>();

            for (int s = 0 ; s < nSeeds ; s++)
            {
                seedOrder.Add(s);
                front[s] = new int[Graph.NodeCount];
                for (int n = 0 ; n < Graph.NodeCount ; n++)
                {
                    int min = Graph.NodeCount + 1;

                    for (int i = 0 ; i < nSeeds ; i++) { if (i != s) { int d = dstTables[i].DistanceTable[n]; if (d < min) min = d; } }

                    front[s][n] = min;
                }
            }

            bool change = true;
            var candidates = new HashSet<int>();

            while (change)
            {
                change = false;
                // Each round reorders the seeds by their current region size, smallest first, so
                // the smallest region gets the first chance to grow.
                seedOrder = new List<int>(seedOrder.OrderBy(s => Partition[s].Count));

                for (int s = 0 ; s < nSeeds ; s++)
                {
                    // Once a region has grown this round the remaining seeds are skipped, so each
                    // round adds a single node. The loop ends when no region has an unclaimed
                    // neighbour.
                    if (change) continue;

                    var seedIndex = seedOrder[s];

                    candidates.Clear();

                    foreach (int i in Partition[seedIndex]) candidates.UnionWith(Graph.Adjacents(i));

                    // Nodes already claimed by any region, seeds included, are removed from the
                    // candidates.
                    candidates.RemoveWhere(i => Partition.Any(p => p.Contains(i)));

                    if (candidates.Count > 0)
                    {
                        // Takes the free neighbour farthest from the other seeds. With front
                        // values 1 and 3, the node at 3 is taken.
                        Partition[seedIndex].Add(candidates.OrderByDescending(i => front[seedIndex][i]).First());
                        change = true;
                    }
                }
            }
        }

        #endregion
    }

    public class
        Proximity : Algorithm
    {
        /// <summary>
        /// Keyed by node index. A value of -1 marks a node not reached, and the table is left empty
        /// when the inputs are invalid.
        /// </summary>
        public Dictionary<int, int> DistanceTable;
        /// <summary>
        /// Callers fill this before Execute, and every departure index starts at distance 0.
        /// </summary>
        public HashSet<int> DepartureIndexes = new HashSet<int>();

        public
            Proximity(IGraph graph)
            : base(graph)
        {
            Reset();
        }

        #region Inherited from Algorithm

        public void
            Reset()
        {
            DistanceTable = new Dictionary<int, int>();
        }

        public override void
            Execute()
        {
            Reset();

            if (Graph == null) return;
            if (Graph.NodeCount < 1) return;
            if (DepartureIndexes.Count < 1 || DepartureIndexes.Any(d => d < 0 || d >= Graph.NodeCount)) return;

            for (int i = 0 ; i < Graph.NodeCount ; i++) DistanceTable.Add(i, -1);

            var front = new Queue<int>();

            foreach (var departureNode in DepartureIndexes)
            {
                front.Enqueue(departureNode);
                DistanceTable[departureNode] = 0;
            }

            while (front.Count > 0)
            {
                int I = front.Dequeue();

                foreach (var neighbor in Graph.Adjacents(I))
                {
                    // Neighbours already waiting in the queue are skipped. Others are queued when
                    // they are unseen or when this path is shorter.
                    if (!front.Contains(neighbor)) if (DistanceTable[neighbor] > DistanceTable[I] + 1 || DistanceTable[neighbor] == -1)
                        {
                            DistanceTable[neighbor] = DistanceTable[I] + 1;
                            front.Enqueue(neighbor);
                        }
                }
            }
        }

        #endregion
    }
}
