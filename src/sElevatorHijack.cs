using UnityEngine;

public class sElevatorHijack : MonoBehaviour
{
    public ElevatorConnection elevator;
    public int nextScene;
    // Start is called before the first frame update
    void Start()
    {
        // Overrides the elevator's destination scene once, on Start.
        elevator.nextScene = nextScene;
    }

}
