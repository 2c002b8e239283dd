/*
 * Moves an object along a simple projectile path with gravity and spin, and bounces it off the
 * terrain height from sTerrainHeightSampler, without a Rigidbody.
 */
using UnityEngine;

public class sSimplePhysics : MonoBehaviour {

    public Vector3 velocity;

    public float gravity = 1f;
    public float bounce = 0.5f;
    public float friction = 0.5f;
    public float rotationVelocity = 1f;

    void Start() {

    }

    void Update() {

        // Gravity is applied in two half steps around the move, so the position uses the frame's
        // average velocity; with gravity 1 and dt 0.1, 0.05 is taken off before and after.
        velocity += Vector3.up * -gravity / 2f * Time.deltaTime;
        transform.position += Time.deltaTime * velocity;
        velocity += Vector3.up * -gravity / 2f * Time.deltaTime;

        transform.Rotate(Vector3.up, rotationVelocity * Time.deltaTime);

        DoCollision();

    }

    void DoCollision() {

        float height = sTerrainHeightSampler.Sample(transform.position);

        // The bottom is y minus half the y scale. On contact the object snaps up, vertical speed
        // turns upward scaled by bounce (-4 becomes 2 at 0.5), and horizontal speed and spin are
        // damped by friction.
        if (transform.position.y - transform.localScale.y / 2f < height) {

            transform.position = new Vector3(transform.position.x, height + transform.localScale.y / 2f, transform.position.z);

            velocity.y = Mathf.Abs(velocity.y) * bounce;
            velocity.x *= friction;
            velocity.z *= friction;
            rotationVelocity *= friction;

        }

    }

}
