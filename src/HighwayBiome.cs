/*
 * Picks which biome's scenery a highway piece shows, then enables only that biome's left or right
 * variant, depending on whether the piece is mirrored on x. The static clock carries the chosen
 * index from one instance to the next, so consecutive pieces share a biome until a 15% roll
 * changes it.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.SceneManagement;

public class HighwayBiome : MonoBehaviour
{
    [System.Serializable]
    public class Biome
    {
        public string name;
        public GameObject leftVariant;
        public GameObject rightVariant;
    }

    public List<Biome> biomes;
    public GameObject leftVariant;
    public GameObject rightVariant;

    private IEnumerator Start()
    {
        yield return null;

        // The index is read before the roll, so a reroll only affects pieces that start
        // afterwards; values out of range are clamped, but the list must hold at least one biome.
        currentIndex = clock;
        if (Random.Range(0, 100) < 15) // 15% chance to change
            clock = Random.Range(0, biomes.Count);

        // Disable all others first
        Biome activeBiome = biomes[Mathf.Clamp(currentIndex, 0, biomes.Count - 1)];
        for (int i = 0; i < biomes.Count; i++)
        {
            // Compared by reference. The active biome's variants are set by the mirror below.
            if (biomes[i] != activeBiome)
            {
                biomes[i].leftVariant.SetActive(false);
                biomes[i].rightVariant.SetActive(false);
            }
        }

        // Enable the correct left/right variant based on lane mirror
        if (transform.localScale.x < 0)
        {
            leftVariant.SetActive(true);
            rightVariant.SetActive(false);
            activeBiome.leftVariant.SetActive(true);
            activeBiome.rightVariant.SetActive(false);
        }
        else
        {
            leftVariant.SetActive(false);
            rightVariant.SetActive(true);
            activeBiome.leftVariant.SetActive(false);
            activeBiome.rightVariant.SetActive(true);
        }
    }

    void Update()
    {
    }

    public static int clock = 0;
    public int currentIndex = 0;
}
