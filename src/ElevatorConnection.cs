/*
 * Carries the player between scenes through elevators. ExitElevator stores a fromElevator flag in
 * InterSceneData and loads nextScene. On arrival, Start reads the flag and clears it. After two
 * frames it places the car at carSpawnpoint and the character and camera at this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ElevatorConnection : MonoBehaviour
{
    public int nextScene;

    private sCarController car;
    private sCharacterInteraction guy;

    private bool loadingNextScene;

    public Transform carSpawnpoint;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        guy = FindObjectOfType<sCharacterInteraction>();
        car = guy.car;

        var fromElevator = InterSceneData.GetBool("fromElevator", false);
        if(fromElevator)
        {
            sEasyRally.dontStartOpen = true;
        }

        Vector3 carPosition = carSpawnpoint.position;

        // Two frames pass before any repositioning; the spawn position is read before the wait.
        yield return null;
        yield return null;

       if (fromElevator)
        {
            InterSceneData.SetBool("fromElevator", false);

            guy.car.transform.position = carPosition;
            guy.car.rb.position = carPosition;
            guy.car.rb.linearVelocity = Vector3.zero;

            guy.SetActive(true);

            guy.GetComponent<sCharacterController>().MoveTo(transform.position);

            guy.cam.transform.position = transform.position;
        }
    }

    public void ExitElevator()
    {
        // loadingNextScene makes repeated calls do nothing, so the flag is set and the load is
        // requested once.
        if (loadingNextScene)
            return;

        loadingNextScene = true;

        InterSceneData.SetBool("fromElevator", true);

        SceneTransition.LoadScene(nextScene);
    }
}
