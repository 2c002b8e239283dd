/*
 * Input callback that loads the next scene in build order once the action is performed and the
 * game is not paused.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class NextScene : MonoBehaviour
{
    public void LoadNextScene(InputAction.CallbackContext context)
    {
        if(!context.performed || PauseSystem.paused)
            return;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex+1);
    }
}
