using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Drives the car along navigation.currentPath by feeding it input each frame. This object is moved
/// onto the node being steered at. Also flips the headlights at dusk and dawn.
/// </summary>
public class sAutopilot : MonoBehaviour
{
    public float speed = 0.75f;
    public float speedThreashold = 15;
    public float turnSpeed = 15;
    public float overThreasholdSpeed = 0.2f;
    public sPathFinder navigation;
    sCarController car;

    public bool autoPilotEnabled = false;
    public bool togglable = false; // toggles if the semicolon key is pressed
    bool dark;

    sDayNightCycle cycle;

    public float resetTimer = 0;
    // Start is called before the first frame update
    void Start()
    {
        // The car comes from navigation, so navigation must be set before Start.
        car = navigation.car; // extracts car
        cycle = FindAnyObjectByType<sDayNightCycle>();
        dark = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (togglable && Input.GetKeyDown(KeyCode.Semicolon)) autoPilotEnabled = !autoPilotEnabled;

        if (!autoPilotEnabled) return; // if the autopilot is not enabled, skip

        DoAutopilot();

        // With time in 0..1, alpha peaks at 1 at 0.5 and drops to 0 at both ends. For example,
        // time 0.2 gives 0.4, which counts as dark.
        float alpha = 1 - Mathf.Abs(cycle.time * 2 - 1);

        // if it becomes very dark, toggle the headlights (but only once)
        if (alpha < 0.5f && !dark)
        {
            // Toggle flips the current state, so this flag is what limits it to one flip per
            // transition. Exactly 0.5 changes nothing.
            dark = true;
            car.headlights.Toggle();
            return;
        }

        // if it is light, toggle the headlights (but only once)
        if (alpha > 0.5f && dark)
        {
            dark = false;
            car.headlights.Toggle();
            return;
        }
    }

    void DoAutopilot()
    {
        // currentPath needs at least one link. With only one, 1 % Count wraps back to index 0.
        sPathFinder.Link path = navigation.currentPath[0];
        sMapNode node = path.from;

        // close to the next node, so steer towards it and look at the following link
        if (Vector3.Distance(car.transform.position, path.to.transform.position) < path.distance + 6)
        {
            // Within the link's distance plus 6 of its end node, steer at that node and use the
            // next link.
            node = path.to;
            path = navigation.currentPath[1 % navigation.currentPath.Count];
        }

        transform.position = node.transform.position;

        Vector3 headingToNextNode = path.from.transform.position - car.transform.position;
        Vector3 heading = headingToNextNode.normalized;

        float totalAngle = 0;
        int counter = 0;
        // Averages the angle over every ordered pair of connection directions, self-pairs (0°)
        // included, so counter is n². For example, two opposite roads give (0+180+180+0)/4 = 90,
        // so dif is 0.25. With no connections this is 0/0, which is NaN.
        for (int i = 0; i < node.connections.Count; i++)
        {
            for (int j = 0; j < node.connections.Count; j++)
            {
                Vector3 v1 = (node.connections[i].transform.position - node.transform.position).normalized;
                Vector3 v2 = (node.connections[j].transform.position - node.transform.position).normalized;

                totalAngle += Vector3.Angle(v1,v2);
                counter++;
            }
        }
        totalAngle /= counter;

        float dif = totalAngle / 180;
        dif *= dif;

        float speedLimit = speedThreashold;
        // Near a node the limit runs from turnSpeed (dif 0) to speedThreashold (dif 1). At dif
        // 0.25 it is turnSpeed plus a quarter of the gap.
        if (Vector3.Distance(car.transform.position, node.transform.position) < 20 && navigation.currentPath.Count > 1) speedLimit = turnSpeed + (speedThreashold-turnSpeed) * dif; // multiply on the turniness of the intersection

        car.SetBreaking(false); // currently, the air brake bugs it out because the limit is too low
        float targetSpeed = speed;
        if (car.rb.linearVelocity.magnitude > speedLimit) targetSpeed = overThreasholdSpeed; // no gas if over the threashold
        // True when velocity is within about 60° of the heading to path.from. The corner overrides
        // below are then skipped.
        bool aboutToCrash = Vector3.Dot(car.rb.linearVelocity.normalized, -heading) < -0.5f; // makes sure no to move away when about to crash

        // if airborne, make sure it lands right
        if (car.Airbourne())
        {
            // Maps pitch from -180..180 to throttle 0..1. Level flight gives 0.5.
            float targetAngle = Vector3.SignedAngle(car.transform.up, Vector3.up, car.transform.right);

            targetSpeed = Mathf.InverseLerp(-180, 180, targetAngle);
        }

        Vector2 input = new Vector2(0, targetSpeed);

        Vector3 inputHeading = node.transform.position - car.transform.position;
        float angle = Vector3.SignedAngle(car.transform.forward, inputHeading, car.transform.up);

        // 5° dead zone. At 40° or more, steering reaches full lock after the clamp.
        if (Mathf.Abs(angle) > 5) input.x = angle / 40;

        // checks to the sides
        if (!NavigationCast(3.5f, 5)) input.x += -0.3f;
        if (!NavigationCast(-3.5f, 5)) input.x += 0.3f;

        // checks slightly more in the corners
        bool rightForward = !NavigationCast(2.5f, 4);
        bool leftForward = !NavigationCast(-2.5f, 4);
        if (!aboutToCrash && rightForward && !leftForward) input.x = -0.6f;
        if (!aboutToCrash && leftForward && !rightForward) input.x = 0.6f;

        // && binds first: the timer counts when slow, or when both forward corners are off road.
        // It is cleared only when moving with a corner on road. At exactly 0.5 it is left alone.
        if (car.rb.linearVelocity.magnitude < 0.5f || rightForward && leftForward) // the second condition help prevent getting stuck on a corner
        {
            resetTimer += Time.deltaTime;
        }
        else if (car.rb.linearVelocity.magnitude > 0.5f)
        {
            if (!rightForward || !leftForward) resetTimer = 0;
        }

        // Gives up and resets after 5 s on the ground, or 6 s airborne.
        if (resetTimer > (car.Airbourne() ? 6 : 5)) navigation.ResetCar();

        // obstacles

        if (!ObstacleCast(1f)) input.x += 0.2f;
        if (!ObstacleCast(2f)) input.x += 0.4f;
        if (!ObstacleCast(3f)) input.x += 0.6f;

        if (!ObstacleCast(-1f)) input.x += -0.2f;
        if (!ObstacleCast(-2f)) input.x += -0.4f;
        if (!ObstacleCast(-3f)) input.x += -0.6f;

        // clamp after all that
        input.x = Mathf.Clamp(input.x, -1, 1);

        car.SetInput(input);
    }

    /// <summary>
    /// True if anything outside the Car layer lies along the ray. Its length is sqrt(distance² +
    /// offset²) from the car's origin.
    /// </summary>
    bool ObstacleCast(float offset, float distance = 4)
    {
        Vector3 origin = car.transform.position;
        Vector3 direction = car.transform.forward * distance + car.transform.right * offset;

        bool blocked = Physics.Raycast(origin, direction, out RaycastHit hit, direction.magnitude, ~LayerMask.GetMask("Car"));

        Debug.DrawRay(origin, direction, blocked ? Color.white : Color.red);
        return blocked;
    }

    bool NavigationCast(float offset, float distance=5)
    {
        // Starts 4 above a point ahead and casts 8 down, so road within 4 above or below that
        // point counts.
        Vector3 origin = car.transform.position + car.transform.forward * distance + car.transform.right * offset + Vector3.up*4;
        Vector3 direction = Vector3.down * 8;

        bool onRoad = Physics.Raycast(origin, direction, out RaycastHit hit, direction.magnitude, LayerMask.GetMask("Road"));

        Debug.DrawRay(origin, direction, onRoad ? Color.white : Color.red);
        return onRoad;
    }
}
