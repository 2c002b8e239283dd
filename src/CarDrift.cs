using UnityEngine;

public class CarDrift : MonoBehaviour
{
    public sCarController car;

    private float direction = 1f;
    private float targetDirection = 1f;
    private float timer;
    // Start is called before the first frame update
    void Start()
    {
        timer = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        // Every 10 seconds the target steering flips sign.
        if(Time.time - timer > 10f)
        {
            timer = Time.time;
            targetDirection *= -1f;
        }

        // Eases toward the target at a rate of 4 per second. Throttle stays at full.
        direction = Mathf.Lerp(direction, targetDirection, Time.deltaTime * 4f);

        car.SetInput(new Vector2(direction, 1f));
    }
}
