/*
 * Plays one of two roles, chosen by coneSpawner. A spawner creates a physics copy when it is
 * disabled, unless the scene is unloading. A copy flies under hand-rolled gravity and is destroyed
 * after 3 seconds.
 */
using UnityEngine;

public class sConePhysics : MonoBehaviour
{
    public bool coneSpawner;
    public GameObject coneWithPhysics;
    private Vector3 velocity;
    private Vector3 angularVelocity;
    void Start()
    {
        if (coneSpawner) return;
        // The integer overload of Random.Range gives whole horizontal speeds from -5 to 4, plus 7
        // upward.
        velocity = new Vector3(Random.Range(-5, 5), 7, Random.Range(-5, 5));
        angularVelocity = Random.insideUnitSphere * 360;
        Destroy(gameObject, 3);
    }

    void Update()
    {
        if (coneSpawner) return;
        velocity.y -= 9.8f * Time.deltaTime;
        transform.position = transform.position + velocity * Time.deltaTime;
        transform.localEulerAngles = transform.localEulerAngles + angularVelocity * Time.deltaTime;
    }
    private void OnDisable()
    {
        if (!coneSpawner) return;
        if (!gameObject.scene.isLoaded) return;
        Instantiate(coneWithPhysics, transform.position, transform.rotation);
    }
}
