/*
 * Knocks down trees in front of the car's bar by testing a thin box each frame for colliders
 * tagged Tree. Each tree found is hidden and replaced by a physics copy. The copy is pushed along
 * the bar's forward by the car's speed and falls on a TreeFall hinge. After ten seconds the copy
 * is destroyed and the original comes back.
 */
using UnityEngine;
using UnityEngine.Audio;

public class BumperBar : MonoBehaviour
{
    public bool active = true;

    public GameObject view;
    public AudioClip[] treeSounds;
    public AudioMixerGroup mixerGroup;

    private sCarController car;

    private void Start()
    {
        car = GameObject.FindObjectOfType<sCarController>();
    }
    private void Update()
    {
        // Mirrors the public flag onto the view every frame, so clearing active in the inspector
        // also hides the bar.
        SetActive(active);

        if (!active) return;

        CheckInFront();
    }
    private void SetActive(bool value)
    {
        active = value;
        view.SetActive(value);
    }
    private void CheckInFront()
    {
        var pos = transform.position;
        // OverlapBox takes half extents, so this is a 2 by 1 by 0.2 box; the mask excludes only
        // the Car layer.
        var size = new Vector3(1, 0.5f, 0.1f);
        var colls = Physics.OverlapBox(pos, size, transform.rotation, ~LayerMask.GetMask("Car"), QueryTriggerInteraction.Ignore);

        for (var i = 0; i < colls.Length; i++)
        {
            if (colls[i].CompareTag("Tree"))
            {
                BreakTree(colls[i].gameObject);
            }
        }
    }
    private void BreakTree(GameObject ogTree)
    {
        var tree = GameObject.Instantiate(ogTree, ogTree.transform.position, ogTree.transform.rotation);
        // Untagging the copy keeps the next frame's overlap from breaking it again.
        tree.tag = "Untagged";

        ogTree.SetActive(false);
        StartCoroutine(ReEnable(ogTree));

        var rb = tree.AddComponent<Rigidbody>();

        // A tree with x scale 4 gets mass 2.
        rb.mass = tree.transform.localScale.x * 0.5f;
        rb.angularDamping = 1f;
        tree.layer = LayerMask.NameToLayer("Wheels");

        var fallScript = tree.AddComponent<TreeFall>();
        fallScript.hasHinge = true;
        fallScript.hingeAxis = transform.right;
        fallScript.selfRightingTorque = 0f;
        fallScript.startFall = treeSounds[0];
        fallScript.endFall = treeSounds[1];
        fallScript.group = mixerGroup;

        // The impulse lands 20 units up the tree, so it topples about the hinge; at a speed of 15
        // the impulse is 15 along the bar's forward.
        rb.AddForceAtPosition(transform.forward * car.rb.linearVelocity.magnitude, tree.transform.position + (tree.transform.up * 20f), ForceMode.Impulse);

        Destroy(tree, 10f);
    }
    private System.Collections.IEnumerator ReEnable(GameObject obj)
    {
        yield return new WaitForSeconds(10f);
        obj.SetActive(true);
    }
}
