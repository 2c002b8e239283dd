/*
 * Moves this object along its local left at a fixed speed and sends it back to an offset start
 * once it is more than end units from where it was placed.
 */
using UnityEngine;

public class TrainPass : MonoBehaviour
{
    public float start = -1000f;
    public float end = 2000f;
    public float startVariation;
    public float speed;

    public Vector3 startPosition;

    private void Start()
    {
        startPosition = transform.position;
        ResetPosition();
    }
    private void Update()
    {
        if (Vector3.Distance(startPosition, transform.position) > end)
        {
            ResetPosition();
        }

        transform.Translate(speed * Time.deltaTime * Vector3.left);
    }
    private void ResetPosition()
    {
        transform.position = startPosition;

        // With the defaults and no variation, the object starts 1000 units toward its local left
        // and resets after travelling another 1000.
        var startDist = start - Random.Range(0, startVariation);
        transform.position += (startDist * transform.right);
    }
}
