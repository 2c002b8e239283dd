/*
 * Waits a random lifetime, then shrinks this object to zero scale over ten seconds.
 */
using System.Collections;
using UnityEngine;

public class SnowDriftMelt : MonoBehaviour
{
    public float lifeSpan;

    private void Start()
    {
        // The inspector value multiplies 60 seconds: lifeSpan 5 gives a random wait between 60 and
        // 300 seconds.
        lifeSpan = Random.Range(60, lifeSpan * 60);
        StartCoroutine(Melt());
    }

    private IEnumerator Melt()
    {
        while (lifeSpan > 0)
        {
            lifeSpan -= Time.deltaTime;
            yield return null;
        }

        var startScale = transform.localScale;
        var duration = 10f;
        var timer = 0f;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, timer / duration);
            yield return null;
        }
    }
}
