/*
 * Runs a breadth-first search from Departure that ignores the direct edge between Departure and
 * Destination in both directions. RemainsConnected reports whether Destination is still reachable,
 * which shows whether that edge could be removed without separating the two nodes. The graph
 * itself is left unchanged.
 */
namespace Graphs.Algorithms
{
    using Graphs;
    using System;
    using System.Linq;
    using System.Collections.Generic;

    public class TryOneLessConnexion : Algorithm
    {
        public TryOneLessConnexion(IGraph graph) : base(graph)
        {
            // Stays true until Execute finds otherwise.
            this.RemainsConnected = true;
        }

        public int Departure;

        public int Destination;

        public bool RemainsConnected { get; protected set; }

        public override void Execute()
        {
            if (this.Departure == this.Destination)
            {
                this.RemainsConnected = true;

                return;
            }

            if (this.Graph.NodeCount < 2)
            {
                this.RemainsConnected = true;

                return;
            }

            bool[] check = new bool[this.Graph.NodeCount];
            Queue<int> front = new Queue<int>();

            front.Enqueue(this.Departure);
            check[this.Departure] = true;

            // The search stops as soon as Destination is marked, because reachability is the only
            // answer needed.
            while (front.Count > 0 && !check[this.Destination])
            {
                var node = front.Dequeue();

                (from i in this.Graph.Adjacents(node)
                 where !front.Contains(i) && !check[i] && !(node == this.Departure && i == this.Destination) && !(node == this.Destination && i == this.Departure)
                 select i).ToList().ForEach(i=> { front.Enqueue(i); check[i] = true; });
            }

            this.RemainsConnected = check[this.Destination];
        }
    }
}
