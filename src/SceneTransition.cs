using UnityEngine.SceneManagement;

/// <summary>
/// The scene change used by menus, elevators, scene connections, the credits and the train intro.
/// It leaves coroutines and the pause state as they are; callers that need the game unpaused do
/// that first.
/// </summary>
public static class SceneTransition
{
    public static void LoadScene(int buildIndex)
    {
        SceneManager.LoadScene(buildIndex);
    }
}
