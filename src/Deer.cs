/*
 * A roadside deer that faces the car or turns its back on it and stays on the terrain. It moves
 * through three states: idle, then alert once the car is within 50 units, then fleeing once it is
 * within 40. Animate sets the flipbook frame to match the state, and fleeing movement starts only
 * when the frame reaches the run cycle at 6. When a fleeing deer falls out of the car camera's
 * view, it moves to a random spawn point at least 200 units from the car and resets to idle.
 */
using UnityEngine;

public class Deer : MonoBehaviour
{
    private FlipBookAnimate anim;
    private sCarController car;
    private int state;
    public Transform spawnpoints;
    public float direction = 1;

    private int frameRate = 6;
    private float frameTimer;

    private float velocity;

    private void Start()
    {
        anim = GetComponentInChildren<FlipBookAnimate>();
        car = FindObjectOfType<sCarController>();

        // Range(0, 2) returns 0 or 1, giving 0*2-1 = -1 or 1*2-1 = 1; -1 makes LookAt point away
        // from the car.
        direction = UnityEngine.Random.Range(0, 2) * 2 - 1;
    }

    private void Update()
    {
        Vector3 dif = car.transform.position - transform.position;
        transform.LookAt(transform.position + dif * direction);

        transform.position = sTerrainHeightSampler.PointOnTerrain(transform.position);

        if (state == 0 && dif.magnitude < 50)
        {
            state = 1;
        }
        if (state == 1 && dif.magnitude < 40)
        {
            state = 2;
        }
        if(state == 2 && anim.frame >= 6)
        {
            velocity += Time.deltaTime * 50;
            velocity = Mathf.Min(velocity, 30);
            // Runs along the deer's right, with a quarter-weighted push away from the car, since
            // dif points from the deer to the car.
            Vector3 dir = transform.right - dif.normalized * 0.25f;
            transform.position += dir * Time.deltaTime * velocity;
        }
        else
        {
            // Speed decays toward zero, so a new flee ramps up again toward the 30 cap at 50 per
            // second.
            velocity = Mathf.Lerp(velocity, 0, Time.deltaTime);
        }

        Animate();

        // The dot product of the camera forward with the car-to-deer vector drops below 0.2 when
        // the deer is roughly beside or behind the camera.
        if (state == 2 && Vector3.Dot(car.carCamera.transform.forward, -dif) < 0.2f)
        {
            // Redraws spawn points until the chosen one is at least 200 units from the car.
            do
            {
            Transform respawn = spawnpoints.GetChild(UnityEngine.Random.Range(0, spawnpoints.childCount));
            transform.position = respawn.position;
            }
            while (Vector3.Distance(transform.position, car.transform.position) < 200);
            transform.position += UnityEngine.Random.insideUnitSphere * 5;
            state = 0;
            direction = UnityEngine.Random.Range(0, 2) * 2 - 1;
        }
    }

    private void Animate()
    {
        // Limits frame steps to frameRate per second; a rate set below applies from the next step.
        if(Time.time - frameTimer < 1f / frameRate)
        {
            return;
        }

        frameTimer = Time.time;

        if (state == 1)
        {
            frameRate = 6;
            
            // Alert plays frames 0 to 4 and holds on 4.
            if(anim.frame < 4)
            {
                anim.frame += 1;
                return;
            }
        }
        else if (state == 2)
        {
            frameRate = 12;
            
            // Fleeing advances up to frame 6, then loops frames 6 to 11; Update holds movement
            // until frame 6.
            if (anim.frame < 6)
            {
                anim.frame += 1;
                return;
            }
            else 
            {
                anim.frame++;
                if(anim.frame > 11)
                {
                    anim.frame = 6;
                }
            }
        }
        else
        {
            // Idle steps the frames back to 0 one at a time.
            frameRate = 6;
            if (anim.frame > 0)
            {
                anim.frame--;
            }
        }
    }
}
