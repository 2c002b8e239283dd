using UnityEngine;

/// <summary>
/// One end of a door pair (a shop entrance and its way out). The player uses it through an
/// interaction point named label; DoToggle sends an object through to the end it is farther
/// from, keeping its pose relative to the door.
/// </summary>
public class sTeleporter : MonoBehaviour
{
    public string label;
    public sTeleporter link;

    sCharacterController player;

    void Start()
    {
        player = FindFirstObjectByType<sCharacterController>();

        InteractionPoint action = gameObject.AddComponent<InteractionPoint>();
        action.listener = gameObject;
        action.callback = "Use";
        // The point shows its object's name.
        gameObject.name = label;
    }

    void Use()
    {
        DoToggle(player.gameObject);
    }

    public void DoToggle(GameObject traveller)
    {
        Transform from = transform;
        Transform to = link.transform;
        if (Vector3.Distance(traveller.transform.position, to.position) < Vector3.Distance(traveller.transform.position, from.position))
        {
            from = link.transform;
            to = transform;
        }

        Vector3 position = to.TransformPoint(from.InverseTransformPoint(traveller.transform.position));
        Quaternion rotation = to.rotation * Quaternion.Inverse(from.rotation) * traveller.transform.rotation;
        traveller.transform.SetPositionAndRotation(position, rotation);
    }
}
