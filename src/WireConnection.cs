/*
 * Draws sagging power-line wires between connection points. After a start delay, each point draws
 * wires to the points in connections, or finds the nearest eligible point, lists it and draws one
 * wire. Buildings connect last and switch on the target's transformer, which every point hides at
 * start. Each wire is a child LineRenderer with an optional PowerlineWobble.
 */
using UnityEngine;

public class WireConnection : MonoBehaviour
{
    public bool isBuilding;
    public GameObject transformer;

    [Space]
    public Material wireMaterial;
    public AnimationCurve wireCurve;
    public float hangHeight;
    public int level;
    public bool useZ = false;

    public int segments = 5;

    [Space]
    public float distanceCutoff = 40f;  // in meters

    public bool doWobble = true;

    [Space]

    public System.Collections.Generic.List<WireConnection> connections;

    private void Start()
    {
        if (!isBuilding)
        {
            if (!useZ)
            {
                // The delay is the distance from x 500 over 500: x 500 waits 0 s, x 0 or 1000
                // waits 1 s. Points nearer the middle link first, which matters because a
                // non-building point refuses targets that already have connections.
                Invoke("FormConnections", Mathf.Abs((transform.position.x - 500) / 500));
            }
            else
            {
                Invoke("FormConnections", Mathf.Abs((transform.position.z - 500) / 500));
            }
        }
        else
        {
            // Buildings wait 3 s, longer than any pole between x -1000 and 2000.
            Invoke("FormConnections", 3);
        }

        if (transformer != null)
        {
            transformer.SetActive(false);
        }
    }

    private void FormConnections()
    {
        if (connections.Count == 0)  // form new connection
        {
            var connection = GetClosestConnection();

            if (connection)
            {
                // Listing the target here makes this point ineligible as a target for later
                // non-building searches.
                connections.Add(connection);
                CreateWire(connection.transform.position);

                if (isBuilding && connection.transformer != null)
                {
                    connection.transformer.SetActive(true);
                }
            }
        }
        else  // form from stored connections
        {
            for (var i = 0; i < connections.Count; i++)
            {
                CreateWire(connections[i].transform.position);
            }
        }
    }
    private void CreateWire(Vector3 other)
    {
        // The sag grows by up to 0.2 with each wire this point draws, so wires from one point do
        // not coincide.
        hangHeight += Random.Range(0f, 0.2f);

        var wireObject = new GameObject("wire");

        wireObject.transform.position = this.transform.position;
        wireObject.transform.parent = this.transform;
        wireObject.transform.LookAt(other);

        var lineRenderer = wireObject.AddComponent<LineRenderer>();

        lineRenderer.material = wireMaterial;
        lineRenderer.startWidth = 0.15f;

        var offset = other - transform.position;
        lineRenderer.positionCount = segments + 1;

        // add line segments
        for (var i = 0; i < segments; i++)
        {
            // Points 0 to segments-1 are evenly spaced along the straight line: with 5 segments
            // they sit at 0, 0.2, and so on up to 0.8 of the way, and the last point lands exactly
            // on the target.
            var v = transform.position + (offset.normalized * (offset.magnitude / (segments)) * i);
            // The drop is the full hangHeight where the curve is 0 and nothing where it is 1.
            v += (1 - wireCurve.Evaluate(1f * i / segments)) * hangHeight * Vector3.down;
            lineRenderer.SetPosition(i, v);
        }
        lineRenderer.SetPosition(segments, other);

        // wiggle

        if (doWobble)
        {
            var wobble = wireObject.AddComponent<PowerlineWobble>();
            wobble.wireCurve = this.wireCurve;
        }
    }
    private WireConnection GetClosestConnection()
    {
        WireConnection closest = null;
        // Starting at the cutoff means only targets closer than distanceCutoff can win.
        var closestDist = distanceCutoff;

        var connections = GameObject.FindObjectsOfType<WireConnection>();
        for (var i = 0; i < connections.Length; i++)
        {
            if (!isBuilding)
                if (level != connections[i].level)
                    continue;
            // A shared parent excludes this point itself and any sibling under the same parent.
            if (transform.parent == connections[i].transform.parent)  // no self connectioning
                continue;
            if (connections[i].isBuilding)  // building is always first and is thus the reciever
                continue;
            if (!isBuilding)
                if (connections[i].connections.Count > 0)  // dont join connections that already have connections
                    continue;

            var dist = Vector3.Distance(connections[i].transform.position, this.transform.position);
            if (dist > distanceCutoff)  // cutoff
                continue;

            // A target that already lists this point is skipped, so a pair is not wired again from
            // the other end.
            if (dist < closestDist && !connections[i].connections.Contains(this))
            {
                closest = connections[i];
                closestDist = dist;
            }
        }

        return closest;
    }
}
