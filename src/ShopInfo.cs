/*
 * Ties a shop object to the map node on the same GameObject and sets the entrance teleporter's
 * label to this object's name.
 */
using UnityEngine;

public class ShopInfo : MonoBehaviour
{
    public sTeleporter shopEntrance;
    public int shopKeeperIndex;

    [Header("Payloads")]
    public GameObject[] payloads;
    public int[] payloadIndexes;

    [HideInInspector] public sMapNode node;

    private void Awake()
    {
        node = GetComponent<sMapNode>();
        if (shopEntrance != null)
            shopEntrance.label = name;
    }
}
