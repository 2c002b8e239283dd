/*
 * Tracks which snowcats the player has found and which bobblehead is shown on the car, saving both
 * through sSaveSystem. Found flags are stored under cats as a string of 0s and 1s, one character
 * per snowcat. Each found snowcat makes the bobble with the same index visible. Start attaches an
 * InteractionPoint to every snowcat and bobble, with a callback naming EnableSnowcat or
 * EnableBobble. Those methods pick the object nearest the player and update the saved display
 * index.
 */
using UnityEngine;

public class SnowcatManager : MonoBehaviour
{
    public GameObject[] bobbles;
    public GameObject[] snowcats;
    [Space]
    public Texture[] npcTextures;
    public GameObject carDisplayBobble;
    [HideInInspector]
    public bool[] snowcatsActive;
    public int displayBobble;

    private sCharacterInteraction guy;

    [Space]
    public AudioSource source;
    public AudioClip setBobble;
    public AudioClip clearBobble;
    public AudioClip newBobble;

    private void Start()
    {
        // get save

        GetSnowcatsActive();

        // Each bobble takes the npcTextures entry with its own index, so that array needs at least
        // as many textures as there are bobbles.
        for (var i = 0; i < bobbles.Length; i++)
        {
            SetBobbleTexture(i, bobbles[i]);
        }
        SetBobbles();
        SetupActionPoints();

        // configure

        displayBobble = sSaveSystem.GetInt("displayBobble", -1);
        SetDisplayBobble(displayBobble);

        // The player is looked up last because it is used only from the interaction callbacks,
        // which run after Start.
        guy = GameObject.FindObjectOfType<sCharacterInteraction>();
    }
    private void Update()
    {
    }
    private void GetSnowcatsActive()
    {
        // Character i is read for every snowcat, so the stored string needs at least
        // snowcats.Length characters; any character other than 1 counts as not found.
        var saveString = sSaveSystem.GetString("cats", "0000000000000");

        snowcatsActive = new bool[snowcats.Length];

        for (var i = 0; i < snowcatsActive.Length; i++)
        {
            snowcatsActive[i] = (saveString[i] == '1');
        }
    }
    private void SaveSnowcatData()
    {
        var saveStr = "";

        // Writes one character per snowcat in index order, matching what GetSnowcatsActive reads
        // back.
        for (var i = 0; i < snowcatsActive.Length; i++)
        {
            if (snowcatsActive[i]) saveStr += "1";
            else saveStr += "0";
        }

        sSaveSystem.SetString("cats", saveStr);
    }
    private void SetupActionPoints()
    {
        // Snowcat and bobble points share the index i, so bobbles must be at least as long as
        // snowcats; a null snowcat slot still gets its bobble point.
        for (var i = 0; i < snowcats.Length; i++)
        {
            if (snowcats[i] != null)
            {
                MakeActionPoint(snowcats[i], "EnableSnowcat");
            }

            MakeActionPoint(bobbles[i], "EnableBobble");
        }
    }
    private void SetBobbleTexture(int index, GameObject bobble)
    {
        var meshRenderers = bobble.GetComponentsInChildren<MeshRenderer>();

        foreach (var meshRenderer in meshRenderers)
        {
            meshRenderer.material.SetTexture("_BaseMap", npcTextures[index]);
        }
    }
    private void SetBobbles()
    {
        for (var i = 0; i < bobbles.Length; i++)
        {
            if (snowcatsActive[i])
                bobbles[i].SetActive(true);
            else
                bobbles[i].SetActive(false);
        }
    }
    private void MakeActionPoint(GameObject snowcat, string callback)
    {
        var ip = new GameObject("check").AddComponent<InteractionPoint>();

        ip.transform.parent = snowcat.transform;
        ip.transform.localPosition = Vector3.zero;
        ip.listener = this.gameObject;
        ip.callback = callback;
        ip.icon = new Rect(80, 32, 12, 12);
        ip.useIcon = true;
    }

    // -1 if closest not found
    private int ClosestIndex(GameObject[] objects)
    {
        var index = -1;

        // Null slots are skipped; with distances null, 5 and 3 the index moves to 1, then to 2.
        for (var i = 0; i < objects.Length; i++)
        {
            if (objects[i] == null) continue;

            if (index < 0) index = i;
            else
            {
                var closestDist = Vector3.Distance(objects[index].transform.position, guy.transform.position);
                if (Vector3.Distance(objects[i].transform.position, guy.transform.position) < closestDist)
                {
                    index = i;
                }
            }
        }

        return index;
    }
    private void SetDisplayBobble(int index)
    {
        displayBobble = index;
        // Every change is saved at once, including -1, which hides the car bobble.
        sSaveSystem.SetInt("displayBobble", displayBobble);

        if (displayBobble >= 0)
        {
            carDisplayBobble.SetActive(true);
            SetBobbleTexture(index, carDisplayBobble);
        }
        else
        {
            carDisplayBobble.SetActive(false);
        }
    }
    private void EnableBobble()
    {
        var index = ClosestIndex(bobbles);

        if (index < 0) return;

        if (displayBobble == index)  // same one -> remove display bobble
        {
            index = -1;
            source.PlayOneShot(clearBobble);
        }
        else
        {
            source.PlayOneShot(setBobble);
        }

        SetDisplayBobble(index);
    }
    private void EnableSnowcat()
    {
        var index = ClosestIndex(snowcats);

        if (index < 0) return;

        // A first find sets the flag, shows the bobble and saves; finding it again only plays the
        // set sound.
        if (!snowcatsActive[index])
        {
            snowcatsActive[index] = true;
            SetBobbles();
            SaveSnowcatData();
            source.PlayOneShot(newBobble);
            guy.hud.DisplayText("bobblehead found", 2f);
        }
        else
        {
            source.PlayOneShot(setBobble);
        }

        // Either way, the found snowcat's bobble becomes the car display, since the snowcat index
        // doubles as the bobble index.
        SetDisplayBobble(index);
    }
}
