using UnityEngine;

/// <summary>
/// The game on an arcade cabinet. While isSelected, player 0's input runs in menu mode so the
/// game's buttons (btn, btnp) are read; score is compared with defaultScore for the prize.
/// </summary>
public class sMiniGame : MonoBehaviour
{
    public bool isSelected;
    public int score;
    public int defaultScore;

    bool wasSelected;

    void Update()
    {
        // Set only on a change, so other users of menu mode are not overridden.
        if (isSelected == wasSelected)
            return;
        wasSelected = isSelected;
        sInputManager.players[0].menuInput = isSelected;
    }
}
