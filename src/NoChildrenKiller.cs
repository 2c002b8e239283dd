using UnityEngine;

/*Kills any gameobject that has no children.*/
public class NoChildrenKiller : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame, so the object goes the first frame it has no children, including if
        // it starts with none.
        if(transform.childCount == 0)
        {
            Destroy(gameObject);
        }
    }
}
