/*
 * Shows a reset control prompt after the player has held forward or back input for over three
 * seconds while the car barely moves or moves against that input.
 */
using UnityEngine;

public class ResetHint : MonoBehaviour
{
    private sHUD hud;
    private sCarController car;
    private MiniRenderer R;
    private float timer;

    // Start is called before the first frame update
    void Start()
    {
        car = FindObjectOfType<sCarController>();
        hud = FindObjectOfType<sHUD>();
        R = hud.GetComponent<MiniRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (GiveResetHint())
        {

            hud.controls.DrawControl(R, 8, R.width / 2, R.height - 12);
        }
    }

    private bool GiveResetHint()
    {
        bool slow = car.rb.linearVelocity.magnitude < 1;
        bool boostDir = Mathf.Abs(car.input.y) > 0;

        if (boostDir)
        {
            // A negative dot product between velocity and the input-signed forward means the car
            // travels opposite to the input, which also counts as stuck.
            slow = Vector3.Dot(car.rb.linearVelocity.normalized, (car.input.y * car.transform.forward).normalized) < 0 || slow;
        }

        if (slow && boostDir)
        {
            timer += Time.deltaTime;
        }
        else
        {
            timer -= Time.deltaTime;
        }
        // Capping at 6 means the hint clears at most three seconds after input stops, as the timer
        // falls from 6 to 3 at one unit per second.
        timer = Mathf.Clamp(timer, 0, 6);

        if (timer > 3f)
        {
            return true;
        }

        return false;
    }
}
