/*
 * Each frame, counts how many of the player's equipped body and head cosmetics appear in
 * validItems and sends that count times buffPerItem to the day-night cycle as a temperature buff.
 */
using UnityEngine;

public class sClothingWarmth : MonoBehaviour
{
    private sDayNightCycle sky;
    private sCosmeticInfo cosmetics;
    public float buffPerItem;
    public int[] validItems;
    void Start()
    {
        sky = FindFirstObjectByType<sDayNightCycle>();
        cosmetics = FindFirstObjectByType<sCosmeticInfo>();
    }

    void Update()
    {
        sky.SetTemperatureBuff(CheckEquiped());
    }

    float CheckEquiped()
    {
        int equiped = 0;

        for (int i = 0; i < validItems.Length; i++)
        {
            // A duplicated id in validItems counts twice, so with buffPerItem 1.5 it alone gives
            // 3.
            if (validItems[i] == cosmetics.playerEquipedBody) equiped++;
            if (validItems[i] == cosmetics.playerEquipedHead) equiped++;
        }

        return equiped * buffPerItem;
    }
}
