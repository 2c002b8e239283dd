/*
 * Randomly disables items at start. With onlyOne, every item except one random choice is disabled,
 * and that one survives with probability chance. Otherwise each item survives independently with
 * probability chance.
 */
using UnityEngine;

public class sRandomSpawn : MonoBehaviour
{
    public GameObject[] items;

    [Range(0f, 1f)]
    public float chance;
    public bool onlyOne;

    void Start()
    {
        if (onlyOne)
        {
            int chosenOne = Random.Range(0, items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                if (items[chosenOne] != items[i]) items[i].SetActive(false);
            }
            if (Random.Range(0f, 1f) > chance) items[chosenOne].SetActive(false);
        }
        else
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (Random.Range(0f, 1f) > chance) items[i].SetActive(false);
            }
        }
    }
}
