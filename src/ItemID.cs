/*
 * Marks a scene object as a pickup carrying the item id that is equipped when it is taken.
 */
using UnityEngine;

public class ItemID : MonoBehaviour
{
    public int id;
}
