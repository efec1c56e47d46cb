/*
 * Destroys its own GameObject duration seconds after Start begins the coroutine.
 */
using UnityEngine;
using System.Collections;

public class DelayedDeath : MonoBehaviour {


    public float duration;

    void Start () {
        StartCoroutine(Delay());
    }

    IEnumerator Delay() {
        yield return new WaitForSeconds(duration);
        Destroy(gameObject);
    }
}
