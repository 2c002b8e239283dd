/*
 * Keeps the road graph reachable from seedNode and routes the car through it. Awake gathers nodes
 * and towns by tag, assigns each node its nearest town, and calls RefactorNetwork, which prunes
 * nodes to the reachable set, rebuilds the destination and shop lists, toggles towns and repaths.
 * Update tracks the node nearest the car and reruns the Dijkstra search in FindPath when it
 * changes. Reset and distance queries share the same nodes array and the per-node scratch fields
 * that each FindPath call overwrites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class sPathFinder : MonoBehaviour {
    [HideInInspector] public sMapNode[] nodes;
    public sMapNode seedNode;

    public List<ShopInfo> shopNodes;
    public List<sMapNode> destinationNodes;
    public List<sMapNode> allDestinationNodes;
    
    public Transform[] towns;


    public int nTowns = 1;

	[Space]
	public sMapNode start;
	public sMapNode dest;

    public List<Link> currentPath;

	public GameObject directionGuide;
	public GameObject destinationMarker;

	public sCarController car;

    public sMapNode currentClosestNode;
    public sMapNode previousClosestNode;
    bool resettingCar;

    // to reset the car and keep momentum correctly
    public bool carResetTriggered;

    public bool nodeBasedCarReset = true;

    void Awake() {
		GameObject[] go = GameObject.FindGameObjectsWithTag("Node");
		nodes = new sMapNode[go.Length];

		for (int i = 0; i < go.Length; i++) {
			nodes[i] = go[i].GetComponent<sMapNode>();
		}

        if (towns.Length == 0)
        {
            GameObject[] gos = GameObject.FindGameObjectsWithTag("Town");
            towns = new Transform[gos.Length];

            for (int i = 0; i < gos.Length; i++)
            {
                towns[i] = gos[i].transform;
            }
        }

        shopNodes = new List<ShopInfo>();
        destinationNodes = new List<sMapNode>();
        // allDestinationNodes is filled only when left empty in the inspector, and from every
        // tagged node before pruning, so it can include nodes RefactorNetwork drops.
        bool setAllDestinations = allDestinationNodes.Count == 0;

        for (int i = 0; i < nodes.Length; i++)
        {
            if (setAllDestinations && nodes[i].destination)
            {
                allDestinationNodes.Add(nodes[i]);
            }
            nodes[i].town = ClosestTown(nodes[i].transform.position);
        }
        RefactorNetwork();

        GetRandomPath();

        car.navigation = this;
    }

    void Update()
    {
        PointAndNode closestOnGraph = ClosestPointOnGraph(car.transform.position);

        // Changes seen while the car is airborne are skipped, so both tracked nodes update only on
        // the ground; DoResetCar later rolls back to previousClosestNode.
        if (closestOnGraph.node != currentClosestNode && !car.Airbourne())
        {
            previousClosestNode = currentClosestNode;
            currentClosestNode = closestOnGraph.node;

            // prevent errors on spawn
            if (previousClosestNode == null)
                previousClosestNode = currentClosestNode;

            PathTowardsDestination();
        }
        foreach (Link link in currentPath)
        {
            if (link.from)
            {
                Debug.DrawLine(link.from.transform.position, link.to.transform.position, Color.red);
            }
        }

        // This is copied once per frame, so carResetTriggered reads true from the frame after
        // ResetCar until the frame after DoResetCar.
        carResetTriggered = resettingCar;
    }

    public void RefactorNetwork()
    {
        int initial = nodes.Length;
        sMapNode n = seedNode;

        List<sMapNode> connectedNodes = new List<sMapNode>();
        // After pruning, detached nodes are ignored by every later search, closest-node query and
        // destination list.
        FindAllConnectedNodes(n, connectedNodes);

        nodes = connectedNodes.ToArray();

        destinationNodes = new List<sMapNode>();
        shopNodes = new List<ShopInfo>();
        for (int i = 0; i < nodes.Length; i++)
        {
            if (nodes[i].destination)
            {
                destinationNodes.Add(nodes[i]);
            }
            ShopInfo shopInfo = nodes[i].transform.GetComponent<ShopInfo>();
            if (shopInfo)
            {
                shopNodes.Add(shopInfo);
                shopInfo.node = nodes[i];
            }
        }
        List<Transform> townsInNetwork = new List<Transform>();
        // A town stays active only if at least one reachable shop node belongs to it; every other
        // town is deactivated.
        for (int i = 0; i < shopNodes.Count; i++)
        {
            if (!townsInNetwork.Contains(shopNodes[i].node.town))
            {
                townsInNetwork.Add(shopNodes[i].node.town);
            }
        }
        for (int i = 0; i < towns.Length; i++)
        {
            if (townsInNetwork.Contains(towns[i]))
            {
                towns[i].gameObject.SetActive(true);
            }
            else
            {
                towns[i].gameObject.SetActive(false);
            }
        }
        int final = nodes.Length;
        if (initial != final)
        {
            Debug.Log("Node graph changed and / or incomplete");
        }

        currentClosestNode = ClosestPointOnGraph(car.transform.position).node;
        previousClosestNode = currentClosestNode;
        PathTowardsDestination();
    }

    public void FindAllConnectedNodes(sMapNode startingNode, List<sMapNode> nodeList)
    {
        // Recursive depth-first walk. List.Contains is a linear scan, so the cost grows with the
        // square of the node count, and recursion depth can reach the length of the longest chain.
        nodeList.Add(startingNode);
        for (int i = 0; i < startingNode.connections.Count; i++)
        {
            if (!nodeList.Contains(startingNode.connections[i]))
            {
                FindAllConnectedNodes(startingNode.connections[i], nodeList);
            }
        }
    }

    public void InvokeResetCar(InputAction.CallbackContext context)
    {
        // Only the performed phase triggers a reset, so the started and canceled callbacks of the
        // same press are ignored.
        if (!context.performed)
            return;
        else
            ResetCar();
    }
    public void ResetCar()
    {
        // Presses during the 0.15 s delay before DoResetCar are ignored.
        if (resettingCar)
        {
            return;
        }

        resettingCar = true;

        car.ResetFreeze();
        sHUD hud = FindFirstObjectByType<sHUD>();
        if (hud)
        {
            hud.DipToBlack(1f);
        }
        Invoke("DoResetCar", 0.15f);

    }
    void DoResetCar()
    {
        // Rolls back to the node the car occupied before its current one.
        currentClosestNode = previousClosestNode;
        Vector3 resetPosition = car.lastPositionOnGround;

        if (nodeBasedCarReset)
        {
            resetPosition = currentClosestNode.transform.position;
        }

        car.transform.position = resetPosition;

        if (currentClosestNode.GetComponent<ShopInfo>() != null)
        {
            // At shop nodes the car is moved 4 units along world z.
            car.transform.position += Vector3.forward * 4;
        }

        car.rb.position = car.transform.position;

        PathTowardsDestination();

        if (nodeBasedCarReset)
        {
            if (currentPath.Count > 0)
            {
                // Faces the car along the first link of the fresh path; an empty path leaves the
                // rotation as it was.
                car.transform.LookAt(currentPath[0].to.transform.position);
            }
        }
        else
        {
            car.transform.rotation = car.lastOrientationOnGround;
        }

        car.FlipCar();

        sCharacterInteraction ci = FindFirstObjectByType<sCharacterInteraction>();

        if (ci)
        {
            ci.ResetGuy();
        }
        resettingCar = false;
    }

	public Transform ClosestTown(Vector3 point) {
		Transform t = towns[0];

		for (int i = 1; i < towns.Length; i++) {
			if (Vector3.Distance(point, towns[i].position) < Vector3.Distance(point, t.position)) {
				t = towns[i];
			}
		}

		return t;
	}

	public Transform CurrentTown() {
		return ClosestTown(car.transform.position);
	}

    public string CurrentTownName()
    {
        Transform t = CurrentTown();

        if (t != null)
            return t.name;
        return "between";
    }

    public float DistanceOnGraph(Vector3 point1, Vector3 point2)
    {
        sMapNode n1 = ClosestPointOnGraph(point1).node;
        sMapNode n2 = ClosestPointOnGraph(point2).node;
        // Both points snap to their nearest nodes, so two points near the same node measure 0
        // however far apart they are. Otherwise the result runs node to node along the shortest
        // path.
        if (n1 == n2)
        {
            return 0f;
        }

        return PathLength(FindPath(n1, n2));
    }

    void GetRandomPath()
    {
        // Start is the first shop node if any, else node 50, or the last node in smaller graphs.
        // dest is the third destination, so at least three reachable destination nodes are needed.
        // dest is set directly, so no destinationMarker is placed.
        start = nodes[Mathf.Min(50, nodes.Length - 1)];
        if (shopNodes.Count > 0)
        {
            start = shopNodes[0].node;
        }

        dest = destinationNodes[2];
        currentPath = FindPath(start, dest);
    }

    public void PathTowardsDestination()
    {
        if (dest == null || currentClosestNode == dest)
            return;

        currentPath = FindPath(currentClosestNode, dest);
    }

    public void SetDestination(sMapNode node) {
		if (dest == node) {
			return;
		}
        
        // The old destination's first child, where this method parents the marker, is destroyed.
        // currentPath is not recomputed here.
        if (dest != null && dest.transform.childCount > 0)
        {
            Destroy(dest.transform.GetChild(0).gameObject);
        }

        dest = node;

        Instantiate(destinationMarker, dest.transform);
	}

	public float DistanceToDestination() {
		float distance = PathLength(currentPath);

		Link firstLink = currentPath[0];
		sMapNode refNode = firstLink.from;

		// If the car is closer to the first link's end than the link is long, it counts as past
		// the link's start. For example, with a 100-unit first link and the car 30 units from its
		// end, the result is the total minus 100 plus 30. currentPath must not be empty.
		if (Vector3.Distance(car.transform.position, firstLink.to.transform.position) < firstLink.distance) {
			refNode = firstLink.to;
			distance -= firstLink.distance;
		}
		
		distance += Vector3.Distance(car.transform.position, refNode.transform.position);
		return distance;
	}

    public PointAndNode ClosestPointOnGraph(Vector3 point)
    {
        // The starting candidate sits at infinite height, so any finite segment point beats it; if
        // no node has connections, the returned node is null.
        Vector3 closest = new Vector3(0, Mathf.Infinity, 0);

        sMapNode testNode = null;

        foreach (sMapNode node in nodes)
        {
            PointAndNode testPoint = ClosestPointOnNodePath(point, node);
            if (Vector3.Distance(point, testPoint.point) < Vector3.Distance(point, closest))
            {
                closest = testPoint.point;
                testNode = testPoint.node;
            }
        }

        return new PointAndNode(closest, testNode);
    }
    private PointAndNode ClosestPointOnNodePath(Vector3 point, sMapNode node)
    {
        Vector3 toPoint = point - node.transform.position;

        Vector3 closest = new Vector3(0, Mathf.Infinity, 0);

        sMapNode testNode = node;

        for (int i = 0; i < node.connections.Count; i++)
        {
            Vector3 diff = node.connections[i].transform.position - node.transform.position;
            // Projects the point onto the segment toward the neighbour and clamps it to the
            // segment's length; a projection pointing backwards is zeroed, pinning the point to
            // this node.
            Vector3 projected = Vector3.Project(toPoint, diff.normalized);
            projected = Vector3.ClampMagnitude(projected, diff.magnitude);
            if (Vector3.Dot(diff.normalized, projected.normalized) < 0f)
            {
                projected *= 0f;
            }
            Vector3 testPoint = projected + node.transform.position;
            if (Vector3.Distance(point, testPoint) < Vector3.Distance(point, closest))
            {
                closest = testPoint;
                // Returns the nearer segment end: on a 10-unit segment, a 4-unit projection keeps
                // this node, and a 7-unit one picks the neighbour.
                if (projected.magnitude < diff.magnitude / 2f)
                {
                    testNode = node;
                }
                else
                {
                    testNode = node.connections[i];
                }
            }
        }

        return new PointAndNode(closest, testNode);
    }

    public class PointAndNode
    {
        public Vector3 point;
        public sMapNode node;
        public PointAndNode(Vector3 point, sMapNode node)
        {
            this.point = point;
            this.node = node;
        }
    }

    /// <summary>
    /// Exhaustive depth-first search over every simple path, tracking visited nodes by hash code.
    /// The cost grows exponentially with graph size, and depth 2000 is the hard stop.
    /// </summary>
    public static List<Link> FindPath(sMapNode start, sMapNode dest, List<int> visited, int depth = 0)
    {
        if (depth > 2000)
        {
            Debug.LogError("Max depth reached :(");
            return new List<Link>() { new Link() };
        }

        List<int> newVisited = new List<int>();
        newVisited.AddRange(visited);
        newVisited.Add(start.GetHashCode());

        List<Link>[] routes = new List<Link>[start.connections.Count];

        for (int i = 0; i < start.connections.Count; i++)
        {
            sMapNode next = start.connections[i];
            if (newVisited.Contains(next.GetHashCode())) {
                continue;
			}

            routes[i] = new List<Link>() { new Link(start, next) };
            if (next != dest)
            {
                routes[i].AddRange(FindPath(next, dest, newVisited, depth + 1));
            }
        }

        // The infinite-length sentinel lets any finished route win. Dead ends also return it, so
        // routes that never reach dest sum to infinity and lose.
        List<Link> shortest = new List<Link>() { new Link() };
        for (int i = 0; i < routes.Length; i++)
        {
            if (routes[i] == null)
                continue;

            if (PathLength(routes[i]) < PathLength(shortest))
            {
                shortest = routes[i];
            }
        }
        
        return shortest;
    }
	
	public List<Link> FindPath(sMapNode start, sMapNode dest) {
		for (int i = 0; i < nodes.Length; i++) {
			nodes[i].previous = null;
			nodes[i].distance = Mathf.Infinity;
			nodes[i].explored = false;
		}

		start.distance = 0;
		start.previous = start;

		sMapNode current = FindNextNode();
		
		// Dijkstra's search with a linear scan for the next node. dest must be in nodes, or the
		// scan runs out of unexplored nodes and current becomes null.
		while (current != dest) {
			UpdateDistances(current);
			current.explored = true;
			current = FindNextNode();
		}

		List<Link> path = new List<Link>();
		sMapNode node = dest;
		while (node != start) {
			// A node with no predecessor was never reached, so the error is logged and the path
			// built so far is returned.
			if (!node.previous) {
				Debug.LogError("no path - " + node.name + " " + node.distance);
				break;
			}
			path.Insert(0, new Link(node.previous, node));
			node = node.previous;
		}

		return path;
	}
	
	public sMapNode FindNextNode() {
		sMapNode closest = null;

		for (int i = 0; i < nodes.Length; i++) {
			if (!nodes[i].explored) {
				// Unexplored nodes at infinite distance are still picked once nothing closer
				// remains. Ties keep the lowest index, and null is returned when all nodes are
				// explored.
				if (closest == null || nodes[i].distance < closest.distance) {
					closest = nodes[i];
				} 
			}
		}

		return closest;
	}
	
	public void UpdateDistances(sMapNode a) {
		for (int i = 0; i < a.connections.Count; i++) {
			sMapNode b = a.connections[i];
			// Relaxes only a's outgoing connections, using straight-line edge length, so one-way
			// links are respected.
			float travelDist = a.distance + Vector3.Distance(a.transform.position, b.transform.position);
			if (travelDist < b.distance) {
				b.previous = a;
				b.distance = travelDist;
			}
		}
	}
	
	public static float PathLength(List<Link> path) {
		float distance = 0f;
		foreach (Link link in path) {
			distance += link.distance;
		}

		return distance;
	}

    [System.Serializable]
    public class Link
    {
        public sMapNode from;
        public sMapNode to;
        public float distance;

        public Link(sMapNode from, sMapNode to)
        {
            this.from = from;
            this.to = to;
            // Length is fixed at construction, so moving a node afterwards does not update
            // existing links.
            distance = Vector3.Distance(from.transform.position, to.transform.position);
        }

        public Link()
        {
            distance = Mathf.Infinity;
        }
    }
}
