/*
 * Skins an NPC from its npcIndex entry in sNPCInformation and keeps its head turned toward the
 * player. A negative npcIndex keeps the inspector texture and skips the death check.
 */
using UnityEngine;

public class sNPCAppearence : MonoBehaviour
{
    [SerializeField]
    private Transform head;
    [SerializeField]
    private Transform body;
    private sCarController car;
    private sCharacterController guy;
    [Space]
    public bool changeTexture = true;
    [Space]
    public Texture texture;
    public int npcIndex;
    private sNPCInformation info;
    private Animator anim;

    // Start is called before the first frame update
    void Start()
    {
        car = FindAnyObjectByType<sCarController>();
        guy = FindAnyObjectByType<sCharacterController>();
        anim = GetComponent<Animator>();
        info = FindObjectOfType<sNPCInformation>();
        if (changeTexture)
        {
            sNPCInformation npcs = FindObjectOfType<sNPCInformation>();
            if (npcIndex >= 0)
            {
                texture = npcs.npcData[npcIndex].texture;
            }
            // Renderer.material gives this renderer its own material instance, so the texture
            // change stays on this NPC.
            head.GetComponentInChildren<Renderer>().material.SetTexture("_BaseMap", texture);
            body.GetComponent<Renderer>().material.SetTexture("_BaseMap", texture);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(npcIndex >= 0)
        {
            // A dead NPC or the shutdown ending disables the animator and skips head tracking
            // while either condition holds.
            if (info.IsDead(npcIndex) || EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
            {
                anim.enabled = false;
                return;
            }
        }

        // On foot the head aims one unit above the character; otherwise it aims at the car's
        // origin.
        if (car.GuyActive)
        {
            head.LookAt(guy.transform.position + Vector3.up);
        }
        else
        {
            head.LookAt(car.transform);
        }
    }
}
