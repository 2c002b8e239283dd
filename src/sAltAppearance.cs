/*
 * Swaps a character's look for alternate parts. Start sets the ragdoll prefab to the alternate,
 * hides the original hand, head, torso and steering-hand meshes, parents each alternate part onto
 * its original at zero local offset so it follows it, and sets the horn clip on the first
 * Headlights found. UndoChange shows the originals again and hides the alternates.
 */
using UnityEngine;

public class sAltAppearance : MonoBehaviour
{
    public GameObject altRagdoll;
    public sCharacterInteraction guy;
    public sCharacterRagdoll ragdoll;

    public Transform guyHandLeft;
    public Transform guyHandRight;
    public Transform guyHead;
    public Transform guyTorso;

    [Space]
    public Transform altHandLeft;
    public Transform altHandRight;
    public Transform altHead;
    public Transform altTorso;

    [Space]
    public Transform steeringLeftHand;
    public Transform steeringRightHand;
    public Transform altSteeringLeftHand;
    public Transform altSteeringRightHand;

    public AudioClip horn;
    // Start is called before the first frame update
    void Start()
    {
        // Without a character set, nothing is swapped.
        if(guy == null)
        {
            return;
        }

    
        ragdoll.ragdollPrefab = altRagdoll;

        DisableMeshRenderer(guyHandLeft);
        DisableMeshRenderer(guyHandRight);
        DisableMeshRenderer(guyHead);
        DisableMeshRenderer(guyTorso);
        DisableMeshRenderer(steeringLeftHand);
        DisableMeshRenderer(steeringRightHand);

        AttachTransform(guyHandLeft, altHandLeft);
        AttachTransform(guyHandRight, altHandRight);
        AttachTransform(guyHead, altHead);
        AttachTransform(guyTorso, altTorso);
        AttachTransform(steeringLeftHand, altSteeringLeftHand);
        AttachTransform(steeringRightHand, altSteeringRightHand);

        FindFirstObjectByType<Headlights>().horn = horn;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The alternates stay parented to the originals; only their meshes are hidden, and the
    /// alternate torso object is also deactivated.
    /// </summary>
    public void UndoChange()
    {
        EnableMeshRenderer(guyHandLeft);
        EnableMeshRenderer(guyHandRight);
        EnableMeshRenderer(guyHead);
        EnableMeshRenderer(guyTorso);
        EnableMeshRenderer(steeringLeftHand);
        EnableMeshRenderer(steeringRightHand);

        DisableMeshRenderer(altHandLeft);
        DisableMeshRenderer(altHandRight);
        DisableMeshRenderer(altHead);
        DisableMeshRenderer(altTorso);
        DisableMeshRenderer(altSteeringLeftHand);
        DisableMeshRenderer(altSteeringRightHand);
        altTorso.gameObject.SetActive(false);
    }

    /// <summary>
    /// A missing original leaves that alternate where it was.
    /// </summary>
    void AttachTransform(Transform original, Transform alternate)
    {
        if (original == null)
        {
            return;
        }
        // With zero local position and rotation, the alternate part moves and turns with the
        // original's bone.
        alternate.parent = original;
        alternate.transform.localPosition = Vector3.zero;
        alternate.transform.localRotation = Quaternion.identity;
    }

    void DisableMeshRenderer(Transform part)
    {
        part.GetComponent<MeshRenderer>().enabled = false;
    }

    void EnableMeshRenderer(Transform part)
    {
        part.GetComponent<MeshRenderer>().enabled = true;
    }
}
