using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Geometry2D;
using CoreUtils;
using Hexagon;

using Generator.Definitions;
using Generator.Items;

#if UNITY_EDITOR
using UnityEditor;
#endif 

namespace Generator
{
	[DisallowMultipleComponent, RequireComponent(typeof(GenerationManager))]
	public class GridGeometryManager : MonoBehaviour {
		#region public

		public GameObject NodePrefab;
		public GameObject LinkPrefab;
		public Quaternion GridRotation;
		public Bounds GalaxyBounds;
		protected float ShapeFillFactor;
		protected Dictionary<Position, Vector2> ActualWorldPositions;
		protected Dictionary<Position, GameObject> NodeObjectsFromGridPos;

		protected float gridStep = 0f;

		public float OverallGalaxySizeFactor = 1.0f;

		public float NodeBallSize = 5.5f;
		public float InterNodeBallMinimalDistance = 1.0f;
		public float IntraNodeBallShakeDiameter = 5.0f;

		protected float shakeRadius = 0f;

		public float GridStep { get {
				if (gridStep == 0f) {
                    gridStep = 0.5f * NodeBallSize * (IntraNodeBallShakeDiameter + InterNodeBallMinimalDistance) / Mathf.Cos(Mathf.PI / 6);
				}

				return gridStep;
			}
		}

		protected float ShakeRadius { get {
                if (shakeRadius == 0f) {
                    shakeRadius = NodeBallSize * Math.Max(0f, 0.5f * IntraNodeBallShakeDiameter - 0.5f);
                }

				return shakeRadius;
			}
		}

        public void NeutralizeUnusedShapes()
        {
            var allTakenShapesInPlan = new List<string>(
                GetComponent<ConnectivityManager>().ChosenMergePlan.Blocks.SelectMany(b => b.TakenShapes, (b, t) => t)
            );
            allTakenShapesInPlan.ForEach(t => DebugTrace.Log(t));

            var toNeutralize = new List<Shape>();
            GetComponent<Context>().Galaxy.GetComponent<Galaxy>().CollectAllChildItems(toNeutralize);
            toNeutralize.RemoveAll(s => allTakenShapesInPlan.Any(t => s.gameObject.name.Contains(t)));
            toNeutralize.Remove(GetComponent<Context>().Galaxy.GetComponent<Galaxy>());
            DebugTrace.Log(String.Format("Neutralized {0} shapes", toNeutralize.Count));

            toNeutralize.ForEach(d => Destroy(d.gameObject));
		}

        public void ApplyGalaxySizeFactor() {
            if (OverallGalaxySizeFactor <= 0f) {
				return;
			}

            DebugTrace.Log(String.Format("Applying Size Factor in GridGeometryManager : {0}", OverallGalaxySizeFactor));

			var galaxyItem = GetComponent<Context>().Galaxy.GetComponent<Galaxy>();
            var shapes = new List<Shape>();
            galaxyItem.CollectAllChildItems(shapes);
            var totalShapeArea = 0f;
            foreach (var shape in shapes)
            {
                shape.gameObject.transform.position *= OverallGalaxySizeFactor;
                shape.ApplyScaleFactor(OverallGalaxySizeFactor);
                totalShapeArea += shape.TotalArea;
            }

			// checking consistency
            int nodeQuantity = GetComponent<ConfigurationManager>().EvaluateOverallNodeQuantity(true);
            float safetyFactor = 2f;
            float nodeSize = NodeBallSize + InterNodeBallMinimalDistance + IntraNodeBallShakeDiameter;
            float nodeArea = nodeSize * nodeSize * Mathf.PI;
            float ratio = safetyFactor * nodeQuantity * nodeArea / totalShapeArea;
            DebugTrace.Log(string.Format("Shape area : {0}\nNode quantity : {1}\nNode area : {2}\nRatio : {3} (safety {4})",
                                                    totalShapeArea, nodeQuantity, nodeArea, ratio, safetyFactor));
            if (ratio > 1f)
			{
				var corrector = Mathf.Sqrt(ratio);
                DebugTrace.Log(String.Format("Applying Corrector : {0}", corrector));

				foreach (var shape in shapes)
				{
                    shape.gameObject.transform.position *= corrector;
                    shape.ApplyScaleFactor(corrector);
				}

                OverallGalaxySizeFactor *= corrector;
			}
		}

        public Link CreateLink(Node begin, Node end)
        {
            if (begin.Id == (end.Id))
            {
                DebugTrace.Log("Trying to self link");
                return null;
            }

            var existingLink = GetComponent<Context>().GetItems<Link>(true).ToList().
                FirstOrDefault(l => (l.Tail.Id == begin.Id && l.Tip.Id == end.Id) ||
                                    (l.Tail.Id == end.Id && l.Tip.Id == begin.Id));

            if (existingLink != null)
            {
                DebugTrace.Log(String.Format("Already found a link {0} between {1} and {2}",
                               existingLink.Id, begin.Id, end.Id));

                return existingLink;
            }

            int Id = GetComponent<Context>().GetGUID;

            GameObject _newObject = GameObject.Instantiate(LinkPrefab);
            _newObject.transform.SetParent(GetComponent<Context>().Galaxy.transform, true);
            _newObject.GetComponent<Link>().Id = Id;
            _newObject.GetComponent<Link>().Prefab = LinkPrefab;

            _newObject.GetComponent<Link>().Tip = end;
            _newObject.GetComponent<Link>().Tail = begin;
            _newObject.GetComponent<Link>().Tip.LinkedNodes.Add(_newObject.GetComponent<Link>().Tail.Id);
            _newObject.GetComponent<Link>().Tail.LinkedNodes.Add(_newObject.GetComponent<Link>().Tip.Id);

            begin.UpdateNeighbours(GetComponent<Context>());
            end.UpdateNeighbours(GetComponent<Context>());

            _newObject.GetComponent<Link>().RefreshRenderer();

            GetComponent<Context>().Add(_newObject.GetComponent<Link>());
            Item.NormalizeName(_newObject);
            return _newObject.GetComponent<Link>();
        }

        public List<Vector2> GenerateIsolatedPositions()
        {
            List<Vector2> result = new List<Vector2>();
            
            // dirty, but we don't want it to be too close (pathes are messy then)
            var shakeBase = (InterNodeBallMinimalDistance + 1.5f) * NodeBallSize;

            GridRotation = Quaternion.AngleAxis(GetComponent<Context>().Random.Range(-30f, 30f), Vector3.forward);
            // dirty, generate isolated nodes before regular nodes, and with a smaller shake radius to avoid polluting the galaxy
            var previousShakeDiameter = IntraNodeBallShakeDiameter;
            IntraNodeBallShakeDiameter = 0.5f;

            List<Position> testedPositions = new List<Position>();
            List<Vector2> nodePositions = new List<Vector2>(GetComponent<Context>().GetItems<Node>(true).Select(n => (Vector2)n.GalacticPosition));
            List<Link> links = new List<Link>(GetComponent<Context>().GetItems<Link>(true));
            var queue = new Queue<Position>();
            queue.Enqueue(new Position()); // start from center (0,0)
            while (queue.Count > 0)
            {
                Position pos = queue.Dequeue();
                testedPositions.Add(pos);

                bool canCreateIsolatedNode = false;
                int retries = 12;
                Vector2 worldPos = new Vector2();
                do
                {
                    retries--;
                    canCreateIsolatedNode = true;
                    worldPos = WorldPosition(pos) + ShakeOffset(GetComponent<Context>().Random);
                    if (!GalaxyBounds.Contains(worldPos))
                    { // outside grid bounds
                        canCreateIsolatedNode = false;
                    }
                    else
                    {
                        if ((links.Count > 0) && links.Min(l => DistanceToLink(worldPos, l)) < shakeBase)
                        { // too close to a link
                            canCreateIsolatedNode = false;
                        }
                        if (canCreateIsolatedNode && (nodePositions.Count > 0) && nodePositions.Min(n => Vector2.Distance(n, worldPos)) < shakeBase)
                        { // too close to another node
                            canCreateIsolatedNode = false;
                        }
                    }
                } while ((retries > 0) && (!canCreateIsolatedNode));

                if (canCreateIsolatedNode)
                {
                    result.Add(worldPos);
                }

                foreach (var adj in pos.Adjacents)
                { // enqueue adjacent if unknown
                    if (!queue.Contains(adj) && !testedPositions.Contains(adj) && GalaxyBounds.Contains(WorldPosition(adj)))
                    {
                        queue.Enqueue(adj);
                    }
                }
            }
            DebugTrace.Log(string.Format("Tested {0} grid positions for isolated search", testedPositions.Count));
            IntraNodeBallShakeDiameter = previousShakeDiameter;
            gridStep = 0f;
            shakeRadius = 0f;
            return result;
        }

        public int CreateIsolatedNodesInShape(int quantity, Shape shape)
        {
            DebugTrace.Log(String.Format("Creating {0} isolated nodes in {1}", quantity, shape.name));

            if (quantity < 1) { return 0; }

            var rand = GetComponent<Context>().Random;
            var galaxyBounds = GalaxyBounds;
            var nodePositions = new List<Node>(GetComponent<Context>().GetItems<Node>(true).Select(n => n));
            var links = new List<Link>(GetComponent<Context>().GetItems<Link>(true));
            int remainingNodes = quantity;
            int nodesCreated = 0;
            float securityFactor = 2f * NodeBallSize;
            while (remainingNodes > 0)
            {
                --remainingNodes;
                int retries = 500;
                bool canCreateIsolatedNode = false;
                Vector2 pos;
                int shapeFails = 0;
                int proximityFails = 0;
                int linkProximityFails = 0;
                do
                {
                    --retries;
                    pos = new Vector2(rand.Range(galaxyBounds.min.x, galaxyBounds.max.x),
                                      rand.Range(galaxyBounds.min.y, galaxyBounds.max.y));

                    canCreateIsolatedNode = shape.Contains(pos);

                    if (!canCreateIsolatedNode) { ++shapeFails; }

                    if (canCreateIsolatedNode && nodePositions.Count > 0)
                    {
                        canCreateIsolatedNode &= nodePositions.Min(n => Vector2.Distance(pos, n.GalacticPosition)) > securityFactor;
                        if (!canCreateIsolatedNode) { ++proximityFails; }
                    }

                    if (canCreateIsolatedNode && links.Count > 0)
                    {
                        // dirty but avoids link crossing
                        canCreateIsolatedNode &= links.Min(l => DistanceToLink(pos, l)) > securityFactor;
                        if (!canCreateIsolatedNode) { ++linkProximityFails; }
                    }
                } while (retries > 0 && (!canCreateIsolatedNode));

                if (canCreateIsolatedNode)
                {
                    var node = CreateNode(pos, shape);
                    node.SetTag(Tags.IsolatedNode);
                    nodePositions.Add(node);

                    DebugTrace.Log(String.Format("Successfully created isolated node {0} in shape {1} after {2} shape fails, {3} node prox fails and {4} link prox fails",
                                                node.name, shape.name,
                                                shapeFails, proximityFails, linkProximityFails));
                    nodesCreated++;
                }
                else
                {
                    DebugTrace.Log(String.Format("Failed to spawn isolated node in shape {0} after {1} shape fails, {2} node prox fails and {3} link prox fails",
                                                shape.name,
                                                shapeFails, proximityFails, linkProximityFails));
                }
            }

            return nodesCreated;
        }

        public void CreateNodeGrid()
        {
            float galaxyDensity = GetComponent<ConfigurationManager>().Data.GetParameterValue("GalaxyDensityStatus", 1f);
            galaxyDensity = Math.Max(1, galaxyDensity);
            IntraNodeBallShakeDiameter = IntraNodeBallShakeDiameter / galaxyDensity;
            DebugTrace.Log(string.Format("ShakeRadius : {0}", ShakeRadius));

            GridRotation = Quaternion.AngleAxis(GetComponent<Context>().Random.Range(-30f, 30f), Vector3.forward);
            // get shapes and create nodes in each shape
            var galaxyItem = GetComponent<Context>().Galaxy.GetComponent<Galaxy>();
            var shapes = new List<Shape>();
            galaxyItem.CollectAllChildItems(shapes);
			shapes.ForEach(s => GetComponent<Context>().Add(s));

            // compute Galaxy bounds
            GalaxyBounds = new Bounds();
            shapes.ForEach(s => GalaxyBounds.Encapsulate(s.Bounds));
            ComputeShapeFillFactor();

            shapes.RemoveAll(s => !s.HasTag(Tags.GenerationShape));

            ActualWorldPositions = new Dictionary<Position, Vector2>();
            NodeObjectsFromGridPos = new Dictionary<Position, GameObject>();

            var shapeToNodes = new Dictionary<int, List<Position>>();
            var excludedPositions = new HashSet<Position>();
            shapes.ForEach(s => shapeToNodes.Add(s.Id, new List<Position>()));
            // collect used offsets,  in each shape
            var queue = new Queue<Position>();
            queue.Enqueue(new Position()); // start from center (0,0)
            while (queue.Count > 0)
            {
                Position pos = queue.Dequeue();
                int retries = 6;
                Vector2 worldPos;
                Shape usedShape;
                // attempt position shake
                do
                {
                    worldPos = WorldPosition(pos) + ShakeOffset(GetComponent<Context>().Random);
                    usedShape = null;
                    retries--;
                    if (GalaxyBounds.Contains(worldPos))
                    { // compute world position depending on grid orientation and origin, then shake a bit
                        usedShape = shapes.FirstOrDefault(s => s.Contains(worldPos));
                        if (usedShape != null)
                        {
                            shapeToNodes[usedShape.Id].Add(pos);
                        }
                    }
                } while ((usedShape == null) && (retries > 0));

                if (usedShape != null)
                {
                    ActualWorldPositions.Add(pos, worldPos);
                }
                else
                {
                    excludedPositions.Add(pos);
                }

                foreach (var adj in pos.Adjacents)
                { // enqueue adjacent if unknown
                    if (!queue.Contains(adj) && 
                        !ActualWorldPositions.ContainsKey(adj) && !excludedPositions.Contains(adj)
                        && GalaxyBounds.Contains(WorldPosition(adj)))
                    {
                        queue.Enqueue(adj);
                    }
                }
            }

            foreach (var shape in shapes)
            { // create nodes
                if (shapeToNodes[shape.Id].Count > 0)
                {
                    CreateNodeObjects(shapeToNodes[shape.Id], shape);
                }
            }

            // create links between adjacent slots
            foreach (var pos in NodeObjectsFromGridPos.Keys)
            {
                foreach (var adj in pos.Adjacents)
                {
                    if (NodeObjectsFromGridPos.ContainsKey(adj) && (pos.GetHashCode() < adj.GetHashCode()))
                    { // HACK : to avoid creating the link twice
                        CreateLink(NodeObjectsFromGridPos[pos].GetComponent<Node>(), NodeObjectsFromGridPos[adj].GetComponent<Node>());
                    }
                }
            }
        }

        protected void ComputeShapeFillFactor()
        {
            var shapes = new List<Shape>(GetComponent<Context>().GetItems<Shape>(true));
            var random = GetComponent<Context>().Random;
            var galaxyBounds = GalaxyBounds;
            int filled = 0;
            int samples = 10000;
            for (int i = 0; i < samples; ++i)
            {
                Vector2 pos = new Vector2((float)random.NextDouble() * galaxyBounds.size.x, (float)random.NextDouble() * galaxyBounds.size.y);
                pos += (Vector2)galaxyBounds.min;
                if (shapes.FirstOrDefault(s => s.Contains(pos)) != null)
                {
                    filled++;
                }
            }
            ShapeFillFactor = filled / (float)samples;
            DebugTrace.Log(string.Format("ShapeFillFactor : {0}", ShapeFillFactor));
        }

        protected Vector2 WorldPosition(Position pos)
        {
            Vector2 shakedPos = GridRotation * Position.CanonicalCenterPosition(pos);
            return (Vector2)GalaxyBounds.center + shakedPos * GridStep;
        }

        protected Vector2 ShakeOffset(Randomizer random)
        {
            var radAngle = random.Range(0f, 359f) * Mathf.Deg2Rad;
            var angle = new Vector2(Mathf.Cos(radAngle), Mathf.Sin(radAngle));

            return angle * ShakeRadius;
        }

        protected void CreateNodeObjects(IEnumerable<Position> positions, Shape usedShape)
        {
            foreach (var pos in positions)
            {
                var worldPos = ActualWorldPositions[pos];
                var instance = CreateNode(worldPos, usedShape);
                NodeObjectsFromGridPos.Add(pos, instance.gameObject);

                instance.GetComponent<Node>().SetTag(Tags.NodeTypeStarSystem);
                instance.GetComponent<Node>().SetTag(Tags.ConnectedNode);
            }
		}
        
        public Node CreateNode(Vector2 position, Shape parentShape)
        {
			int Id = GetComponent<GenerationManager>().Context.GetGUID;
			GameObject instance = GameObject.Instantiate(NodePrefab);
			Node instanceNode = instance.GetComponent<Node>();
			instanceNode.Id = Id;
			instanceNode.Prefab = NodePrefab;
            
			instance.transform.position = position;
            var subShape = parentShape.FindSubsidiaryShapeAtPosition(instance.transform.position);
            if (subShape != null)
            {
				instance.transform.SetParent(subShape.transform, true);
                instanceNode.ParentShape = subShape;
            }
            else
            {
				instance.transform.SetParent(parentShape.transform, true);
                instanceNode.ParentShape = parentShape;
            }
            instanceNode.Constellation = instanceNode.ParentShape.GetComponent<Constellation>();

			GetComponent<GenerationManager>().Context.Add(instanceNode);
			Item.NormalizeName(instance);

            return instanceNode;
        }

        private float DistanceToLink(Vector2 pos, Link link)
        {
            var segment = new Segment((Point)(Vector2)link.Tail.GalacticPosition, (Point)(Vector2)link.Tip.GalacticPosition);
            return (float)segment.Distance((Point)pos);
        }
        #endregion
    }
}
